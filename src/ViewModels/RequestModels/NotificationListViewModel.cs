/*
 * Returns actions, news and updates, and client notifications as three separate lists; the Action
 * alias makes Action mean the data model type rather than System.Action.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;
using System.Collections.Generic;
using Action = Briletro.Data.Models.Action;

namespace Briletro.Repo.ViewModels.RequestModels
{
    public class NotificationListViewModel : CommonModel
    {
        public List<Action> ActionList { get; set; }
        public List<NewsAndUpdate> NewsAndUpdateList { get; set; }
        public List<ClientNotification> ClientNotificationList { get; set; }
    }
}
