/*
 * Returns the client interested-area entities as a list with the inherited result fields.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.StaffSetupGetModels
{
    public class InterestListViewModel : CommonModel
    {
        public List<ClientInterestedArea> clientInterestedAreaList { get; set; } 
    }
}
