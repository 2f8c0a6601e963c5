/*
 * Reads and writes client file records and talks to the Microsoft Graph API for a SharePoint
 * document library. The read methods open a serializable transaction on the injected DataContext,
 * query the local tables and fill a status code, a "Massage" text and a FailureStatus flag instead
 * of throwing. UploadFiles chains the pieces: it gets a token and library list from
 * GetAccessTokenForGraphAPI, builds a unique file name from a document type's variable sequence,
 * checks the target path with IsPathSegment, PUTs the bytes to Graph and then saves a local
 * reference row. Every Graph call shares one HttpClient and sets its default bearer header just
 * before each request.
 */
using Briletro.Data.Contexts;
using Briletro.Data.Models;
using Briletro.Repo.FileCabinetRepositories;
using Briletro.Repo.ViewModels;
using Briletro.Repo.ViewModels.FileCabinetModels;
using MailKit.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Briletro.Repo.FileCabinetRepositories
{
    /// <summary>
    /// Implements IFileCabinetRepository over the local database and the Graph drive endpoints,
    /// with no state of its own beyond the three injected dependencies.
    /// </summary>
    public class FileCabinetRepository : IFileCabinetRepository
    {
        /// <summary>
        /// EF Core context used for the document type, file reference, folder, invoice, order and
        /// service request queries, and for the transactions each data method opens.
        /// </summary>
        private readonly DataContext dbcon;
        /// <summary>
        /// Shared across all Graph calls. Its DefaultRequestHeaders.Authorization is overwritten by
        /// each method, so the token in use is whichever was set by the last call before a request.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Source of the "SharePointSettings" section that GetAccessTokenForGraphAPI reads its
        /// client credentials from.
        /// </summary>
        private readonly IConfiguration configuration;

        /// <summary>
        /// Stores the injected context, HTTP client and configuration unchanged; nothing is fetched
        /// or validated here.
        /// </summary>
        public FileCabinetRepository(DataContext dbcon, HttpClient httpClient, IConfiguration configuration)
        {
            this.dbcon = dbcon;
            _httpClient = httpClient;
            this.configuration = configuration;
        }
        /// <summary>
        /// Fills objModel.DocumentInfo with the ManageDocumentTypes rows whose Id appears in
        /// FolderInfo.DocumentTypeIds, and returns the same model object it was given.
        /// </summary>
        public async Task<DocumentTypesListViewModel> GetDocumentTypes(DocumentTypesListViewModel objModel)
        {
            // The read runs inside a serializable transaction that is disposed when the using
            // block ends; the catch path rolls it back explicitly.
            using (var Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable))
            {
                try
                {
                    // A null id string leaves the model untouched and returns it as it came in,
                    // with no status fields set.
                    if (objModel.FolderInfo.DocumentTypeIds != null)
                    {
                        // Splits on commas and drops empty parts before parsing, so "3,,7" gives
                        // [3, 7]. A part such as "x" makes int.Parse throw a FormatException,
                        // which the catch turns into a 500 with the exception text in Massage.
                        List<int> DocumentIdList = objModel.FolderInfo.DocumentTypeIds.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
                        // Contains on the in-memory list becomes an IN filter in the query; ids
                        // that match no row are simply absent from the result.
                        var documentInfo = await dbcon.ManageDocumentTypes.Where(x => DocumentIdList.Contains(x.Id)).ToListAsync();
                        // For an input such as ",," the parsed list is empty, so DocumentInfo
                        // keeps whatever value it arrived with instead of being set to an empty
                        // list.
                        if (DocumentIdList.Any())
                        {
                            objModel.DocumentInfo = new List<ManageDocumentType>();
                            objModel.DocumentInfo = documentInfo;
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including a null FolderInfo, lands here: the transaction is
                    // rolled back and the model comes back with FailureStatus true and status 500.
                    await Transaction.RollbackAsync();
                    objModel.FailureStatus = true;
                    objModel.Massage = ex.Message;
                    objModel.StatusCode = 500;
                }
                return objModel;
            }
        }

        /// <summary>
        /// For each requested client in objModel.fileListViews, loads every local file reference
        /// row for that client and groups them into a new result model; the input model is only
        /// read.
        /// </summary>
        public async Task<SharePointFileListViewModel> GetFiles(SharePointFileListViewModel objModel)
        {
            using (var Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable))
            {
                
                // A fresh model is returned, so status fields or other data on objModel are never
                // carried over to the caller.
                var NewModel = new SharePointFileListViewModel();
                try 
                {
                    NewModel.fileListViews = new List<FileListView>();
                    // A null list is answered with 404 "No Data Found" but FailureStatus false; an
                    // empty, non-null list falls through to the 200 branch with no entries.
                    if (objModel.fileListViews != null)
                    {
                        foreach (var newFile in objModel.fileListViews)
                        {
                            // Entries without GuestInfo are skipped silently and produce nothing
                            // in the output.
                            if (newFile.GuestInfo != null)
                            {
                                // Matches ClientId exactly and ClientType case-insensitively by
                                // lowering both sides. The projection replaces each null string
                                // column with an empty string, so callers get "" rather than null;
                                // UploadedDateTime, RestoreOldFileTime and FileAcceptanceStatus
                                // are copied as they are.
                                var fileData = await dbcon.SharepointFileStructureLocalReferences.Where(_ => _.ClientId == newFile.GuestInfo.Client && _.ClientType.ToLower() == newFile.GuestInfo.ClientType.ToLower())
                                    .Select(item => new SharepointFileStructureLocalReference
                                    {
                                        Id = item.Id,
                                        Brand = item.Brand ?? string.Empty,
                                        OfficeId = item.OfficeId ?? string.Empty,
                                        ClientType = item.ClientType ?? string.Empty,
                                        ClientId = item.ClientId ?? string.Empty,
                                        Section = item.Section ?? string.Empty,
                                        SectionId = item.SectionId ?? string.Empty,
                                        Reference = item.Reference ?? string.Empty,
                                        ReferenceSubType = item.ReferenceSubType ?? string.Empty,
                                        SharepointFolderName = item.SharepointFolderName ?? string.Empty,
                                        DocumentType = item.DocumentType ?? string.Empty,
                                        Variables = item.Variables ?? string.Empty,
                                        FileName = item.FileName ?? string.Empty,
                                        FileType = item.FileType ?? string.Empty,
                                        UploadedDateTime = item.UploadedDateTime,
                                        UploadedBy = item.UploadedBy ?? string.Empty,
                                        UploadedFile = item.UploadedFile ?? string.Empty,
                                        ReferenceSubTypeId = item.ReferenceSubTypeId ?? string.Empty,
                                        ArrivalDate = item.ArrivalDate ?? string.Empty,
                                        Priority = item.Priority ?? string.Empty,
                                        PriorityText = item.PriorityText ?? string.Empty,
                                        GovernmentAgency = item.GovernmentAgency ?? string.Empty,
                                        GovernmentAgencyText = item.GovernmentAgencyText ?? string.Empty,
                                        State = item.State ?? string.Empty,
                                        StateText = item.StateText ?? string.Empty,
                                        FrequencyText = item.FrequencyText ?? string.Empty,
                                        Frequency = item.Frequency ?? string.Empty,
                                        Period = item.Period ?? string.Empty,
                                        PeriodText = item.PeriodText ?? string.Empty,
                                        Year = item.Year ?? string.Empty,
                                        YearText = item.YearText ?? string.Empty,
                                        BankName = item.BankName ?? string.Empty,
                                        BankNameText = item.BankNameText ?? string.Empty,
                                        AccountLast4 = item.AccountLast4 ?? string.Empty,
                                        Description = item.Description ?? string.Empty,
                                        SubDocumentType = item.SubDocumentType ?? string.Empty,
                                        LastFileCount = item.LastFileCount ?? string.Empty,
                                        Status = item.Status ?? string.Empty,
                                        UploadedFrom = item.UploadedFrom ?? string.Empty,
                                        UploadedByName = item.UploadedByName ?? string.Empty,
                                        LastOfficeId = item.LastOfficeId ?? string.Empty,
                                        RestoreOldFileTime = item.RestoreOldFileTime,
                                        FileAcceptanceStatus = item.FileAcceptanceStatus
                                        
                                    })
                                    .ToListAsync();

                                // A client with no matching rows is left out of the result
                                // entirely, so the output can hold fewer entries than the request.
                                if (fileData.Any())
                                {
                                    FileListView single = new FileListView()
                                    {
                                        ReferenceFiles = fileData,
                                        GuestInfo = newFile.GuestInfo
                                    };
                                    NewModel.fileListViews.Add(single);
                                }
                            }
                        }
                        // Reached after the loop whether or not any entry was added, so an
                        // all-empty result still reports 200 "Folder Data Retrived".
                        NewModel.FailureStatus = false;
                        NewModel.Massage = "Folder Data Retrived";
                        NewModel.StatusCode = 200;
                    }
                    else
                    {
                        NewModel.FailureStatus = false;
                        NewModel.Massage = "No Data Found";
                        NewModel.StatusCode = 404;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as a GuestInfo whose ClientType is null, rolls back and
                    // replaces the status with 500 and the exception text; entries added before
                    // the failure stay in NewModel.
                    await Transaction.RollbackAsync();
                    NewModel.FailureStatus = true;
                    NewModel.Massage = ex.Message;
                    NewModel.StatusCode = 500;
                }
                return NewModel;

            }
        }
        /// <summary>
        /// Same client grouping as GetFiles but narrowed to one folder, with optional Period and
        /// DocumentName filters applied afterwards in memory.
        /// </summary>
        public async Task<SharePointFileListViewModel> GetFilesByFolder(SharePointFileListViewModel objModel)
        {
            using (var Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable))
            {
                var NewModel = new SharePointFileListViewModel();
                try
                {
                    NewModel.fileListViews = new List<FileListView>();
                    if (objModel.fileListViews != null)
                    {
                        foreach (var newFile in objModel.fileListViews)
                        {
                            if (newFile.GuestInfo != null)
                            {
                                // The folder name from the model (not from each entry) is part of
                                // the database filter, so every client is searched in the same
                                // SharePoint folder.
                                var fileData = await dbcon.SharepointFileStructureLocalReferences.Where(_ => _.ClientId == newFile.GuestInfo.Client && _.ClientType.ToLower() == newFile.GuestInfo.ClientType.ToLower()
                                && _.SharepointFolderName == objModel.FolderName)
                                    .Select(item => new SharepointFileStructureLocalReference
                                    {
                                        Id = item.Id,
                                        Brand = item.Brand ?? string.Empty,
                                        OfficeId = item.OfficeId ?? string.Empty,
                                        ClientType = item.ClientType ?? string.Empty,
                                        ClientId = item.ClientId ?? string.Empty,
                                        Section = item.Section ?? string.Empty,
                                        SectionId = item.SectionId ?? string.Empty,
                                        Reference = item.Reference ?? string.Empty,
                                        ReferenceSubType = item.ReferenceSubType ?? string.Empty,
                                        SharepointFolderName = item.SharepointFolderName ?? string.Empty,
                                        DocumentType = item.DocumentType ?? string.Empty,
                                        Variables = item.Variables ?? string.Empty,
                                        FileName = item.FileName ?? string.Empty,
                                        FileType = item.FileType ?? string.Empty,
                                        UploadedDateTime = item.UploadedDateTime,
                                        UploadedBy = item.UploadedBy ?? string.Empty,
                                        UploadedFile = item.UploadedFile ?? string.Empty,
                                        ReferenceSubTypeId = item.ReferenceSubTypeId ?? string.Empty,
                                        ArrivalDate = item.ArrivalDate ?? string.Empty,
                                        Priority = item.Priority ?? string.Empty,
                                        PriorityText = item.PriorityText ?? string.Empty,
                                        GovernmentAgency = item.GovernmentAgency ?? string.Empty,
                                        GovernmentAgencyText = item.GovernmentAgencyText ?? string.Empty,
                                        State = item.State ?? string.Empty,
                                        StateText = item.StateText ?? string.Empty,
                                        FrequencyText = item.FrequencyText ?? string.Empty,
                                        Frequency = item.Frequency ?? string.Empty,
                                        Period = item.Period ?? string.Empty,
                                        PeriodText = item.PeriodText ?? string.Empty,
                                        Year = item.Year ?? string.Empty,
                                        YearText = item.YearText ?? string.Empty,
                                        BankName = item.BankName ?? string.Empty,
                                        BankNameText = item.BankNameText ?? string.Empty,
                                        AccountLast4 = item.AccountLast4 ?? string.Empty,
                                        Description = item.Description ?? string.Empty,
                                        SubDocumentType = item.SubDocumentType ?? string.Empty,
                                        LastFileCount = item.LastFileCount ?? string.Empty,
                                        Status = item.Status ?? string.Empty,
                                        UploadedFrom= item.UploadedFrom ?? string.Empty,
                                        UploadedByName= item.UploadedByName ?? string.Empty,
                                        LastOfficeId= item.LastOfficeId ?? string.Empty,
                                        RestoreOldFileTime = item.RestoreOldFileTime,
                                    FileAcceptanceStatus= item.FileAcceptanceStatus
                                    })
                                    .ToListAsync();


                                // Runs on the already loaded list, after the nulls were replaced
                                // by "". Period is compared through ToString, so a Period of "4"
                                // keeps only rows whose Period is exactly "4".
                                if (objModel.Period != null)
                                    fileData = fileData.Where(c => c.Period == objModel.Period.ToString()).ToList();

                                // DocumentName is compared with the row's DocumentType column;
                                // because of the projection, a row with a null DocumentType holds
                                // "" and never matches a non-null name.
                                if (objModel.DocumentName != null)
                                    fileData = fileData.Where(c => c.DocumentType == objModel.DocumentName).ToList();

                                // The check comes after both filters, so a client whose rows were
                                // all filtered out is omitted rather than returned with an empty
                                // list.
                                if (fileData.Any())
                                {
                                    FileListView single = new FileListView()
                                    {
                                        ReferenceFiles = fileData,
                                        GuestInfo = newFile.GuestInfo
                                    };
                                    NewModel.fileListViews.Add(single);
                                }
                            }
                        }
                        NewModel.FailureStatus = false;
                        NewModel.Massage = "Folder Data Retrived";
                        NewModel.StatusCode = 200;
                    }
                    else
                    {
                        // As in GetFiles, a null request list yields 404 with FailureStatus false.
                        NewModel.FailureStatus = false;
                        NewModel.Massage = "No Data Found";
                        NewModel.StatusCode = 404;
                    }
                }
                catch (Exception ex)
                {
                    await Transaction.RollbackAsync();
                    NewModel.FailureStatus = true;
                    NewModel.Massage = ex.Message;
                    NewModel.StatusCode = 500;
                }
                return NewModel;
            }
        }

        /// <summary>
        /// Returns the ordered list of folders a client may see: it loads the folders for the
        /// client type, decides whether the "Mailing Correspondence" folder is unlocked, and always
        /// hides "Internal Documents".
        /// </summary>
        public async Task<AzureFileListViewModel> GetFolderList(AzureFileListViewModel objModel)
        {
            using (var Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable))
            {
                // The join keeps only folders that have an entry in the order table, with Status
                // "0" and FolderType equal to the incoming ClientType, sorted by SerialOrder.
                try
                {
                    // get all folders
                    var folderNames = await (from folderName in dbcon.AzureRenameFolderNames
                                       join folderOrder in dbcon.FolderOrderMaintainTables on folderName.Id equals folderOrder.FolderId
                                       where folderName.FolderType == objModel.GuestInfo.ClientType && folderName.Status == "0"
                                       orderby folderOrder.SerialOrder
                                       select folderName).ToListAsync();

                    // This rename happens after the folder query, so folders are matched on
                    // "Business" while the lookups below use "Company". The model's GuestInfo is
                    // changed in place and the caller sees the new value.
                    if (objModel.GuestInfo.ClientType == "Business")
                        objModel.GuestInfo.ClientType = "Company";

                    // Starts locked; either of the two checks below can unlock it, and neither one
                    // locks it again.
                    bool mailingFolderUnlocked = false;

                    // Only the first internal record for this client id and reference is used;
                    // with no record the service check is skipped.
                    var getInternalData = await dbcon.InternalDatums.FirstOrDefaultAsync(_ => _.ReferenceId == objModel.GuestInfo.ClientId && _.Reference == objModel.GuestInfo.ClientType);
                    if (getInternalData != null)
                    {
                        // Defaults to 1. Only an exact "company" reference sets 1 and only
                        // "individual" sets 2; any other text, including differently cased values,
                        // keeps 1.
                        int clientType = 1;

                        if (getInternalData.Reference == "company")
                            clientType = 1;
                        else if (getInternalData.Reference == "individual")
                            clientType = 2;

                        // Collects the invoice ids of this client and type, then, below, the
                        // orders on those invoices, then the service requests on those orders with
                        // ServicesId 25.
                        var getInvoiceInfo = await dbcon.InvoiceInfos.Where(_ => _.Type == clientType && _.ClientId == getInternalData.ReferenceId).Select(_ => _.Id).ToListAsync();
                        var getOrders = await dbcon.Orders.Where(_ => getInvoiceInfo.Contains(_.InvoiceId)).Select(_ => _.Id).ToListAsync();
                        var getServiceCompletedStatus = await dbcon.ServiceRequests.Where(_ => getOrders.Contains(_.OrderId) && _.ServicesId == 25).ToListAsync();

                        if(getServiceCompletedStatus != null)
                        {
                            foreach (var c in getServiceCompletedStatus)
                            {
                                // A matching service request unlocks the folder when its
                                // DateCompleted is set and is at or after the current UTC time;
                                // one such row is enough.
                                if (c.DateCompleted != null && c.DateCompleted >= DateTime.UtcNow)
                                {
                                    mailingFolderUnlocked = true;
                                }
                            }
                        }
                    }

                    // A second unlock route: the per-client folder status row, matched on the
                    // lower-cased client type.
                    var clientFolderStatus = await dbcon.AzureFolderStatusForClients.FirstOrDefaultAsync(_ => _.ClientType == objModel.GuestInfo.ClientType.ToLower()
                                         && _.ClientId == objModel.GuestInfo.ClientId);

                    if(clientFolderStatus != null)
                    {
                        // Only the exact value "y" unlocks; any other value leaves the earlier
                        // decision as it is.
                        if (clientFolderStatus.FolderStatus == "y")
                        {
                            mailingFolderUnlocked = true;
                        }
                    }

                    // When still locked, the first folder named "Mailing Correspondence" is taken
                    // out of the list; a second folder with the same name would remain.
                    if (mailingFolderUnlocked != true)
                    {
                        var mailFolder = folderNames.FirstOrDefault(folder => folder.AzureFolderName == "Mailing Correspondence");
                        if (mailFolder != null)
                        {
                            folderNames.Remove(mailFolder);
                        }
                    }

                    // Removed whatever the unlock result is, so this folder is not returned by
                    // this method.
                    var internalFolder = folderNames.FirstOrDefault(folder => folder.AzureFolderName == "Internal Documents");
                    if (internalFolder != null)
                    {
                        folderNames.Remove(internalFolder);
                    }

                    // Always set before the check below, so the result list is never null on the
                    // success path.
                    objModel.AzureFoldersInfo = new List<AzureRenameFolderName>();

                        // ToListAsync gives a list even when no folder matched, so an empty result
                        // is still reported as 200 "Folder Data Found".
                        if (folderNames != null)
                        {
                            objModel.AzureFoldersInfo = folderNames;
                            objModel.FailureStatus = false;
                            objModel.Massage = "Folder Data Found";
                            objModel.StatusCode = 200;
                        }
                        else
                        {
                            objModel.FailureStatus = false;
                            objModel.Massage = "No Data Found";
                            objModel.StatusCode = 404;
                        }
                }
                catch (Exception ex)
                {
                    await Transaction.RollbackAsync();
                    objModel.FailureStatus = true;
                    objModel.Massage = ex.Message;
                    objModel.StatusCode = 500;
                }
                return objModel;
            }
        }


        /// <summary>
        /// Uploads each file in FileListModel to the client's folder in the drive given by
        /// objModel.Result.LibraryId and records a local reference row per file; the database
        /// writes are committed only after every file succeeded.
        /// </summary>
        public async Task<SharePointFileUploadViewModel> UploadFiles(SharePointFileUploadViewModel objModel)
        {
            using (var Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable))
            {
                try
                {
                    // Fetched once before the loop; its AccessToken is used for every request in
                    // this call.
                    var NewResult = await GetAccessTokenForGraphAPI();
                    // A null FileListModel throws here and is reported as 500. An empty list, or a
                    // null Result, skips all work and returns the model without setting any
                    // status.
                    if (objModel.FileListModel.Any() && objModel.Result != null)
                    {
                        // Base of the drive-path URLs; folder and file paths are appended after
                        // the "root:/" segment.
                        string uploadUrl = $"https://graph.microsoft.com/v1.0/drives/{objModel.Result.LibraryId}/root:/";
                        foreach (var newFile in objModel.FileListModel)
                        {

                            if (newFile.FileModel != null && newFile.FileData != null)
                            {
                                // The first document type row with this name supplies the
                                // comma-separated variable list that decides the file name; with
                                // no row the name stays "".
                                var variableSequence = await dbcon.ManageDocumentTypes.Where(_ => _.DocumentType == newFile.FileModel.DocumentType).Select(_ => _.VariableSequence).FirstOrDefaultAsync();
                                string fileNameFormat = "";
                                if (variableSequence != null)
                                {
                                    // Each token is mapped to a field of the file model; unknown
                                    // tokens and null or empty fields add nothing.
                                    var arrVariableSequence = new List<string>(variableSequence.Split(','));
                                    string varTempFileValue = "";
                                    foreach (var item in arrVariableSequence)
                                    {
                                        // Two tokens read the display text rather than the code:
                                        // "period_code" takes PeriodText, while "bank_name" and
                                        // "frequency" take BankNameText and FrequencyText.
                                        switch (item)
                                        {
                                            case "year":
                                                varTempFileValue = newFile.FileModel.Year == null ? "" : newFile.FileModel.Year;
                                                break;
                                            case "period_code":
                                                varTempFileValue = newFile.FileModel.PeriodText == null ? "" : newFile.FileModel.PeriodText;
                                                break;
                                            case "period":
                                                varTempFileValue = newFile.FileModel.Period == null ? "" : newFile.FileModel.Period;
                                                break;
                                            case "document_type":
                                                varTempFileValue = newFile.FileModel.DocumentType == null ? "" : newFile.FileModel.DocumentType;
                                                break;
                                            case "description":
                                                varTempFileValue = newFile.FileModel.Description == null ? "" : newFile.FileModel.Description;
                                                break;
                                            case "client_id":
                                                varTempFileValue = newFile.FileModel.ClientId == null ? "" : newFile.FileModel.ClientId;
                                                break;
                                            case "bank_name":
                                                varTempFileValue = newFile.FileModel.BankNameText == null ? "" : newFile.FileModel.BankNameText;
                                                break;
                                            case "account_last_4":
                                                varTempFileValue = newFile.FileModel.AccountLast4 == null ? "" : newFile.FileModel.AccountLast4;
                                                break;
                                            case "frequency":
                                                varTempFileValue = newFile.FileModel.FrequencyText == null ? "" : newFile.FileModel.FrequencyText;
                                                break;
                                            default:
                                                varTempFileValue = "";
                                                break;
                                        }
                                        // Empty values are skipped, so no double or leading dash
                                        // appears in the name.
                                        if(varTempFileValue != "")
                                        {
                                            // Joins the parts with "-". For example,
                                            // "year,document_type,description" with Year "2023",
                                            // DocumentType "W2" and an empty Description gives
                                            // "2023-W2".
                                            fileNameFormat = (fileNameFormat != "") ? fileNameFormat + "-" + varTempFileValue: varTempFileValue;
                                        }
                                    }
                                  
                                }
                                // The suffix starts at 1, so the first clash becomes "-1", then
                                // "-2" and so on.
                                int IncrementDigit = 1;
                                newFile.FileModel.FileName = fileNameFormat;
                                // The base name is kept so each retry appends one suffix to it:
                                // "2023-W2-2", not "2023-W2-1-2".
                                var originalFileName = newFile.FileModel.FileName;
                                // Uniqueness is checked against every stored FileName without the
                                // extension, across all clients and folders, not only this
                                // client's.
                                SharepointFileStructureLocalReference existingFile = await this.dbcon.SharepointFileStructureLocalReferences.FirstOrDefaultAsync(_ => _.FileName == newFile.FileModel.FileName);
                                while (existingFile != null)
                                {
                                    // Increment the increment digit and check again if the current file-name already exists.
                                    newFile.FileModel.FileName = originalFileName + $"-{IncrementDigit}";
                                    IncrementDigit++;
                                    existingFile = await this.dbcon.SharepointFileStructureLocalReferences.FirstOrDefaultAsync(_ => _.FileName == newFile.FileModel.FileName);
                                }
                                // The extension is added only after the unique base name is
                                // settled; a null FileType gives a name ending in ".".
                                string fileName = newFile.FileModel.FileName + "." + newFile.FileModel.FileType;

                                // Every value that becomes a URL path part must be a single
                                // segment; a failure rolls back, returns 400 and stops processing
                                // the remaining files.
                                if (!IsPathSegment(objModel.Result.LibraryId) || !IsPathSegment(newFile.FileModel.Brand) || !IsPathSegment(newFile.FileModel.OfficeId)
                                    || !IsPathSegment(newFile.FileModel.ClientType) || !IsPathSegment(newFile.FileModel.ClientId)
                                    || !IsPathSegment(newFile.FileModel.SharepointFolderName) || !IsPathSegment(fileName))
                                {
                                    objModel.FailureStatus = true;
                                    objModel.Massage = "Invalid folder path";
                                    objModel.StatusCode = 400;
                                    await Transaction.RollbackAsync();
                                    return objModel;
                                }

                                // Each part is trimmed before it is placed in the path, under the
                                // fixed "Live" root:
                                // Live/Brand/OfficeId/ClientType/ClientId/Folder.
                                string remoteFolderPath = $"Live/{newFile.FileModel.Brand.Trim()}/{newFile.FileModel.OfficeId.Trim()}/{newFile.FileModel.ClientType.Trim()}/{newFile.FileModel.ClientId.Trim()}/{newFile.FileModel.SharepointFolderName.Trim()}";

                                
                                // Sets the shared client's default header, so the GET and PUT
                                // below carry this token.
                                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", NewResult.AccessToken);

                                var getFolderRecordUrl = $"{uploadUrl}{remoteFolderPath}";
                                // The folder must already exist; this method does not create it,
                                // and any non-success response is reported as 404 "Folder does not
                                // exist".
                                var getFolderRecord = await _httpClient.GetAsync(getFolderRecordUrl);
                                if (!getFolderRecord.IsSuccessStatusCode)
                                {
                                    objModel.FailureStatus = true;
                                    objModel.Massage = "Folder does not exist";
                                    objModel.StatusCode = 404;
                                    await Transaction.RollbackAsync();
                                    return objModel;
                                }

                                // Upload the file
                                var fileContent = new ByteArrayContent(newFile.FileData);
                                // Graph's path-addressed content endpoint (":/content") stores the
                                // raw bytes at that path under the computed name.
                                var uploadFileUrl = $"{uploadUrl}{remoteFolderPath}/{fileName}:/content";
                                // The request body is the file bytes as they were supplied.
                                var response = await _httpClient.PutAsync(uploadFileUrl, fileContent);
                                if (response.IsSuccessStatusCode)
                                {
                                    // After a successful upload the record is stamped with fixed
                                    // values for source, section, status and acceptance before it
                                    // is added.
                                    newFile.FileModel.UploadedDateTime = DateTime.UtcNow;
                                    newFile.FileModel.UploadedFrom = "Client";
                                    newFile.FileModel.Section = "Client Interaction";
                                    newFile.FileModel.SectionId = "NULL";
                                    newFile.FileModel.Variables = "\"\"";
                                    newFile.FileModel.Status = "0";
                                    newFile.FileModel.FileAcceptanceStatus = 0;
                                    this.dbcon.SharepointFileStructureLocalReferences.Add(newFile.FileModel);
                                    // Saves after each file, but inside the open transaction, so
                                    // the rows only persist once CommitAsync runs after the loop.
                                    await this.dbcon.SaveChangesAsync();
                                    
                                    objModel.FailureStatus = false;
                                    objModel.Massage = "File Added";
                                    objModel.StatusCode = 200;
                                }
                                else
                                {
                                    objModel.FailureStatus = true;
                                    objModel.Massage = "File Not Added";
                                    objModel.StatusCode = 404;
                                    await Transaction.RollbackAsync();
                                    return objModel;

                                }


                            }
                        }
                        // Reached only when every file either was skipped for missing data or
                        // uploaded and saved; the status fields hold whatever the last uploaded
                        // file set.
                        await Transaction.CommitAsync();
                    }
                }
                catch (Exception ex)
                {
                    // An exception at any point, including a failed token fetch leaving a null
                    // AccessToken, rolls back all rows saved so far in this call.
                    await Transaction.RollbackAsync();
                    objModel.FailureStatus = true;
                    objModel.Massage = ex.Message;
                    objModel.StatusCode = 500;
                }
                return objModel;
            }
        }

        /// <summary>
        /// Gets an app-only Graph token with the client credentials flow, then uses it to look up
        /// the site id and its drive list; all three are returned together in one Result.
        /// </summary>
        public async Task<Result> GetAccessTokenForGraphAPI()
        {
            Result resultData = new Result();

            // Reads client_id, client_secret and tenent_id from the SharePointSettings section;
            // missing keys come back as null and make the builder or token call throw into the
            // catch.
            var clientData = configuration.GetSection("SharePointSettings");
            string clientId = clientData["client_id"];
            string clientSecret = clientData["client_secret"];
            string tenantId = clientData["tenent_id"];
            // The ".default" scope asks for the application permissions already granted to the app
            // registration.
            string[] scopes = new string[] { "https://graph.microsoft.com/.default" };

            try
            {

                // A new confidential client is built on each call, so no token cache carries over
                // between calls.
                var app = ConfidentialClientApplicationBuilder
                .Create(clientId)
                .WithClientSecret(clientSecret)                // Client Id/Secret can be used via config 
                .WithAuthority(new Uri($"https://login.microsoftonline.com/{tenantId}"))
                .Build();

                // Errors from the token endpoint throw and land in the catch, which returns Status
                // false with no token.
                var result = await app.AcquireTokenForClient(scopes).ExecuteAsync();

                // Get SiteId
                string getSiteIdUrl = "https://graph.microsoft.com/v1.0/sites/files-tenant.example:/sites/DocumentCabinet";
                // The same token is put on the shared client, so later requests in other methods
                // also send it until they overwrite it.
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", result.AccessToken);
                var myresult = await _httpClient.GetAsync(getSiteIdUrl);

                if (myresult.IsSuccessStatusCode)
                {
                    var jsonResult = await myresult.Content.ReadAsStringAsync();
                    var data = JsonConvert.DeserializeObject<Result>(jsonResult);
                    // A Graph site id is a comma-separated triple; the second part is kept, so
                    // "host,abc,def" gives "abc". An id with no comma makes the index throw.
                    string siteId = data.Id?.Split(',')[1];
                    string getLibraryIdUrl = $"https://graph.microsoft.com/v1.0/sites/{siteId}/Drives";
                    // Uses the site id just parsed to list the site's drives; a failure here
                    // leaves librarylist unset but still returns Status true.
                    var myresult1 = await _httpClient.GetAsync(getLibraryIdUrl);
                    resultData.Id = siteId;

                    if (myresult1.IsSuccessStatusCode)
                    {
                        var jsonResult1 = await myresult1.Content.ReadAsStringAsync();
                        var data1 = JsonConvert.DeserializeObject<LibraryResponse>(jsonResult1);
                        // Copies only Id, Name and WebUrl from each drive.
                        List<Library> libraryList = data1.Value.Select(library => new Library
                        {
                            Id = library.Id,
                            Name = library.Name,
                            WebUrl = library.WebUrl
                        })
                        .ToList();
                        resultData.librarylist = libraryList;
                    }
                }

                // Set whenever the token call succeeded, even when either site or drive request
                // failed, so callers should check Id and librarylist separately.
                resultData.Status = true;
                resultData.AccessToken = result.AccessToken;
                resultData.Message = "Site Data Successfully Acquired.";
            }
            catch (Exception ex)
            {
                // Only reached when an exception was thrown; AccessToken stays null in that case.
                resultData.Status = false;
                resultData.Message = "Error: " + ex.Message;
            }
            return resultData;
        }
        /// <summary>
        /// Resolves the site id with a token the caller already holds, returning only Status, Id
        /// and, on failure, a Message.
        /// </summary>
        public async Task<Result> GetSiteId(Result objModel)
        {
            Result resultData = new Result();
            string getSiteIdUrl = "https://graph.microsoft.com/v1.0/sites/files-tenant.example:/sites/DocumentCabinet";
            try
            {
                // Overwrites the shared client's header with the caller's token for this and any
                // later request.
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", objModel.AccessToken);
                var result = await _httpClient.GetAsync(getSiteIdUrl);

                if (result.IsSuccessStatusCode)
                {
                    var jsonResult = await result.Content.ReadAsStringAsync();
                    var data = JsonConvert.DeserializeObject<Result>(jsonResult);
                    // Takes the middle part of the comma-separated site id, as in
                    // GetAccessTokenForGraphAPI; a null Id in the response leaves siteId null with
                    // Status still true.
                    var siteId = data.Id?.Split(',')[1];

                    resultData.Status = true;
                    resultData.Id = siteId;
                }
                else
                {
                    // A non-success status returns the reason phrase rather than the response
                    // body.
                    resultData.Status = false;
                    resultData.Message = "Error: " + result.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                resultData.Status = false;
                resultData.Message = "Error: " + ex.Message;
            }

            return resultData;
        }
        /// <summary>
        /// Lists the drives of the site whose id is in ObjModel.Id, using the caller's token.
        /// </summary>
        public async Task<Result> GetAllLibraries(Result ObjModel)
        {
            Result resultData = new Result();
            // The id is concatenated without checks; a null Id produces ".../sites//Drives".
            string GetAllLibrary = "https://graph.microsoft.com/v1.0/sites/" + ObjModel.Id + "/Drives";

            try
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ObjModel.AccessToken);
                var result = await _httpClient.GetAsync(GetAllLibrary);

                if (result.IsSuccessStatusCode)
                {
                    var jsonResult = await result.Content.ReadAsStringAsync();
                    var data = JsonConvert.DeserializeObject<LibraryResponse>(jsonResult);

                    // A response with no "value" array leaves data.Value null and throws here,
                    // which the catch reports as an error.
                    List<Library> libraryList = data.Value.Select(library => new Library
                    {
                        Id = library.Id,
                        Name = library.Name,
                        WebUrl = library.WebUrl
                    })
                    .ToList();

                    resultData.Status = true;
                    resultData.librarylist = libraryList;
                    resultData.Message = "Libraries retrieved successfully.";
                }
                else
                {
                    resultData.Status = false;
                    resultData.Message = "Error: " + result.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                resultData.Status = false;
                resultData.Message = "Error: " + ex.Message;
            }

            return resultData;
        }
        /// <summary>
        /// Lists the items in one client folder of a drive, optionally keeping only items created
        /// in a date range; it gets its own token rather than using one from the caller.
        /// </summary>
        public async Task<Result> GetAllLibraryFiles(Result ObjModel)
        {
            Result resultData = new Result();
            // The token is requested before the path checks, so even a rejected request costs a
            // token fetch.
            Result myresult = await GetAccessTokenForGraphAPI();

            // Each value must pass IsPathSegment; a null SharepointInfo throws here, outside the
            // try block, so that exception reaches the caller.
            if (!IsPathSegment(ObjModel.LibraryId) || !IsPathSegment(ObjModel.SharepointInfo.Brand) || !IsPathSegment(ObjModel.SharepointInfo.OfficeId)
                || !IsPathSegment(ObjModel.SharepointInfo.ClientType) || !IsPathSegment(ObjModel.SharepointInfo.ClientId)
                || !IsPathSegment(ObjModel.SharepointInfo.SharepointFolderName))
            {
                resultData.Status = false;
                resultData.Message = "Error: Invalid folder path";
                return resultData;
            }

            // Unlike UploadFiles, the parts are inserted untrimmed; ":/children" asks Graph for
            // the folder's direct children.
            string GetAllLibraryFiles = $"https://graph.microsoft.com/v1.0/drives/{ObjModel.LibraryId}/root:/Live/{ObjModel.SharepointInfo.Brand}/{ObjModel.SharepointInfo.OfficeId}/{ObjModel.SharepointInfo.ClientType}/{ObjModel.SharepointInfo.ClientId}/{ObjModel.SharepointInfo.SharepointFolderName}:/children";

            try
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", myresult.AccessToken);
                var result = await _httpClient.GetAsync(GetAllLibraryFiles);

                if (result.IsSuccessStatusCode)
                {
                    var jsonResult = await result.Content.ReadAsStringAsync();
                    var data = JsonConvert.DeserializeObject<LibraryFolderResponse>(jsonResult);
                    var driveItemlist = data.Value.Select(item => new DriveItem
                    {
                        Name = item.Name,
                        WebUrl = item.WebUrl,
                        DownloadUrl = item.DownloadUrl,
                        CreatedDateTime = item.CreatedDateTime,
                    })
                    .ToList();

                    // Filters only when both dates are present, and both ends are inclusive; with
                    // one date missing, all items are returned.
                    if (ObjModel.StartDate != null && ObjModel.EndDate != null)
                    {
                        resultData.DriveItemList = driveItemlist.Where(c => c.CreatedDateTime >= ObjModel.StartDate && c.CreatedDateTime <= ObjModel.EndDate).ToList();
                    }

                    else
                    {
                        resultData.DriveItemList = driveItemlist;
                    }
             
                    resultData.Status = true;
                    resultData.Message = "Library contents retrieved successfully.";
                }
                else
                {
                    resultData.Status = false;
                    resultData.Message = "Error: " + result.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                resultData.Status = false;
                resultData.Message = "Error: " + ex.Message;
            }

            return resultData;
        }

        /// <summary>
        /// PUTs the bytes in ObjModel.FileData to a fixed folder and file name inside the given
        /// drive, using the caller's token.
        /// </summary>
        public async Task<Result> UplaodLibraryFile(Result ObjModel)
        {
            Result resultData = new Result();
            // The path is fixed, so every call writes to the same file name in that drive.
            string uploadedFileUrl = "https://graph.microsoft.com/v1.0/drives/" + ObjModel.LibraryId + "/root:/ERP-CRM Enhancement (ERP Dev)/test.png:/content";
       
            try
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ObjModel.AccessToken);

                // A null byte array returns a failure without any request; an empty array is still
                // sent.
                if (ObjModel.FileData != null)
                {
                    var content = new ByteArrayContent(ObjModel.FileData);
                    var result = await _httpClient.PutAsync(uploadedFileUrl, content);
                    if (result.IsSuccessStatusCode)
                    {
                        resultData.Status = true;
                        resultData.Message = "File uploaded successfully.";
                    }
                    else
                    {
                        resultData.Status = false;
                        resultData.Message = "Error: " + result.ReasonPhrase;
                    }
                }
                else
                {
                    resultData.Status = false;
                    resultData.Message = "File data is null or empty.";
                }
            }
            catch (Exception ex)
            {
                resultData.Status = false;
                resultData.Message = "Error: " + ex.Message;
            }

            return resultData;
        }

        /// <summary>
        /// Returns true only when the value can be used as exactly one URL path segment.
        /// </summary>
        private static bool IsPathSegment(string value)
        {
            // Null fails and the empty string passes; an empty part then shows up as an empty
            // segment ("//") in the path.
            if (string.IsNullOrEmpty(value))
                return value != null;
            // Decodes percent-escapes before checking, so "a%2Fb" is tested as "a/b" and rejected;
            // surrounding spaces are ignored for the check.
            var decoded = Uri.UnescapeDataString(value).Trim();
            // Rejects "." and ".." and any separator or URL delimiter, so "2023" passes but "..",
            // "a:b" or "x?y" fail.
            return decoded != "." && decoded != ".." && decoded.IndexOfAny(new[] { '/', '\\', ':', '?', '#' }) < 0;
        }

        /// <summary>
        /// Makes sure one folder exists at folderPath in the drive, creating only the last path
        /// part if it is missing; returns true when the folder is found or was created.
        /// </summary>
        public async Task<bool> CreateFolderIfNotExist(string libraryId, string folderPath, string accessToken)
        {
            try
            {
                // Sets the caller's token on the shared client for both the check and the create
                // request.
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                // Check if folder exists
                string checkFolderExistenceUrl = "https://graph.microsoft.com/v1.0/drives/" + libraryId + "/root:/" + folderPath;
                // Splits the path at its last slash. For "Live/BrandA/Office1" the parent is
                // "Live/BrandA" and the new folder name is "Office1".
                int parentEnd = folderPath.LastIndexOf('/');
                // With no slash, as in "Live", the folder is created directly under the drive
                // root; otherwise under the parent path. The parent itself is not created here.
                string createFolderUrl = "https://graph.microsoft.com/v1.0/drives/" + libraryId + (parentEnd < 0 ? "/root/children" : "/root:/" + folderPath[..parentEnd] + ":/children");

                // Any non-success answer to the lookup, not only "not found", leads to a create
                // attempt.
                var folderResponse = await _httpClient.GetAsync(checkFolderExistenceUrl);
                // The body names the last path part and carries an empty "folder" object, which
                // marks the new item as a folder.
                if (!folderResponse.IsSuccessStatusCode)
                {
                    // Create folder
                    var createFolderResponse = await _httpClient.PostAsync(createFolderUrl, new StringContent(JsonConvert.SerializeObject(new { name = folderPath[(parentEnd + 1)..], folder = new { } }), System.Text.Encoding.UTF8, "application/json"));
                    // A failed create, for example when the parent path does not exist, reports
                    // false.
                    if(!createFolderResponse.IsSuccessStatusCode)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                // Any exception, including a null folderPath, is swallowed and reported as false.
                return false;
            }
        }
    }
}
