/*
 * Carries a guest user record with a list of associate rows, each joining a sub-client setup to
 * its manager and partner staff entities and their office.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels
{
    public class AssociateListViewModel : CommonModel
    {
        public GuestUserList GuestInfo { get; set; }
        public List<AssociateList> AssociateListInfo { get; set; }
    }
    public class AssociateList
    {
        public SetupLeafcloudForClient SubClientInfo { get; set; }
        public Staff ManagerInfo { get; set; }
        public Staff PartnerInfo { get; set; }
        public Office OfficeInfo { get; set; }
    }
}
