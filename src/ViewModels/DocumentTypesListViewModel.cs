/*
 * Pairs a required folder rename entry with a list of managed document types.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels
{
    public class DocumentTypesListViewModel : CommonModel
    {
        public required AzureRenameFolderName FolderInfo { get; set; }
        public List<ManageDocumentType> DocumentInfo { get; set; }
    }

}
