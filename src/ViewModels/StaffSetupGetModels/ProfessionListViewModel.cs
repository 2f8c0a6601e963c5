/*
 * Returns profession list entities as a list with the inherited result fields.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.StaffSetupGetModels
{
    public class ProfessionListViewModel : CommonModel
    {
        public List<ProfessionList> ProfessionListView { get; set; }
    }
}
