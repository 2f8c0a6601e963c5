/*
 * Returns language entities as a list with the inherited CommonModel status, message and token
 * fields.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;
using Microsoft.IdentityModel.Tokens;

namespace Briletro.Repo.ViewModels.StaffSetupGetModels
{
    public class LanguageListViewModel : CommonModel
    {
        public List<Language> Languages { get; set; }
    }
}
