/*
 * Returns country entities as a list with the inherited CommonModel result fields.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.StaffSetupGetModels
{
    public class CountryListViewModel : CommonModel
    {
        public List<Country> CountryList { get; set; }
    }
}
