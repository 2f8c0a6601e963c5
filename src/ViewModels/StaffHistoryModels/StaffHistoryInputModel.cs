/*
 * Paging input; page number and size are both nullable, so either may arrive unset.
 */
namespace Briletro.Repo.ViewModels.StaffHistoryModels
{
    public class StaffHistoryInputModel
    {
        public int? PageNumber { get; set; }
        public int? PageSize { get; set; }
    }
}
