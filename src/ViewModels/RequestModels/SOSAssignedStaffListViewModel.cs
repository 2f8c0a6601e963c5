/*
 * Lists staff for one office as StaffDetails rows carrying an id, a type, first, middle and last
 * names and a nullable status.
 */
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.RequestModels
{
    public class SOSAssignedStaffListViewModel : CommonModel
    {
        public int OfficeId { get; set; }
        public List<StaffDetails> StaffList { get; set; }
    }
    public class StaffDetails
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public int? Status { get; set; }
    }
}
