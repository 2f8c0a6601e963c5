/*
 * Reads and writes guest-facing client data through an Entity Framework context: associate
 * clients, manager and office details, payments with their services, dashboard news and requests,
 * and request actions with notes, SOS notifications and attached files. Each query and submit
 * method opens a serializable transaction and fills the view model passed in, or a new one. It
 * reports the outcome through FailureStatus, Massage and StatusCode: 200 for found data, 404 for
 * none, and 500 with the exception message on failure. SubmitRequest saves a new action and, when
 * a file is supplied, calls UploadRequestFile, whose database write joins the same open
 * transaction, so a failed upload can be rolled back with the action. GetRequestById calls
 * GetActionFileByName for each stored file reference to pull item metadata from the Microsoft
 * Graph drive named in configuration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Briletro.Data.Contexts;
using Briletro.Data.Models;
using Briletro.Repo.FileCabinetRepositories;
using Briletro.Repo.HelperModels.TokenHelper;
using Briletro.Repo.ViewModels;
using Briletro.Repo.ViewModels.FileCabinetModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Action = Briletro.Data.Models.Action;

namespace Briletro.Repo.StaffRepositories
{
    public partial class StaffRepository : IStaffRepository
    {
        /// <summary>
        /// Supplies the SharePointSettings section, whose library_id names the Graph drive used for
        /// uploads and downloads.
        /// </summary>
        private readonly IConfiguration configuration;
        /// <summary>
        /// Used in these methods only to obtain a Graph access token before each SharePoint
        /// request.
        /// </summary>
        private readonly IFileCabinetRepository filerepo;
        /// <summary>
        /// Single context for every query here; because UploadRequestFile saves through it too,
        /// that save becomes part of whatever transaction a caller has open on this context.
        /// </summary>
        private readonly DataContext dbcon;
        private readonly ITokenManager tokenmanage;

        /// <summary>
        /// Shared by every Graph call; each SharePoint method overwrites its default Authorization
        /// header with a freshly fetched bearer token, so the header holds whichever token was set
        /// last.
        /// </summary>
        private readonly HttpClient _httpClient; // Injected HttpClient


        /// <summary>
        /// Only stores the supplied collaborators; no query or request runs until a method is
        /// called.
        /// </summary>
        public StaffRepository(DataContext dbcon, ITokenManager tokenmanage, IConfiguration configuration, HttpClient httpClient, IFileCabinetRepository filerepo)
        {
            this.dbcon = dbcon;
            this.filerepo = filerepo;
            this.tokenmanage = tokenmanage;
            this.configuration = configuration;
            _httpClient = httpClient;
        }

        /// <summary>
        /// Lists the sub-clients linked to the guest's client, matched on MainClientId and
        /// MainClientType and counted as active when LeafcloudStatus is 1, each joined with its
        /// internal data, partner, manager and office.
        /// </summary>
        public async Task<AssociateListViewModel> GetAssociateList(AssociateListViewModel objModel)
        {
            using IDbContextTransaction Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable);
            // All reads below run in the serializable transaction opened above; commit ends it on
            // success, and rollback ends it on any exception.
            try
            {

                // Fetching Associate Lists
                var getAllAssociate = await dbcon.SetupLeafcloudForClients.Where(_ => _.MainClientId == objModel.GuestInfo.ClientId && _.MainClientType == objModel.GuestInfo.ClientType && _.LeafcloudStatus == 1).ToListAsync();


                // Replaced with an empty list before filling, so any list the caller sent is
                // discarded and a 404 result still carries an empty list.
                objModel.AssociateListInfo = new List<AssociateList>();


                // The 200 branch is chosen by the links, not by what gets added: a link without an
                // internal data row is skipped, so the list can be shorter than the links, or even
                // empty, while the status is still 200.
                if (getAllAssociate.Any())
                {
                    foreach (var associate in getAllAssociate)
                    {
                        // Internal data is keyed by the sub-client's id and type; only the first
                        // matching row is used.
                        var GetInterNalData = await dbcon.InternalDatums.FirstOrDefaultAsync(_ => _.ReferenceId == associate.SubClientId && _.Reference == associate.SubClientType);
                        if (GetInterNalData != null)
                        {

                            // Partner and manager are loaded in one query and split below by id;
                            // when both ids point to the same staff row, that row fills both
                            // slots.
                            var GetStaffInfo = await dbcon.Staff.Where(_ => _.Id == GetInterNalData.Partner || _.Id == GetInterNalData.Manager).ToListAsync();

                            // Get Office Adress
                            var GetOfficeInfo = await dbcon.Offices.FirstOrDefaultAsync(_ => _.Id == GetInterNalData.Office);


                            var newAssociate = new AssociateList();
                            newAssociate.SubClientInfo = associate;
                            // Either slot is null when its id matches no staff row.
                            newAssociate.ManagerInfo = GetStaffInfo.FirstOrDefault(_ => _.Id == GetInterNalData.Manager);
                            newAssociate.PartnerInfo = GetStaffInfo.FirstOrDefault(_ => _.Id == GetInterNalData.Partner);
                            // Null when the office id matches no office row.
                            newAssociate.OfficeInfo = GetOfficeInfo;
                            objModel.AssociateListInfo.Add(newAssociate);
                        }

                    }
                    objModel.Massage = "Associate List Data Found";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = 200;
                }
                else
                {

                    objModel.FailureStatus = false;
                    objModel.Massage = "No Data Found";
                    objModel.StatusCode = 404;

                }

                await Transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                // The message of any exception, including one thrown for a null GuestInfo, becomes
                // the response text with status 500.
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;

            }
            return objModel;
        }




        /// <summary>
        /// Fills partner, manager, office with its state, and referral details for one client from
        /// its active internal data row, meaning Status 1.
        /// </summary>
        public async Task<ManagerViewModel> GetManagerInfo(ManagerViewModel objModel)
        {

            using IDbContextTransaction Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable);
            try
            {
                // The client is matched by ReferenceId and Reference equal to its id and type;
                // with no active row the result is 404 and no staff or office fields are touched.
                var internalData = await dbcon.InternalDatums.FirstOrDefaultAsync(e => e.ReferenceId == objModel.ClientInfo.ClientId && e.Reference == objModel.ClientInfo.ClientType && e.Status == 1);
                if (internalData != null)
                {
                    // Get Partner Info 
                    var GetPartnerInfo = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == internalData.Partner);

                    // Get Manager Info

                    var GetManagerInfo = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == internalData.Manager);
                    // Partner and manager are assigned only when found, so a missing staff row
                    // leaves whatever value the caller's model held.
                    if (GetPartnerInfo != null)
                    {
                        objModel.PartnerInfo = GetPartnerInfo;
                    }
                    if (GetManagerInfo != null)
                    {
                        objModel.ManagerInfo = GetManagerInfo;
                    }

                    // Get Office Adress

                    var GetOfficeDetails = await dbcon.Offices.FirstOrDefaultAsync(_ => _.Id == internalData.Office);

                    // The state is looked up only when an office exists; OfficeStateInfo is null
                    // when the office's State id matches no state row.
                    if (GetOfficeDetails != null)
                    {
                        objModel.OfficeInfo = GetOfficeDetails;

                        var GetStateInfo = await dbcon.States.FirstOrDefaultAsync(_ => _.Id == GetOfficeDetails.State);

                        objModel.OfficeStateInfo = GetStateInfo;
                    }

                    // Get Refer By
                    objModel.ReferBySource = await dbcon.ReferredBySources.Where(_ => _.Id == internalData.ReferredBySource).Select(_ => _.Source).FirstOrDefaultAsync();
                    // The referral source text above is projected from ReferredBySources and is
                    // null when no row matches; the referrer name is copied straight from internal
                    // data.
                    objModel.ReferByName = internalData.ReferredByName;

                    objModel.Massage = "Manager Data Found";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = 200;
                }
                else
                {

                    objModel.FailureStatus = false;
                    objModel.Massage = "No Data Found";
                    objModel.StatusCode = 404;
                }
                await Transaction.CommitAsync();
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

        /// <summary>
        /// Builds one payment entry per collection of the guest's client whose Status is not 0,
        /// each carrying client contact or individual data, title links, service requests with
        /// staff, service, category and notes, and the linked project.
        /// </summary>
        public async Task<PaymentListViewModel> PaymentInfo(PaymentListViewModel objModel)
        {
            using IDbContextTransaction Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable);

            try
            {

                // Collections are matched on the client id and client type from GuestInfo; the
                // same type is tested again below to choose which client details to load.
                var getAll = await dbcon.Collections.Where(_ => _.Client == objModel.GuestInfo.ClientId && _.ClientType == objModel.GuestInfo.ClientType && _.Status != 0).ToListAsync();

                // Reset to an empty list, so a 404 response carries an empty list rather than the
                // caller's.
                objModel.PaymentListInfoModel = new List<PaymentInfoList>();
                if (getAll.Any())
                {
                    foreach (var collectionitem in getAll)
                    {
                        // Both inner lists are created up front so every entry has non-null lists
                        // even when no titles or services exist.
                        var newPaymentInfo = new PaymentInfoList();
                        newPaymentInfo.ServiceListModel = new List<ServiceInfoList>();
                        newPaymentInfo.ManagerPercentageInfo = new List<ManagerPercentage>();

                        newPaymentInfo.CollectionInfo = collectionitem;





                        // Only the exact values company and individual load client details; any
                        // other type leaves contact and title data empty but still loads services
                        // and project.
                        if (objModel.GuestInfo.ClientType == "company")
                        {
                            //Get Contact Information For Clients
                            var getContactInfo = await dbcon.ContactInfos.FirstOrDefaultAsync(_ => _.ReferenceId == collectionitem.Client && _.Status == 1);

                            // Contact info is the first active row whose ReferenceId is the
                            // client; country and contact type names are resolved from it only
                            // when it exists.
                            if (getContactInfo != null)
                            {
                                newPaymentInfo.CompanyClientContactInfo = getContactInfo;

                                var countryName = await dbcon.Countrys.Where(_ => _.Id == getContactInfo.Country).Select(_ => _.CountryName).FirstOrDefaultAsync();

                                newPaymentInfo.CountryName = countryName;
                                var contactTypeName = await dbcon.ContactInfoTypes.Where(_ => _.Id == getContactInfo.Type).Select(_ => _.Type).FirstOrDefaultAsync();
                                newPaymentInfo.ContactTypeName = contactTypeName;
                            }


                            // For a company, titles link it to individuals; each entry pairs the
                            // title row with its individual, which may be null.
                            var getAllTitle = await dbcon.Titles.Where(_ => _.CompanyId == collectionitem.Client && _.Status == 1).ToListAsync();
                            if (getAllTitle.Any())
                            {
                                foreach (var managerper in getAllTitle)
                                {
                                    // Get Invidual Info
                                    var getIndividual = await dbcon.Individuals.FirstOrDefaultAsync(_ => _.Id == managerper.IndividualId);

                                    var newEntry = new ManagerPercentage
                                    {
                                        IndividualInfo = getIndividual,

                                        PercentageInfo = managerper,
                                    };
                                    // The language name is looked up only for a found individual,
                                    // so LanguageName stays unset otherwise.
                                    if (getIndividual != null)
                                    {
                                        var langName = await dbcon.Languages.Where(_ => _.Id == getIndividual.Language).Select(_ => _.Language1).FirstOrDefaultAsync();
                                        newEntry.LanguageName = langName;
                                    }

                                    newPaymentInfo.ManagerPercentageInfo.Add(newEntry);
                                }
                            }


                        }
                        else if (objModel.GuestInfo.ClientType == "individual")
                        {
                            //Get Invidividual Info For Clients
                            var findIndiCLient = await dbcon.Individuals.FirstOrDefaultAsync(_ => _.Id == collectionitem.Client && _.Status == 1);
                            // A missing or inactive individual leaves IndividualClientContactInfo
                            // unset.
                            if (findIndiCLient != null)
                            {
                                newPaymentInfo.IndividualClientContactInfo = findIndiCLient;
                            }


                            // For an individual, the same Titles table is read from the other
                            // side, by IndividualId, and each title is paired with its company,
                            // which may be null.
                            var getAllTitle = await dbcon.Titles.Where(_ => _.IndividualId == collectionitem.Client && _.Status == 1).ToListAsync();

                            if (getAllTitle.Any())
                            {
                                foreach (var managerper in getAllTitle)
                                {
                                    // Get Company Info
                                    var getCompany = await dbcon.Companys.FirstOrDefaultAsync(_ => _.Id == managerper.CompanyId);

                                    var newEntry = new ManagerPercentage
                                    {
                                        CompanyInfo = getCompany,

                                        PercentageInfo = managerper,
                                    };
                                    newPaymentInfo.ManagerPercentageInfo.Add(newEntry);
                                }
                            }


                        }



                        // Get Service List 
                        var getServiceList = await dbcon.ServiceRequests.Where(_ => _.OrderId == collectionitem.OrderId).ToListAsync();

                        // Each service request on the collection's order becomes one service
                        // entry; an order with no requests gives an empty ServiceListModel.
                        foreach (var ServiceItem in getServiceList)
                        {
                            // Get Requeted Staff Info
                            var getRequestedStaffInfo = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == ServiceItem.ResponsibleStaff);
                            // The service is loaded with its Category and without tracking, so
                            // these entities are not watched by the context.
                            var getServiceInfo = await dbcon.Services.Include(_ => _.Category).AsNoTracking().FirstOrDefaultAsync(_ => _.Id == ServiceItem.ServicesId); ;

                            // Fetch Service Notes
                            var newService = new ServiceInfoList();
                            newService.ReqInfo = ServiceItem;
                            newService.ServiceInfo = getServiceInfo;
                            newService.RequesetedStaffInfo = getRequestedStaffInfo;
                            newService.NotesListInfo = new List<Note>();
                            // Notes link to a service request through Reference service and a
                            // ReferenceId holding the request id as text, so the id is converted
                            // with ToString before comparing.
                            var getAllServiceNote = await dbcon.Notes.Where(_ => _.Reference == "service" && _.ReferenceId == ServiceItem.Id.ToString()).ToListAsync();
                            if (getAllServiceNote.Any())
                            {
                                newService.NotesListInfo.AddRange(getAllServiceNote);
                            }


                            newPaymentInfo.ServiceListModel.Add(newService);
                        }

                        // Get Project Data
                        var getProjectInfo = await dbcon.ConnectProjectWithInvoices.FirstOrDefaultAsync(_ => _.InvoiceId == collectionitem.InvoiceId);
                        // The project link is matched by the collection's InvoiceId and is null
                        // when none exists.
                        newPaymentInfo.ProjectInfo = getProjectInfo;


                        objModel.PaymentListInfoModel.Add(newPaymentInfo);
                    }
                    objModel.FailureStatus = false;
                    objModel.Massage = "Staff Data Found";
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
                // Any exception rolls back and reports its message with status 500; entries
                // completed before the exception stay in PaymentListInfoModel.
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }
            return objModel;
        }

        /// <summary>
        /// Creates a guest request as an Action row, optionally uploads its file, then records the
        /// client link, the assigned staff and any notes, committing all of it together.
        /// </summary>
        public async Task<RequetViewModel> SubmitRequest(RequetViewModel objModel)
        {
            using IDbContextTransaction Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable);
            try
            {
                // Get Guest Info For Client ID & ClienType
                var getGuestClient = await dbcon.GuestUserLists.FirstOrDefaultAsync(_ => _.StaffId == objModel.ActionModel.AddedByUser);

                // The guest record is found by matching its StaffId to the user who added the
                // action; its client fields fill any ids the request leaves empty. Without one,
                // the result is 404 with FailureStatus true and nothing is written.
                if (objModel.ActionModel != null && getGuestClient != null)
                {
                    // Action Creator
                    var newAction = new Action();
                    // A null OfficeId is stored as 0 and a null Category as the text 0.
                    newAction.OfficeId = objModel.ActionModel.OfficeId == null ? 0 : objModel.ActionModel.OfficeId;
                    newAction.Category = objModel.ActionModel.Category ?? "0";
                    newAction.CreatedOffice = objModel.ActionModel.CreatedOffice;
                    newAction.CreatedDepartment = objModel.ActionModel.CreatedDepartment;
                    newAction.AssignTo = objModel.ActionModel.AssignTo;
                    newAction.Department = objModel.ActionModel.Department;
                    newAction.Office = objModel.ActionModel.Office;
                    // Falls back to the guest's Client when the request gives no client id.
                    newAction.ClientId = objModel.ActionModel.ClientId ?? getGuestClient.Client;
                    newAction.Subject = objModel.ActionModel.Subject;
                    newAction.Message = objModel.ActionModel.Message;
                    // Start and completion dates begin at DateOnly.MinValue, and the status begins
                    // at 0.
                    newAction.StartDate = DateOnly.MinValue;
                    newAction.CompleteDate = DateOnly.MinValue;
                    newAction.Priority = objModel.ActionModel.Priority;
                    newAction.Status = 0;
                    newAction.AddedByUser = objModel.ActionModel.AddedByUser;
                    newAction.DueDate = objModel.ActionModel.DueDate;
                    newAction.MyTask = objModel.ActionModel.MyTask;
                    newAction.IsAll = 0;
                    newAction.IsCreatedFromAction = "y";
                    // The guest's ClientId is stored here as text; DashboardInfo and GetAllRequest
                    // find requests by comparing this field with the guest ClientId converted to
                    // text.
                    newAction.ClientIdForGuest = objModel.ActionModel.ClientIdForGuest ?? getGuestClient.ClientId.ToString();
                    // The assignee kind defaults to staff when none is given.
                    newAction.AssignWhom = objModel.ActionModel.AssignWhom ?? "staff";
                    newAction.AssignToClientOffice = objModel.ActionModel.CreatedOffice;
                    // Client type becomes 1 for company and 2 for any other value, the same
                    // mapping DashboardInfo uses.
                    newAction.AssignToClientType = getGuestClient.ClientType == "company" ? 1 : 2;
                    if (objModel.ActionModel.FileData != null)
                    {
                        newAction.FileData = objModel.ActionModel.FileData;
                    }
                    // A null FileType is stored as an empty string.
                    newAction.FileType = objModel.ActionModel.FileType ?? String.Empty;

                    dbcon.Actions.Add(newAction);
                    // This first save is needed so the database assigns newAction.Id, which the
                    // upload, client list, staff and notes below all reference.
                    await dbcon.SaveChangesAsync();

                    // Upload File Section

                    if (objModel.UploadFileModel != null)
                    {
                        // The new action id goes in as RequestId, which UploadRequestFile stores
                        // as the SectionId of the file reference that GetRequestById later reads
                        // under Section Action.
                        objModel.UploadFileModel.RequestId = newAction.Id;
                        var UploadFileResult = await UploadRequestFile(objModel.UploadFileModel);
                        // A failed upload rolls back the open transaction, removing the action
                        // saved above, and returns at once with FailureStatus true.
                        if (UploadFileResult.IsSuccess != true)
                        {
                            await Transaction.RollbackAsync();
                            objModel.FailureStatus = true;
                            objModel.Massage = "Action File Not Uploaded";
                            return objModel;
                        }
                    }

                    // Action Client List
                    var modelActionClientList = new ActionClientList();
                    modelActionClientList.ActionId = (int)newAction.Id;
                    modelActionClientList.ClientType = objModel.ActionClientListModel.ClientType;
                    // A ClientListId of 0 means none was given and is replaced by the guest's
                    // ClientId converted to int; for example, with a guest ClientId of 42 the
                    // stored ClientListId becomes 42.
                    modelActionClientList.ClientListId = objModel.ActionClientListModel.ClientListId == 0 ? Convert.ToInt32(getGuestClient.ClientId) : objModel.ActionClientListModel.ClientListId;
                    // The client id falls back to the guest's Client, as for the action itself.
                    modelActionClientList.ClientId = objModel.ActionClientListModel.ClientId ?? getGuestClient.Client;
                    dbcon.ActionClientLists.Add(modelActionClientList);


                    // Save Staff Data
                    var modelActionStaffList = new ActionStaff();
                    modelActionStaffList.ActionId = newAction.Id;
                    modelActionStaffList.StaffId = objModel.ActionStaffModel.StaffId;
                    dbcon.ActionStaffs.Add(modelActionStaffList);

                    // Save notes For Action


                    if (objModel.ActionNoteListModel.Any())
                    {
                        // Each note becomes its own ActionNote row, stamped with the action's
                        // AddedByUser and keeping its own ReadStatus.
                        foreach (var note in objModel.ActionNoteListModel)
                        {
                            var modelActionNoteList = new ActionNote();
                            modelActionNoteList.ActionId = newAction.Id;
                            modelActionNoteList.Note = note.Note;
                            modelActionNoteList.AddedByUser = objModel.ActionModel.AddedByUser;
                            modelActionNoteList.ReadStatus = note.ReadStatus;
                            dbcon.ActionNotes.Add(modelActionNoteList);
                        }
                    }

                    // The caller gets back the saved entity, including its generated Id.
                    objModel.ActionModel = newAction;

                    // Writes the client link, staff and notes; the commit that follows makes them
                    // durable together with the action and any file reference saved during the
                    // upload.
                    await dbcon.SaveChangesAsync();

                    await Transaction.CommitAsync();
                    objModel.FailureStatus = false;
                    objModel.Massage = "Submit Request Sent";
                    objModel.StatusCode = 200;


                }
                else
                {
                    objModel.FailureStatus = true;
                    objModel.Massage = "No Guest Client Found";
                    objModel.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                // Rollback undoes the action and every row saved so far in this call, including a
                // file reference written by UploadRequestFile.
                await Transaction.RollbackAsync();

                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;

            }
            return objModel;

        }

        /// <summary>
        /// Returns the news items and requests for the guest's client, optionally limited to a
        /// StartDate to EndDate range, each list newest first.
        /// </summary>
        public async Task<DashboardViewModel> DashboardInfo(DashboardViewModel objModel)
        {
            using IDbContextTransaction Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable);
            try
            {
                // Client type maps to 1 for company and to 2 for every other value, including null
                // and individual.
                int ClinetTypeId = 0;
                if (objModel.GuestInfo.ClientType == "company")
                {
                    ClinetTypeId = 1;
                }
                else
                {
                    ClinetTypeId = 2;
                }

                // These wide bounds are used when StartDate or EndDate is null, so an open end of
                // the range does not narrow the results in practice.
                var BeginDate = new DateTime(1000, 1, 1, 0, 0, 0);
                var EndDate = new DateTime(9999, 12, 31, 23, 59, 59);

                // Get News & Updates
                var getNewsUpdate = await dbcon.NewsAndUpdates.Where(_ => _.ClientId == objModel.GuestInfo.ClientId.ToString() && _.ClientOffice == objModel.GuestInfo.OfficeId && _.ClientType == ClinetTypeId && _.CreatedType >= (objModel.StartDate ?? BeginDate) && _.CreatedType <= (objModel.EndDate ?? EndDate)).OrderByDescending(_ => _.CreatedType).ToListAsync();
                // News must match the client id as text, the office and the type id, with
                // CreatedType inside the range; the list is assigned only when non-empty,
                // otherwise the caller's value remains.
                if (getNewsUpdate.Any())
                {
                    objModel.newsandupdatelist = getNewsUpdate;
                }

                // Get Requests
                var getAllAction = await dbcon.Actions.Where(_ => _.ClientIdForGuest == objModel.GuestInfo.ClientId.ToString() && _.CreationDate >= (objModel.StartDate ?? BeginDate) && _.CreationDate <= (objModel.EndDate ?? EndDate)).OrderByDescending(_ => _.CreationDate).ToListAsync();
                // Requests are matched only by ClientIdForGuest and CreationDate, without office
                // or type, and are assigned only when some exist.
                if (getAllAction.Any())
                {
                    objModel.actionmodel = getAllAction;
                }

                // Either list alone is enough for 200; the result is 404 only when both are empty.
                if (getNewsUpdate.Count > 0 || getAllAction.Count > 0)
                {
                    objModel.FailureStatus = false;
                    objModel.Massage = "News & Massages Fetched";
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
                // On failure, the exception's message is returned with status 500.
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }
            return objModel;
        }

        /// <summary>
        /// Builds a single payment entry for one order of a client, returning a new
        /// PaymentListViewModel rather than the model passed in.
        /// </summary>
        public async Task<PaymentListViewModel> IndividualOrderInfo(CollectionViewModel objModel)
        {
            using IDbContextTransaction Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable);
            var newModel = new PaymentListViewModel();
            try
            {

                // The collection must match client, client type and order id with a Status other
                // than 0; when several match, only the first is used.
                var getCollectionModel = await dbcon.Collections.FirstOrDefaultAsync(_ => _.Client == objModel.collectionView.Client && _.ClientType == objModel.collectionView.ClientType && _.OrderId == objModel.collectionView.OrderId && _.Status != 0);





                // Always set to a list, so a 404 result carries an empty list.
                newModel.PaymentListInfoModel = new List<PaymentInfoList>();
                if (getCollectionModel != null)
                {
                    var newPaymentInfo = new PaymentInfoList();
                    newPaymentInfo.ServiceListModel = new List<ServiceInfoList>();
                    newPaymentInfo.ManagerPercentageInfo = new List<ManagerPercentage>();

                    newPaymentInfo.CollectionInfo = getCollectionModel;


                    // Company clients get contact info and title-linked individuals, but unlike
                    // PaymentInfo no country, contact type or language names are resolved.
                    if (getCollectionModel.ClientType == "company")
                    {
                        //Get Contact Information For Clients
                        var getContactInfo = await dbcon.ContactInfos.FirstOrDefaultAsync(_ => _.ReferenceId == getCollectionModel.Client && _.Status == 1);

                        if (getContactInfo != null)
                        {
                            newPaymentInfo.CompanyClientContactInfo = getContactInfo;

                        }


                        var getAllTitle = await dbcon.Titles.Where(_ => _.CompanyId == getCollectionModel.Client && _.Status == 1).ToListAsync();
                        if (getAllTitle.Any())
                        {
                            foreach (var managerper in getAllTitle)
                            {
                                // Get Invidual Info
                                var getIndividual = await dbcon.Individuals.FirstOrDefaultAsync(_ => _.Id == managerper.IndividualId);

                                var newEntry = new ManagerPercentage
                                {
                                    IndividualInfo = getIndividual,

                                    PercentageInfo = managerper,
                                };
                                newPaymentInfo.ManagerPercentageInfo.Add(newEntry);
                            }
                        }


                    }
                    else if (getCollectionModel.ClientType == "individual")
                    {
                        //Get Invidividual Info For Clients
                        var findIndiCLient = await dbcon.Individuals.FirstOrDefaultAsync(_ => _.Id == getCollectionModel.Client && _.Status == 1);
                        // A missing or inactive individual leaves IndividualClientContactInfo
                        // unset.
                        if (findIndiCLient != null)
                        {
                            newPaymentInfo.IndividualClientContactInfo = findIndiCLient;
                        }


                        // Titles are read by IndividualId, and each is paired with its company,
                        // which may be null.
                        var getAllTitle = await dbcon.Titles.Where(_ => _.IndividualId == getCollectionModel.Client && _.Status == 1).ToListAsync();

                        if (getAllTitle.Any())
                        {
                            foreach (var managerper in getAllTitle)
                            {
                                // Get Company Info
                                var getCompany = await dbcon.Companys.FirstOrDefaultAsync(_ => _.Id == managerper.CompanyId);

                                var newEntry = new ManagerPercentage
                                {
                                    CompanyInfo = getCompany,

                                    PercentageInfo = managerper,
                                };
                                newPaymentInfo.ManagerPercentageInfo.Add(newEntry);
                            }
                        }


                    }



                    // Get Service List 
                    var getServiceList = await dbcon.ServiceRequests.Where(_ => _.OrderId == getCollectionModel.OrderId).ToListAsync();

                    // Service requests, staff, service with category and service notes are
                    // gathered the same way as in PaymentInfo.
                    foreach (var ServiceItem in getServiceList)
                    {
                        // Get Requeted Staff Info
                        var getRequestedStaffInfo = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == ServiceItem.ResponsibleStaff);
                        var getServiceInfo = await dbcon.Services.Include(_ => _.Category).AsNoTracking().FirstOrDefaultAsync(_ => _.Id == ServiceItem.ServicesId); ;

                        // Fetch Service Notes
                        var newService = new ServiceInfoList();
                        newService.ReqInfo = ServiceItem;
                        newService.ServiceInfo = getServiceInfo;
                        newService.RequesetedStaffInfo = getRequestedStaffInfo;
                        newService.NotesListInfo = new List<Note>();
                        var getAllServiceNote = await dbcon.Notes.Where(_ => _.Reference == "service" && _.ReferenceId == ServiceItem.Id.ToString()).ToListAsync();
                        if (getAllServiceNote.Any())
                        {
                            newService.NotesListInfo.AddRange(getAllServiceNote);
                        }


                        newPaymentInfo.ServiceListModel.Add(newService);
                    }

                    // Get Project Data
                    var getProjectInfo = await dbcon.ConnectProjectWithInvoices.FirstOrDefaultAsync(_ => _.InvoiceId == getCollectionModel.InvoiceId);
                    // Null when no project is linked to the collection's InvoiceId.
                    newPaymentInfo.ProjectInfo = getProjectInfo;


                    // Exactly one entry is added on success.
                    newModel.PaymentListInfoModel.Add(newPaymentInfo);
                    newModel.FailureStatus = false;
                    newModel.Massage = "Payment Data Found";
                    newModel.StatusCode = 200;
                }
                else
                {
                    newModel.FailureStatus = false;
                    newModel.Massage = "No Data Found";
                    newModel.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported on the new model, not on objModel.
                await Transaction.RollbackAsync();

                newModel.FailureStatus = true;
                newModel.Massage = ex.Message;
                newModel.StatusCode = 500;

            }
            return newModel;
        }

        /// <summary>
        /// Lists every request for the guest's client, each with its staff and client assignment,
        /// its notes, and its SOS notifications with their assigned staff.
        /// </summary>
        public async Task<SubmitRequestViewModel> GetAllRequest(SubmitRequestViewModel objModel)
        {
            using IDbContextTransaction Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable);
            try
            {

                // Requests are matched by ClientIdForGuest against the guest ClientId as text and
                // ordered by Id descending, highest first.
                var getAllRequest = await dbcon.Actions.Where(_ => _.ClientIdForGuest == objModel.GuestInfo.ClientId.ToString()).OrderByDescending(_ => _.Id).ToListAsync();

                // Replaced with an empty list before filling; a 404 result carries it empty.
                objModel.RequestInfoListModel = new List<RequetViewModel>();
                if (getAllRequest.Any())
                {
                    foreach (var action in getAllRequest)
                    {
                        var newRequest = new RequetViewModel();
                        // Each request gets fresh lists, so none is null even when no notes or SOS
                        // rows exist.
                        newRequest.SOSNotificaitonList = new List<SOSNotifications>();

                        newRequest.ActionModel = action;
                        newRequest.ActionNoteListModel = new List<ActionNote>();

                        // Latest Staff Assign
                        var getLatestStaffAssign = await dbcon.ActionStaffs.FirstOrDefaultAsync(_ => _.ActionId == action.Id);
                        if (getLatestStaffAssign != null)
                        {
                            newRequest.ActionStaffModel = getLatestStaffAssign;
                        }

                        // Latest Client Assign
                        var getLatestClientAssign = await dbcon.ActionClientLists.FirstOrDefaultAsync(_ => _.ActionId == action.Id);
                        // Same as above for the client assignment; the field stays unset when no
                        // row exists.
                        if (getLatestClientAssign != null)
                        {
                            newRequest.ActionClientListModel = getLatestClientAssign;
                        }


                        // Fetch All  Notes

                        var getActionAllNotes = await dbcon.ActionNotes.Where(_ => _.ActionId == action.Id).ToListAsync();
                        // Notes are copied in the order the query returned them.
                        foreach (var note in getActionAllNotes)
                        {
                            newRequest.ActionNoteListModel.Add(note);
                        }


                        // Get the SOS data
                        var getSosList = await dbcon.SosNotifications.Where(_ => _.ReferenceId == action.Id).ToListAsync();

                        // Each SOS notification referencing the action becomes one entry with its
                        // staff rows; unlike GetRequestById, no SOS file is loaded here.
                        foreach (var sos in getSosList)
                        {
                            var newSosInfo = new SOSNotifications();

                            newSosInfo.SosStaffList = new List<SOSStaffs>();

                            var getSoStaffList = await dbcon.SosNotificationStaffs.Where(_ => _.SosNotificationId == sos.Id).ToListAsync();

                            foreach (var sosstaffmodel in getSoStaffList)
                            {

                                // Wraps one SOS staff row together with the staff record it points
                                // to.
                                var newModel = new SOSStaffs();

                                // If any sos notification staff is assigned to then get the staff.
                                // Get Asigned Staff Infor From Staff Table

                                var staffData = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == sosstaffmodel.StaffId);
                                // A staff id with no staff row leaves SOSAssignedStaffInfo unset,
                                // but the SOS staff row is still kept.
                                if (staffData != null)
                                {
                                    newModel.SOSAssignedStaffInfo = staffData;
                                }
                                newModel.SosStaffInfo = sosstaffmodel;
                                newSosInfo.SosStaffList.Add(newModel);
                            }

                            // End .


                            newSosInfo.SosMsgInfo = sos;


                            newRequest.SOSNotificaitonList.Add(newSosInfo);  // Fetch all sos notifications for each action id that has been fetched.
                        }
                        // End


                        objModel.RequestInfoListModel.Add(newRequest);
                    }
                    objModel.FailureStatus = false;
                    objModel.Massage = "Request Data Found";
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
                // Any exception rolls back and reports its message with status 500; requests added
                // before it stay in the list.
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;

            }
            return objModel;
        }
        // For Direct ShortCut To Get Action By Shortcuts
        public async Task<RequetViewModel> GetRequestById(RequetViewModel objModel)
        {
            using IDbContextTransaction Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable);
            // Loads one request by ActionModel.Id with its assignments, notes, SOS notifications
            // and their files, and the action's own files; file data comes from SharePoint through
            // GetActionFileByName.
            try
            {

                // A null ActionModel and an unknown id both give 404 with FailureStatus false.
                if (objModel.ActionModel != null)
                {
                    var getAction = await dbcon.Actions.FirstOrDefaultAsync(_ => _.Id == objModel.ActionModel.Id);
                    if (getAction != null)
                    {
                        // Only the action is replaced from the database; other fields of the
                        // caller's model keep their values until they are set below.
                        objModel.ActionModel = getAction;

                        objModel.ActionNoteListModel = new List<ActionNote>();
                        objModel.SOSNotificaitonList = new List<SOSNotifications>();
                        // The lists are created before any lookup so they are non-null in the 200
                        // result.
                        objModel.ActionFileList = new List<UploadedFileDetails>();

                        // Latest Staff Assign
                        var getLatestStaffAssign = await dbcon.ActionStaffs.FirstOrDefaultAsync(_ => _.ActionId == getAction.Id);
                        // As in GetAllRequest, the first matching staff and client rows are taken
                        // without ordering.
                        if (getLatestStaffAssign != null)
                        {
                            objModel.ActionStaffModel = getLatestStaffAssign;
                        }

                        // Latest Client Assign
                        var getLatestClientAssign = await dbcon.ActionClientLists.FirstOrDefaultAsync(_ => _.ActionId == getAction.Id);
                        if (getLatestClientAssign != null)
                        {
                            objModel.ActionClientListModel = getLatestClientAssign;
                        }

                        // Fetch All  Notes

                        var getActionAllNotes = await dbcon.ActionNotes.Where(_ => _.ActionId == getAction.Id).ToListAsync();
                        foreach (var note in getActionAllNotes)
                        {
                            objModel.ActionNoteListModel.Add(note);
                        }


                        // Get the SOS data
                        var getSosList = await dbcon.SosNotifications.Where(_ => _.ReferenceId == getAction.Id).ToListAsync();

                        // Each SOS entry starts with an empty file detail, so SOSFileDetail is
                        // never null even without a stored file.
                        foreach (var sos in getSosList)
                        {
                            var newSosInfo = new SOSNotifications();

                            newSosInfo.SosStaffList = new List<SOSStaffs>();

                            newSosInfo.SOSFileDetail = new UploadedFileDetails();

                            var getSoStaffList = await dbcon.SosNotificationStaffs.Where(_ => _.SosNotificationId == sos.Id).ToListAsync();

                            foreach (var sosstaffmodel in getSoStaffList)
                            {

                                var newModel = new SOSStaffs();

                                // If any sos notification staff is assigned to then get the staff.
                                // Get Asigned Staff Infor From Staff Table

                                var staffData = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == sosstaffmodel.StaffId);
                                if (staffData != null)
                                {
                                    newModel.SOSAssignedStaffInfo = staffData;
                                }
                                newModel.SosStaffInfo = sosstaffmodel;
                                newSosInfo.SosStaffList.Add(newModel);
                            }

                            // End .


                            newSosInfo.SosMsgInfo = sos;

                            // Get SOS File 
                            var getSosFileData = await dbcon.SharepointFileStructureLocalReferences.FirstOrDefaultAsync(_ => _.Section == "Action SOS" && _.SectionId == sos.Id.ToString());


                            // SOS files are stored under Section Action SOS with the SOS id as
                            // text; only the first such reference is used per notification.
                            if (getSosFileData != null)
                            {


                                // The stored reference's brand, office, client type, client id,
                                // folder and file name are the parts GetActionFileByName joins
                                // into the Graph path.
                                var resulteSos = new Result()
                                {
                                    SharepointInfo = new SharepointParameter()
                                    {
                                        Brand = getSosFileData.Brand,
                                        OfficeId = getSosFileData.OfficeId,
                                        ClientType = getSosFileData.ClientType,
                                        ClientId = getSosFileData.ClientId,
                                        SharepointFolderName = getSosFileData.SharepointFolderName,
                                        FileName = getSosFileData.FileName,

                                    }
                                };
                                newSosInfo.SOSFileDetail.FileModel = getSosFileData;
                                // Awaits one Graph request per file; a failed request does not
                                // throw here but comes back as a Result with Status false.
                                newSosInfo.SOSFileDetail.FileData = await GetActionFileByName(resulteSos);

                            }

                            // End



                            objModel.SOSNotificaitonList.Add(newSosInfo);  // Fetch all sos notifications for each action id that has been fetched.
                        }
                        // End


                        // Action File Section

                        var getActionFile = await dbcon.SharepointFileStructureLocalReferences.Where(_ => _.Section == "Action" && _.SectionId == getAction.Id.ToString()).ToListAsync();
                        // Every file reference under Section Action with this action's id is
                        // fetched, which includes those UploadRequestFile wrote for SubmitRequest.
                        foreach (var item in getActionFile)
                        {
                            var activeFileDetail = new UploadedFileDetails();

                            var resultact = new Result()
                            {
                                SharepointInfo = new SharepointParameter()
                                {
                                    Brand = item.Brand,
                                    OfficeId = item.OfficeId,
                                    ClientType = item.ClientType,
                                    ClientId = item.ClientId,
                                    SharepointFolderName = item.SharepointFolderName,
                                    FileName = item.FileName,

                                }
                            };


                            activeFileDetail.FileModel = item;
                            // Each action file costs one Graph call, and the calls run one after
                            // another.
                            activeFileDetail.FileData = await GetActionFileByName(resultact);

                            objModel.ActionFileList.Add(activeFileDetail);
                        }
                        // End

                        objModel.FailureStatus = false;
                        objModel.Massage = "Request Data Found";
                        objModel.StatusCode = 200;
                    }
                    else
                    {
                        objModel.FailureStatus = false;
                        objModel.Massage = "No Request Found";
                        objModel.StatusCode = 404;
                    }
                }
                else
                {
                    objModel.FailureStatus = false;
                    objModel.Massage = "No Request Found";
                    objModel.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                // An exception from any query, or from the token fetch or path building in
                // GetActionFileByName, ends here with status 500.
                await Transaction.RollbackAsync();

                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;

            }
            return objModel;
        }

        // For Direct ShortCut To Get Action By Shortcuts End


        public async Task<UploadFile> UploadRequestFile(UploadFile UploadedFile)
        {
            // Uploads a request attachment to the SharePoint drive through Microsoft Graph and
            // records it in SharepointFileStructureLocalReferences. The outcome is reported
            // through IsSuccess and ResponseMassage, and exceptions are caught and returned as
            // failures rather than thrown.
            try
            {
                // library_id from SharePointSettings identifies the drive in every Graph URL built
                // below.
                var data_section = configuration.GetSection("SharePointSettings");
                var library_id = data_section["library_id"];

                // The token is requested before the input checks, so even an input that fails them
                // costs one token call.
                var NewResult = await filerepo.GetAccessTokenForGraphAPI();

                // The path form drives/{id}/root:/ lets the code below address folders and files
                // by their path under the drive root.
                var uploadUrl = "https://graph.microsoft.com/v1.0/drives/" + library_id + "/root:/";
                // Both the file bytes and a file name are required; otherwise the call fails
                // without any upload attempt.
                if (UploadedFile.FileData != null && UploadedFile.FileName != null)
                {
                    string TotalName = "";

                    // With a document type, the name is built from that type's VariableSequence;
                    // without one, the given FileName is used unchanged.
                    if (UploadedFile.DocumentType != null)
                    {
                        var variableSequence = await dbcon.ManageDocumentTypes.Where(_ => _.DocumentType == UploadedFile.DocumentType).Select(_ => _.VariableSequence).FirstOrDefaultAsync();
                        // With no sequence row for the document type, the built name stays empty.
                        if (variableSequence != null)
                        {
                            // The sequence is a comma-separated list of field keys; each known key
                            // adds its field's value, and unknown keys or empty values add
                            // nothing.
                            var splittedSequence = new List<string>(variableSequence.Split(','));
                            string variabletext = "";
                            foreach (string item in splittedSequence)
                            {
                                switch (item)
                                {
                                    case "year":
                                        variabletext = UploadedFile.Year ?? "";
                                        break;
                                    case "period_code":
                                        variabletext = UploadedFile.PeriodText ?? "";
                                        break;
                                    case "period":
                                        variabletext = UploadedFile.Period ?? "";
                                        break;
                                    case "document_type":
                                        variabletext = UploadedFile.DocumentType ?? "";
                                        break;
                                    case "description":
                                        variabletext = UploadedFile.Description ?? "";
                                        break;
                                    case "client_id":
                                        variabletext = UploadedFile.ClientId ?? "";
                                        break;
                                    default:
                                        variabletext = "";
                                        break;
                                }
                                // Non-empty parts are joined with hyphens. For example, a sequence
                                // of year,document_type,description with Year A, DocumentType B
                                // and an empty Description gives A-B.
                                if (variabletext != "")
                                {
                                    TotalName += (TotalName != "" ? "-" + variabletext : variabletext);
                                }
                            }
                        }
                    }
                    else
                    {
                        TotalName = UploadedFile.FileName;
                    }



                    // Makes the name unique across every stored file reference, whatever its
                    // folder: if A-B exists it tries A-B-1, then A-B-2, always appending to the
                    // base name rather than stacking suffixes.
                    int IncrementDigit = 1;
                    var originalFileName = TotalName;

                    var checkFileUploaded = await dbcon.SharepointFileStructureLocalReferences.FirstOrDefaultAsync(_ => _.FileName == TotalName);
                    while (checkFileUploaded != null)
                    {

                        TotalName = originalFileName + $"-{IncrementDigit}";
                        IncrementDigit = IncrementDigit + 1;
                        checkFileUploaded = await dbcon.SharepointFileStructureLocalReferences.FirstOrDefaultAsync(_ => _.FileName == TotalName);

                    }


                    // Captures the metadata fields for the database record; values may be null and
                    // are stored as they are.
                    var fieldDictionary = new Dictionary<string, string>()
                    {
                        {"year", UploadedFile.Year },
                        {"period_code", UploadedFile.PeriodText},
                        {"period", UploadedFile.Period},
                        {"description", UploadedFile.Description},

                    };


                    // The final, possibly suffixed name is written back, so both the caller and
                    // the record below see the name actually used.
                    UploadedFile.FileName = TotalName;
                    // The folder path is Live followed by brand, office id, client type, client id
                    // and folder name, each trimmed; a null Brand, OfficeId, ClientType or
                    // SharepointFolderName makes Trim throw, and the catch reports failure.
                    var remoteFolderPath = $"Live/{UploadedFile.Brand.Trim()}/{UploadedFile.OfficeId.Trim()}/{UploadedFile.ClientType.Trim()}/{UploadedFile.ClientId?.Trim()}/{UploadedFile.SharepointFolderName.Trim()}";


                    // Setting the header on the shared client means later requests on it also send
                    // this token.
                    _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", NewResult.AccessToken);

                    // Lets Check if the folder structure and the folder is already there in the sharepoint or not
                    var checkSpFolder = uploadUrl + remoteFolderPath;
                    // A GET on the folder path checks that the folder exists; any non-success
                    // answer ends the upload as failed, since this method does not create folders.
                    var checkFolderRresponse = await _httpClient.GetAsync(checkSpFolder);

                    if (!checkFolderRresponse.IsSuccessStatusCode)
                    {

                        UploadedFile.IsSuccess = false;
                        UploadedFile.ResponseMassage = "File Upload Failed";

                        return UploadedFile;
                    }


                    // The whole file is sent in one PUT to the path-based content endpoint, with
                    // the file name escaped for the URL.
                    var fileContent = new ByteArrayContent(UploadedFile.FileData);
                    var uploadFileUrl = $"{uploadUrl}{remoteFolderPath}/{Uri.EscapeDataString(UploadedFile.FileName)}:/content";
                    var uploadresponse = await _httpClient.PutAsync(uploadFileUrl, fileContent);
                    // A database record is written only after SharePoint accepts the file.
                    if (uploadresponse.IsSuccessStatusCode)
                    {

                        // The record mirrors the SharePoint location so GetActionFileByName can
                        // rebuild the path from it later.
                        var newModel = new SharepointFileStructureLocalReference();

                        // Get Staff Info
                        var getStaff = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == UploadedFile.UserId);

                        newModel.Brand = UploadedFile.Brand;
                        newModel.OfficeId = UploadedFile.OfficeId;
                        newModel.ClientType = UploadedFile.ClientType;
                        newModel.ClientId = UploadedFile.ClientId ?? string.Empty;
                        // Section Action with the request id as SectionId is how GetRequestById
                        // finds this file for its action.
                        newModel.Section = "Action";
                        newModel.SectionId = UploadedFile.RequestId.ToString();
                        newModel.Reference = "Dashboard";
                        newModel.ReferenceSubType = String.Empty;
                        newModel.SharepointFolderName = UploadedFile.SharepointFolderName;
                        newModel.DocumentType = UploadedFile.DocumentType ?? String.Empty;
                        // Variables holds a literal pair of double quotes.
                        newModel.Variables = "\"\"";
                        newModel.FileName = UploadedFile.FileName;
                        newModel.FileType = UploadedFile.FileType;
                        // The time comes from the server's local clock.
                        newModel.UploadedDateTime = System.DateTime.Now;
                        newModel.UploadedBy = UploadedFile.UserId.ToString();
                        newModel.Period = fieldDictionary["period"];
                        newModel.PeriodText = fieldDictionary["period_code"];
                        newModel.Year = fieldDictionary["year"];
                        // The year is stored both as Year and as YearText.
                        newModel.YearText = fieldDictionary["year"];
                        newModel.Description = fieldDictionary["description"];
                        newModel.SubDocumentType = String.Empty;
                        newModel.Status = "0";
                        newModel.UploadedFrom = "Client";
                        // With no matching staff, both names are null and the concatenation yields
                        // a single space.
                        newModel.UploadedByName = getStaff?.FirstName + " " + getStaff?.LastName;
                        newModel.FileAcceptanceStatus = 0;

                        await dbcon.SharepointFileStructureLocalReferences.AddAsync(newModel);
                        // This save goes through the shared context, so when called from
                        // SubmitRequest it is part of that method's open transaction and is undone
                        // by its rollback.
                        await dbcon.SaveChangesAsync();




                        UploadedFile.IsSuccess = true;
                        UploadedFile.ResponseMassage = "File Successfully Uploaded";
                        return UploadedFile;
                    }
                    else
                    {
                        UploadedFile.IsSuccess = false;
                        UploadedFile.ResponseMassage = "File Upload Failed";
                        return UploadedFile;
                    }
                }
                else
                {
                    UploadedFile.IsSuccess = false;
                    UploadedFile.ResponseMassage = "File Upload Failed";
                    return UploadedFile;
                }

            }
            catch (Exception ex)
            {
                UploadedFile.IsSuccess = false;
                // Failures from configuration, token, database or HTTP calls are all turned into a
                // failed result with the exception message appended.
                UploadedFile.ResponseMassage = "File Upload Failed & " + ex.Message;
                return UploadedFile;
            }
        }

        /// <summary>
        /// Fetches the Graph metadata of one stored file by its path and returns it as a one-item
        /// DriveItemList, with Status and Message describing the outcome.
        /// </summary>
        public async Task<Result> GetActionFileByName(Result ObjModel)
        {
            var resultData = new Result();
            // Configuration reading, the token fetch and path building run outside the try, so
            // their exceptions, such as one from a null SharepointInfo, reach the caller instead
            // of becoming a failed Result.
            var data_section = configuration.GetSection("SharePointSettings");

            var library_id = data_section["library_id"];
            var GetResult = await filerepo.GetAccessTokenForGraphAPI();
            // Only the file name is URL-escaped, with a null name treated as empty; the other
            // segments go into the URL as stored. The layout matches the one UploadRequestFile
            // uses for uploads.
            string path = $"https://graph.microsoft.com/v1.0/drives/{library_id}/root:/Live/{ObjModel.SharepointInfo.Brand}/{ObjModel.SharepointInfo.OfficeId}/{ObjModel.SharepointInfo.ClientType}/{ObjModel.SharepointInfo.ClientId}/{ObjModel.SharepointInfo.SharepointFolderName}/{Uri.EscapeDataString(ObjModel.SharepointInfo.FileName ?? string.Empty)}";
            try
            {
                _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", GetResult.AccessToken);
                // Without the :/content suffix, this GET returns the item's JSON metadata rather
                // than its bytes.
                var p_result = await _httpClient.GetAsync(path);
                if (p_result.IsSuccessStatusCode)
                {

                    // The response body is deserialized into DriveItem; a null result leaves
                    // DriveItemList unset while Status is still true.
                    var driveItem = JsonConvert.DeserializeObject<DriveItem>(await p_result.Content.ReadAsStringAsync());
                    if (driveItem != null)
                    {
                        resultData.DriveItemList = new List<DriveItem> { driveItem };
                    }
                    resultData.Status = true;
                    resultData.Message = "File retrieved successfully.";
                }
                else
                {
                    resultData.Status = false;
                    // A non-success status reports its reason phrase, for example Error: Not Found
                    // for a missing file.
                    resultData.Message = "Error: " + p_result.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                resultData.Status = false;
                resultData.Message = "Error: " + ex.Message;
            }

            return resultData;
        }



    }
}
