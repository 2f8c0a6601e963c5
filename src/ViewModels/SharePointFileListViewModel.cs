/*
 * Returns SharePoint file listings as FileListView entries, each pairing a guest record with a
 * list of local file structure references, alongside a nullable period and document and folder
 * names.
 */
using Briletro.Data;
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;
using Briletro.Repo.ViewModels.FileCabinetModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Identity.Client;
using System.Collections.Generic;
using System.Net.Http.Headers;

namespace Briletro.Repo.ViewModels
{
    public class SharePointFileListViewModel : CommonModel
    {
        public List<FileListView> fileListViews { get; set; }
        public int? Period { get; set; }
        public string DocumentName { get; set; }
        public string FolderName { get; set; }

    }
    public class FileListView
    {
        public List<SharepointFileStructureLocalReference> ReferenceFiles { get; set; }
        public GuestUserList GuestInfo { get; set; }
    }
    
}
