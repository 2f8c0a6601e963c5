/*
 * Pairs a guest record, required at object creation, with its list of folder rename entries.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels
{
    public class AzureFileListViewModel : CommonModel
    {
        public required GuestUserList GuestInfo { get; set; }
        public List<AzureRenameFolderName> AzureFoldersInfo { get; set; }
    }
}
