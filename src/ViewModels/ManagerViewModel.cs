/*
 * Carries a client's guest record with manager and partner staff entities, an office and its
 * state, and the referral source and referrer name as plain strings.
 */
using Briletro.Repo.HelperModels;
using Briletro.Data.Models;

namespace Briletro.Repo.ViewModels
{
    public class ManagerViewModel : CommonModel
    {
        public Staff ManagerInfo { get; set; }
        public Staff PartnerInfo { get; set; }
        public Office OfficeInfo { get; set; }
        public State OfficeStateInfo { get; set; }
        public GuestUserList ClientInfo { get; set; }
        public string ReferBySource { get; set; }
        public string ReferByName { get; set; }
    }
}
