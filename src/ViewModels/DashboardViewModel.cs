/*
 * Gathers news items and actions for the guest described by the required GuestModel, plus an
 * optional date range; GuestModel leaves client type, client id and office id nullable, so any of
 * them may be absent.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels
{
    public class DashboardViewModel : CommonModel
    {
        public required GuestModel GuestInfo { get; set; }
        public List<NewsAndUpdate> newsandupdatelist { get; set; }
        public List<Briletro.Data.Models.Action> actionmodel { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
    public class GuestModel
    {
        public string? ClientType { get; set; }
        public long? ClientId { get; set; }
        public int? OfficeId { get; set; }
    }
}
