/*
 * Wraps NotificationCustomViewModel rows as a list with the inherited result fields.
 */
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.RequestModels
{
    public class NotificationCustomListViewModel : CommonModel
    {
        public List<NotificationCustomViewModel> ListModel { get; set; }
    }
}
