/*
 * Returns VStaffHistory rows as a list together with the inherited result fields.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;
namespace Briletro.Repo.ViewModels.StaffHistoryModels
{
    public class StaffHistoryListViewModel : CommonModel
    {
        public List<VStaffHistory> StaffHistoryList { get; set; }
    }
}
