/*
 * Holds a client's notifications along with the client type, the client id and a date range whose
 * start and end may each be null.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels
{
    public class ClientDashboardNotificationListViewModel : CommonModel
    {
        public List<ClientNotification> NotificationList { get; set; }
        public string ClientType { get; set; }
        public int ClientId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
