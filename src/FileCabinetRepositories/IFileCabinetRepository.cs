/*
 * Declares the asynchronous file-cabinet operations. Document types, file lists (all files or by
 * folder), the folder list and uploads each take a view model and return one of the same type. The
 * token, site, library, library-file and upload steps pass a Result in and out instead.
 * CreateFolderIfNotExist takes the library id, folder path and access token directly and answers
 * with a bool.
 */
using Briletro.Repo.ViewModels;
using Briletro.Repo.ViewModels.FileCabinetModels;

namespace Briletro.Repo.FileCabinetRepositories
{
    public interface IFileCabinetRepository
    {
        Task<DocumentTypesListViewModel> GetDocumentTypes(DocumentTypesListViewModel objModel);
        Task<SharePointFileListViewModel> GetFiles(SharePointFileListViewModel objModel);
        Task<SharePointFileListViewModel> GetFilesByFolder(SharePointFileListViewModel objModel);
        Task<AzureFileListViewModel> GetFolderList(AzureFileListViewModel objModel);
        Task<SharePointFileUploadViewModel> UploadFiles(SharePointFileUploadViewModel objModel);
        Task<Result> GetAccessTokenForGraphAPI();
        Task<Result> GetSiteId(Result objModel);
        Task<Result> GetAllLibraries(Result ObjModel);
        Task<Result> GetAllLibraryFiles(Result ObjModel);
        Task<Result> UplaodLibraryFile(Result ObjModel);
        Task<bool> CreateFolderIfNotExist(string libraryId, string folderPath, string accessToken);
    }
}
