/*
 * Carries files for upload, each FilesDetails pairing its local SharePoint reference row with raw
 * bytes; the file list is required at object creation, with a Result object alongside.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;
using Briletro.Repo.ViewModels.FileCabinetModels;

namespace Briletro.Repo.ViewModels
{
    public class SharePointFileUploadViewModel : CommonModel
    {
        public required List<FilesDetails> FileListModel { get; set; }
        public Result Result { get; set; }
        
    }
    public class FilesDetails
    {
        public SharepointFileStructureLocalReference FileModel { get; set; }
        public byte[] FileData { get; set; }

    }    
}
