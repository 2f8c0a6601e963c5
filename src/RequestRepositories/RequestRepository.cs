/*
 * Implements request-side operations on one shared Entity Framework Core context: SOS posts with
 * staff assignment and an optional file upload, action notes, action status changes with tracking
 * logs, client notification texts, read flags, a merged notification dashboard, office folder and
 * staff lookups, and contact mail. Most public methods open a Serializable transaction, do their
 * work in a try block, and report the outcome through the returned model's Massage, FailureStatus
 * and StatusCode fields, using 500 for caught exceptions. AddSOS calls UploadSOSFile while its own
 * transaction is open, so the file reference row commits or rolls back with the SOS rows.
 * UpdateActionStatus writes the tracking logs that ViewActionLogs reads back, and GetStatusName
 * and GetActionStatus share one set of status codes.
 */
using Briletro.Data.Models;
using Briletro.Repo.FileCabinetRepositories;
using Briletro.Repo.HelperModels.EmailHelper;
using Briletro.Repo.RequestRepositories;
using Briletro.Repo.ViewModels;
using Briletro.Repo.ViewModels.FileCabinetModels;
using Briletro.Repo.ViewModels.RequestModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Action = Briletro.Data.Models.Action;

namespace Briletro.Repo.RequestRepositories
{
    /// <summary>
    /// Results come back in view models rather than as exceptions: whatever is thrown inside a
    /// method's try block is turned into status fields, but each transaction is opened before that
    /// block, so a failure to begin one reaches the caller. UploadSOSFile is the exception to this
    /// pattern and returns a bool.
    /// </summary>
    public class RequestRepository : IRequestRepository
    {
        /// <summary>
        /// Read only in UploadSOSFile, for the SharePointSettings section that supplies the drive
        /// id.
        /// </summary>
        private readonly IConfiguration configuration;
        /// <summary>
        /// Used only to obtain the Graph access token in UploadSOSFile.
        /// </summary>
        private readonly IFileCabinetRepository filerepo;
        /// <summary>
        /// All methods share this context, so a transaction opened on it also covers the
        /// SaveChangesAsync calls UploadSOSFile makes while AddSOS holds its transaction.
        /// </summary>
        private readonly Data.Contexts.DataContext dbcon;
        /// <summary>
        /// Sends the mail in SendContact; its string result is compared with "True" to decide
        /// success.
        /// </summary>
        private readonly IMailRepository mailRepository;
        /// <summary>
        /// Used for the Graph folder check and upload; UploadSOSFile sets its default Authorization
        /// header, so the bearer token stays on this instance for later requests.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// All dependencies arrive through injection and are stored unchanged, with no validation.
        /// </summary>
        public RequestRepository(Data.Contexts.DataContext dbcon, IMailRepository mailRepository, IConfiguration configuration, IFileCabinetRepository filerepo, HttpClient httpClient)
        {
            this.dbcon = dbcon;
            this.filerepo = filerepo;
            this.configuration = configuration;
            this.mailRepository = mailRepository;
            this._httpClient = httpClient;
        }

        /// <summary>
        /// Creates an SOS post for an action, adds one staff assignment row per listed staff id,
        /// and optionally uploads an attached file. All of this runs in one transaction, so a
        /// failed upload also undoes the database rows.
        /// </summary>
        public async Task<RequestSOSViewModel> AddSOS(RequestSOSViewModel objModel)
        {
            // The transaction also spans the database writes inside UploadSOSFile, because they go
            // through the same context.
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                SosNotification newSOS = new SosNotification();
                newSOS.Reference = "action";
                newSOS.ReferenceId = objModel.ActionId;
                newSOS.ServiceId = 0;
                newSOS.Msg = objModel.SOSMassage;
                newSOS.AddedByUser = objModel.UserId;
                newSOS.PostOrReply = 1;

                // Saving the header row first lets the database generate its Id, which the staff
                // rows and the upload below both need.
                dbcon.SosNotifications.Add(newSOS);
                await dbcon.SaveChangesAsync();

                // Handing back the tracked entity gives the caller the generated Id.
                objModel.SosModel = newSOS;

                // A null StaffId list skips assignment; nothing filters duplicate ids, so a
                // repeated id produces a repeated row.
                if (objModel.StaffId != null)
                {
                    foreach (var x in objModel.StaffId)
                    {
                        // One row per staff id, each pointing at the same SOS Id, with the numeric
                        // flag fields starting at zero.
                        SosNotificationStaff y = new SosNotificationStaff();
                        y.SosNotificationId = objModel.SosModel.Id;
                        y.StaffId = x;
                        y.Office = objModel.OfficeId;
                        y.OfficeId = objModel.OfficeName;
                        y.ReadStatus = 0;
                        y.NotificationRead = 0;
                        y.AssignedStatus = "0";
                        y.DeleteStatus = 0;
                        dbcon.SosNotificationStaffs.Add(y);
                    }
                }

                // The second save writes the staff rows; with a null or empty list it writes
                // nothing.
                await dbcon.SaveChangesAsync();

                // The upload takes its SOS id, uploader and request id from the saved header, so
                // it must run after the first save.
                if (objModel.UploadFileModel != null)
                {
                    objModel.UploadFileModel.SOSId = newSOS.Id;
                    objModel.UploadFileModel.UserId = newSOS.AddedByUser;
                    // RequestId is the action id the SOS refers to, converted to uint.
                    objModel.UploadFileModel.RequestId = (uint)newSOS.ReferenceId;
                    // UploadSOSFile reports every problem as false, including exceptions it
                    // catches itself, so this branch is the only sign that the upload failed.
                    var fileUploaded = await UploadSOSFile(objModel.UploadFileModel);
                    if (!fileUploaded)
                    {
                        // Rolling back removes the SOS and staff rows saved above. The returned
                        // model still holds the entity object with its generated Id.
                        await Transaction.RollbackAsync();
                        objModel.Massage = "SOS File Not Uploaded";
                        objModel.FailureStatus = true;
                        return objModel;
                    }
                }

                // The commit comes only after the optional upload, so success means the header,
                // the staff rows and any file reference row are all stored.
                await Transaction.CommitAsync();

                objModel.Massage = "SOS Added Successfully";
                objModel.FailureStatus = false;
                objModel.StatusCode = 200;
            }
            catch (Exception e)
            {
                // An exception from either save, or from anything else in the block, rolls back
                // everything written so far.
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = e.Message;
                objModel.StatusCode = 500;
            }

            return objModel;
        }

        /// <summary>
        /// Loads a client's notifications inside a date window, newest first, and composes each
        /// row's NotificationMassage from its Reference, Action and TrackingStatus. The composed
        /// texts are set on the loaded entities only and are never saved.
        /// </summary>
        public async Task<ClientDashboardNotificationListViewModel> GetNotifications(ClientDashboardNotificationListViewModel objModel)
        {
            // Only reads happen here; the transaction ends when it is disposed.
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                // A missing StartDate or EndDate falls back to these extremes, which leaves that
                // side of the range open. With only StartDate set, for example, every row from
                // that moment onward is returned.
                DateTime BeginDate = new DateTime(1000, 1, 1, 0, 0, 0); // Date:1000-01-01 00:00:00
                DateTime EndDate = new DateTime(9999, 12, 31, 23, 59, 59); // Date:9999-12-31 23:59:59
                // Both bounds are inclusive, and ClientType must equal the stored string exactly.
                var getInfo = await dbcon.ClientNotifications.Where(_ => _.ClientId == objModel.ClientId && _.ClientType == objModel.ClientType && (_.AddedOn >= (objModel.StartDate ?? BeginDate) && _.AddedOn <= (objModel.EndDate ?? EndDate))).OrderByDescending(_ => _.AddedOn).ToListAsync();
                if (getInfo.Any())
                {
                    // Each row gets its text from the first matching branch below. Bookkeeping or
                    // government_payment rows whose Action is signingRequestSent or
                    // signingCompleted match no branch and keep whatever text they already had.
                    for (int i = 0; i < getInfo.Count; i++)
                    {
                        // Any Reference other than the three project kinds is treated as an order,
                        // and its SectionId is shown as the invoice ID.
                        if (getInfo[i].Reference != "bookkeeping" && getInfo[i].Reference != "tax_returns" && getInfo[i].Reference != "government_payment")
                        {

                            if (getInfo[i].Action == "create")
                            {
                                getInfo[i].NotificationMassage = $"Congratulations! An order with invoice ID #{getInfo[i].SectionId} has been successfully created.";
                            }
                            else if (getInfo[i].Action == "edit")
                            {
                                getInfo[i].NotificationMassage = $"An existing order with invoice ID #{getInfo[i].SectionId} has been edited.";
                            }
                            else if (getInfo[i].Action == "tracking")
                            {
                                // Example: Action "tracking" with TrackingStatus "On Hold" and
                                // SectionId 57 falls to the last branch and yields "The status of
                                // the order with invoice ID #57 has changed to On Hold."
                                if (getInfo[i].TrackingStatus == "Started")
                                {
                                    getInfo[i].NotificationMassage = $"An order with invoice ID # {getInfo[i].SectionId} has commenced and is now in progress.";
                                }
                                else if (getInfo[i].TrackingStatus == "Completed")
                                {
                                    getInfo[i].NotificationMassage = $"An order with invoice ID # {getInfo[i].SectionId} has been completed successfully.";
                                }
                                else
                                {
                                    getInfo[i].NotificationMassage = $"The status of the order with invoice ID #{getInfo[i].SectionId} has changed to {getInfo[i].TrackingStatus}.";
                                }
                            }
                            else
                            {
                                // Any other action value, null included, still gets an error text,
                                // so the row stays in the list.
                                getInfo[i].NotificationMassage = $"Error: Invalid order action for invoice ID #{getInfo[i].SectionId}.";
                            }

                        }
                        else
                        {
                            if (getInfo[i].Reference == "bookkeeping" || getInfo[i].Reference == "tax_returns" || getInfo[i].Reference == "government_payment")
                            {
                                // Signing actions are excluded here because they get their own
                                // texts below, and only for tax_returns.
                                if (getInfo[i].Action != "signingRequestSent" && getInfo[i].Action != "signingCompleted")
                                {
                                    if (getInfo[i].Action == "create")
                                    {
                                        getInfo[i].NotificationMassage = $"Congratulations! A new project with ID #{getInfo[i].SectionId} has been successfully created.";
                                    }
                                    else if (getInfo[i].Action == "edit")
                                    {
                                        getInfo[i].NotificationMassage = $"An existing project with ID #{getInfo[i].SectionId} has been edited.";
                                    }
                                    else if (getInfo[i].Action == "tracking")
                                    {
                                        if (getInfo[i].TrackingStatus == "Started")
                                        {
                                            getInfo[i].NotificationMassage = $"A project with ID # {getInfo[i].SectionId} has commenced and is now in progress.";
                                        }
                                        else if (getInfo[i].TrackingStatus == "Completed")
                                        {
                                            getInfo[i].NotificationMassage = $"A project with ID # {getInfo[i].SectionId} has been completed successfully.";
                                        }
                                        else
                                        {
                                            getInfo[i].NotificationMassage = $"The status of the project with ID #{getInfo[i].SectionId} has changed to {getInfo[i].TrackingStatus}.";
                                        }
                                    }
                                    else
                                    {
                                        getInfo[i].NotificationMassage = $"Error: Invalid project action for ID #{getInfo[i].SectionId}.";
                                    }
                                }
                            }

                            // Only tax_returns rows carry signing texts. Example: signingCompleted
                            // with SectionId 12 gives "The signing process for Project ID #12 has
                            // been completed successfully."
                            if (getInfo[i].Reference == "tax_returns")
                            {
                                if (getInfo[i].Action == "signingRequestSent" || getInfo[i].Action == "signingCompleted")
                                {
                                    if (getInfo[i].Action == "signingRequestSent")
                                    {
                                        getInfo[i].NotificationMassage = $"A signing request sent for Project ID #{getInfo[i].SectionId}. Please review and sign promptly.";
                                    }
                                    else if (getInfo[i].Action == "signingCompleted")
                                    {
                                        getInfo[i].NotificationMassage = $"The signing process for Project ID #{getInfo[i].SectionId} has been completed successfully.";
                                    }
                                }
                            }
                        }

                    }

                    // The list keeps the query's newest-first order.
                    objModel.NotificationList = getInfo;
                    objModel.Massage = "Notification List Data Fetched";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = 200;
                }
                else
                {
                    // An empty result isn't treated as a failure: FailureStatus stays false while
                    // StatusCode is 404.
                    objModel.FailureStatus = false;
                    objModel.Massage = "Data Not Found";
                    objModel.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                // The rollback here only ends the read transaction, since nothing was written.
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = e.Message;
                objModel.StatusCode = 500;
            }

            return objModel;
        }

        /// <summary>
        /// Emails a staff member the contact details a client submitted, choosing a sender label
        /// from the domain of the client's email address. No database rows are written.
        /// </summary>
        public async Task<RequestContactViewModel> SendContact(RequestContactViewModel objModel)
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                // The staff row's User field is used as the recipient address. An unknown staff
                // id, or a row whose User is null, returns 404 without sending anything.
                var getstaff = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == objModel.ReceiverStaffId);
                if (getstaff != null && getstaff.User != null)
                {
                    Email email = new Email();
                    var SenderBased = "Veltador";
                    string[] parts = objModel.ReceipentEmail.Split('@')[1].Split('.');

                    var checkingEmail = parts[0];
                    email.FromEmail = "info@veltador.example";

                    // Only this exact, case-sensitive label switches the sender label; every other
                    // domain keeps the default.
                    if (checkingEmail == "northdesk")
                    {
                        SenderBased = "North Desk";
                    }

                    // The client's name goes into SenderName, while the From address stays fixed.
                    email.SenderName = objModel.ReceipentName;
                    email.ToEmail = getstaff.User;
                    // Example: with no middle name the result is "First Last", otherwise "First
                    // Middle Last".
                    email.ReceiverName = string.IsNullOrEmpty(getstaff.MiddleName) ? (getstaff.FirstName + " " + getstaff.LastName) : ($"{getstaff.FirstName} {getstaff.MiddleName} {getstaff.LastName}");

                    var message = $"Dear {email.ReceiverName}, \n\n" +
                           $"Our {SenderBased} Client {objModel.ReceipentName} Sent You A New Request To Review.\n\n" +
                           $"Contact Details Below :  \n" +
                           $"————————————————————————\n" +
                           $"📧 Email                     : {objModel.ReceipentEmail}\n" +
                           $"📱 Phone/Whatsapp  : {objModel.ReceipentPhoneWhatsapp}\n" +
                           $"🌍 Country                 : {objModel.ReceipentCountry}\n" +
                           $"————————————————————————\n" +
                           $"💬 Client Massage     : {objModel.ReceipentMassage}\n";


                    email.Subject = "New Contact Request";
                    email.MsgBody = message;

                    var check = await mailRepository.Execute(email);
                    // The commit follows the mail call whatever its result. Only a read ran, so
                    // the mail result alone decides the status.
                    await Transaction.CommitAsync();
                    // Execute signals success with the string "True". Any other string, such as an
                    // error text, becomes "Mail Not Sent" with 404.
                    if (check == "True")
                    {
                        objModel.Massage = "Mail Sent Successfully";
                        objModel.FailureStatus = false;
                        objModel.StatusCode = 200;
                    }
                    else
                    {
                        objModel.FailureStatus = true;
                        objModel.Massage = "Mail Not Sent";
                        objModel.StatusCode = 404;
                    }
                }
                else
                {
                    objModel.FailureStatus = true;
                    objModel.Massage = "Staff Not Found";
                    objModel.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                // The exception text is matched exactly, so this mapping depends on the runtime's
                // English message for IndexOutOfRangeException. A null email address raises a
                // different exception and keeps that exception's own message.
                objModel.Massage = e.Message == "Index was outside the bounds of the array." ? "Give Proper Email Address" : e.Message;
                objModel.StatusCode = 500;
            }

            return objModel;

        }

        /// <summary>
        /// Updates the text, and optionally the read status, of existing action notes as one unit:
        /// the first missing id rolls back every note already saved in this call.
        /// </summary>
        public async Task<NoteListViewModel> UpdateNotes(NoteListViewModel objModel)
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                // With a null list nothing runs, nothing is committed, and the status fields stay
                // as the caller sent them.
                if (objModel.ActionNoteList != null)
                {
                    foreach (var notes in objModel.ActionNoteList)
                    {
                        // One lookup and one save per note; the saves stay uncommitted until the
                        // whole loop finishes.
                        var data = await dbcon.ActionNotes.FirstOrDefaultAsync(_ => _.Id == notes.Id);
                        if (data != null)
                        {
                            data.Note = notes.Note;
                            // A ReadStatus of 0 in the request means keep the stored value. Stored
                            // 2 with request 0 stays 2, while request 1 sets 1. The Note text is
                            // always overwritten, even with null.
                            data.ReadStatus = notes.ReadStatus == 0 ? data.ReadStatus : notes.ReadStatus;
                            dbcon.ActionNotes.Update(data);
                            await dbcon.SaveChangesAsync();

                            // These fields are set on every successful pass, so the final values
                            // reflect the last note.
                            objModel.Massage = "Note Updated";
                            objModel.FailureStatus = false;
                            objModel.StatusCode = 200;
                        }
                        else
                        {
                            objModel.Massage = "Note Not Found";
                            objModel.FailureStatus = true;
                            objModel.StatusCode = 404;
                            // An explicit rollback before returning discards the saves made for
                            // earlier notes in this transaction.
                            await Transaction.RollbackAsync();
                            return objModel;
                        }
                    }
                    await Transaction.CommitAsync();
                }
            }
            catch (Exception e)
            {
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = e.Message;
                objModel.StatusCode = 500;
            }

            return objModel;

        }

        /// <summary>
        /// Inserts one new note per request entry and returns a fresh model that lists the created
        /// entities, not the request model.
        /// </summary>
        public async Task<NoteListViewModel> AddNotes(NoteListViewModel objModel)
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            // Built before the try so the catch can report into it. On failure its list may
            // already hold entities whose inserts were rolled back.
            NoteListViewModel NoteList = new NoteListViewModel();
            NoteList.ActionNoteList = new List<ActionNote>();
            try
            {

                if (objModel.ActionNoteList != null)
                {
                    foreach (var x in objModel.ActionNoteList)
                    {
                        // Only ActionId, Note and AddedByUser come from the request. The time
                        // comes from the server clock and ReadStatus starts at 0, so any Id or
                        // read status the caller sends is ignored.
                        ActionNote y = new ActionNote();

                        y.ActionId = x.ActionId;
                        y.Note = x.Note;
                        y.AddedByUser = x.AddedByUser;
                        y.AddedAt = DateTime.Now;
                        y.ReadStatus = 0;
                        dbcon.ActionNotes.Add(y);
                        NoteList.ActionNoteList.Add(y);
                    }
                    // One save covers the whole batch. EF Core then writes store-generated keys
                    // back onto these same instances, so the returned list shows the new Ids.
                    await dbcon.SaveChangesAsync();
                }
                // The commit also runs when the list is null, which returns an empty list with a
                // success message.
                await Transaction.CommitAsync();
                NoteList.Massage = "Note Added Successfully";
                NoteList.FailureStatus = false;
                NoteList.StatusCode = 200;
            }
            catch (Exception e)
            {
                await Transaction.RollbackAsync();
                NoteList.FailureStatus = true;
                NoteList.Massage = e.Message;
                NoteList.StatusCode = 500;
            }

            return NoteList;

        }

        /// <summary>
        /// Sets an action's status and appends a tracking log entry recording the new value; both
        /// are written in one SaveChangesAsync.
        /// </summary>
        public async Task<RequetViewModel> UpdateActionStatus(RequetViewModel objModel)
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                if (objModel.ActionModel != null)
                {
                    // The lookup uses the Id from ActionModel. A null ActionModel skips everything
                    // and still reports success.
                    var data = await dbcon.Actions.FirstOrDefaultAsync(_ => _.Id == objModel.ActionModel.Id);
                    if (data != null)
                    {
                        data.Status = objModel.ActionModel.Status;
                        dbcon.Actions.Update(data);

                        // RelatedTableName "actions" and SectionId are exactly what ViewActionLogs
                        // filters on. StuffId receives the action model's ClientId converted to
                        // uint, so a value Convert can't turn into a uint throws and ends in the
                        // 500 branch.
                        TrackingLog trackingLog = new TrackingLog
                        {
                            StuffId = Convert.ToUInt32(objModel.ActionModel.ClientId),
                            StatusValue = (uint)objModel.ActionModel.Status,
                            SectionId = objModel.ActionModel.Id,
                            Comment = "",
                            RelatedTableName = "actions"
                        };

                        // Adding the log before the single save keeps the status change and its
                        // log row in the same batch.
                        dbcon.TrackingLogs.Add(trackingLog);

                        await dbcon.SaveChangesAsync();
                    }
                    else
                    {
                        // Returns without an explicit rollback; nothing was saved, and the
                        // transaction ends when it is disposed.
                        objModel.Massage = "Action Not Found";
                        objModel.FailureStatus = true;
                        objModel.StatusCode = 404;
                        return objModel;
                    }
                }
                await Transaction.CommitAsync();
                objModel.Massage = "Action Status Updated Successfully";
                objModel.FailureStatus = false;
                objModel.StatusCode = 200;
            }
            catch (Exception e)
            {
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = e.Message;
                objModel.StatusCode = 500;
            }

            return objModel;

        }

        /// <summary>
        /// Reads the tracking log rows written for one action and turns each stored status code
        /// into a name through GetStatusName.
        /// </summary>
        public async Task<TrackingLogListViewModel> ViewActionLogs(TrackingLogListViewModel objModel)
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            // A new model is returned; the request model only supplies ActionId.
            TrackingLogListViewModel GetAllLogs = new TrackingLogListViewModel();
            GetAllLogs.logList = new List<Actionlog>();
            try
            {

                // A null request model skips the query and returns an empty list with status 200.
                if (objModel?.ActionId != null)
                {
                    // No ordering is applied, so the logs come back in whatever order the database
                    // returns them.
                    var data = await dbcon.TrackingLogs.Where(_ => _.SectionId == objModel.ActionId && _.RelatedTableName == "actions").ToListAsync();

                    if (data != null)
                    {

                        foreach (var log in data)
                        {
                            // StatusValue is stored as uint and converted to int for the lookup; a
                            // value above int.MaxValue makes Convert.ToInt32 throw.
                            Actionlog actionlog = new Actionlog
                            {
                                Id = log.Id,
                                ClientId = log.StuffId,
                                StatusName = GetStatusName(Convert.ToInt32(log.StatusValue)),
                                ActionId = log.SectionId,
                                CreatedTime = log.CreatedTime,
                            };

                            GetAllLogs.logList.Add(actionlog);
                        }

                    }

                }

                await Transaction.CommitAsync();
                GetAllLogs.Massage = "Note Added Successfully";
                GetAllLogs.FailureStatus = false;
                GetAllLogs.StatusCode = 200;
            }
            catch (Exception e)
            {
                await Transaction.RollbackAsync();
                GetAllLogs.FailureStatus = true;
                GetAllLogs.Massage = e.Message;
                GetAllLogs.StatusCode = 500;
            }

            return GetAllLogs;
        }

        /// <summary>
        /// Maps stored status codes to names; for example 6 gives "Resolved". Codes 3, 4 and 5,
        /// like any other code not listed, give "Unknown". GetActionStatus lists the same pairs, so
        /// adding a status means changing both places.
        /// </summary>
        private string GetStatusName(int statusValue)
        {
            switch (statusValue)
            {
                case 0:
                    return "New";
                case 1:
                    return "Started";
                case 2:
                    return "Completed";
                case 6:
                    return "Resolved";
                case 7:
                    return "Canceled";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Returns the fixed list of action statuses with their numeric codes; no database query
        /// runs.
        /// </summary>
        public async Task<ActionStatusListViewModel> GetActionStatus()
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            ActionStatusListViewModel statusListModel = new ActionStatusListViewModel();
            statusListModel.StatusList = new List<ActionStatus>();

            try
            {
                // These are the same codes GetStatusName names, with a gap from 3 to 5.
                statusListModel.StatusList = new List<ActionStatus>
                {
                    new ActionStatus { StatusId = 0, StatusName = "New" },
                    new ActionStatus { StatusId = 1, StatusName = "Started" },
                    new ActionStatus { StatusId = 2, StatusName = "Completed" },
                    new ActionStatus { StatusId = 6, StatusName = "Resolved" },
                    new ActionStatus { StatusId = 7, StatusName = "Canceled" }
                };
                await Transaction.CommitAsync();
                statusListModel.Massage = "Action Status List Fetched";
                statusListModel.FailureStatus = false;
                statusListModel.StatusCode = 200;
            }
            catch (Exception e)
            {
                await Transaction.RollbackAsync();
                statusListModel.FailureStatus = true;
                statusListModel.Massage = e.Message;
                statusListModel.StatusCode = 500;
            }

            return statusListModel;

        }

        /// <summary>
        /// Marks the listed actions, news items and client notifications as read, then writes all
        /// three kinds together in one save.
        /// </summary>
        public async Task<NotificationListViewModel> UpdateNotificationReadStatus(NotificationListViewModel objModel)
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                if (objModel.ActionList != null)
                {
                    foreach (var action in objModel.ActionList)
                    {
                        // Only each entry's Id is used; ids that match no row are skipped without
                        // error.
                        var Action = await dbcon.Actions.FirstOrDefaultAsync(_ => _.Id == action.Id);
                        if (Action != null)
                        {
                            Action.IsNotificationRead = true;
                            dbcon.Actions.Update(Action);

                        }
                    }
                }


                if (objModel.NewsAndUpdateList != null)
                {
                    foreach (var news in objModel.NewsAndUpdateList)
                    {
                        var NewsAndUpdate = await dbcon.NewsAndUpdates.FirstOrDefaultAsync(_ => _.Id == news.Id);
                        if (NewsAndUpdate != null)
                        {
                            NewsAndUpdate.IsNotificationRead = true;
                            dbcon.NewsAndUpdates.Update(NewsAndUpdate);

                        }
                    }
                }

                if (objModel.ClientNotificationList != null)
                {
                    foreach (var clientnoti in objModel.ClientNotificationList)
                    {
                        var clientNotification = await dbcon.ClientNotifications.FirstOrDefaultAsync(_ => _.Id == clientnoti.Id);
                        if (clientNotification != null)
                        {
                            clientNotification.IsNotificationRead = true;
                            dbcon.ClientNotifications.Update(clientNotification);

                        }
                    }
                }

                // Any non-null list, even an empty one, leads to a save and 200. Only when all
                // three lists are null does the method return 204, without saving or committing.
                if (objModel.ActionList != null || objModel.NewsAndUpdateList != null || objModel.ClientNotificationList != null)
                {
                    await dbcon.SaveChangesAsync();
                    await Transaction.CommitAsync();
                    objModel.Massage = "Notification Updated";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = 200;
                }
                else
                {
                    objModel.Massage = "No Notification Found";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = 204; //No Content
                }

            }
            catch (Exception e)
            {
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = e.Message;
                objModel.StatusCode = 500;
            }

            return objModel;

        }

        /// <summary>
        /// Gathers a client's unread actions, news items and client notifications into one flat
        /// list, each entry tagged through TableFrom with its source table. It opens no transaction
        /// and writes nothing.
        /// </summary>
        public async Task<NotificationCustomListViewModel> NotificationDashboard(ClientDashboardNotificationListViewModel objModel)
        {
            NotificationCustomListViewModel newListModel = new NotificationCustomListViewModel();
            newListModel.ListModel = new List<NotificationCustomViewModel>();

            try
            {
                // ClientType "company" maps to 1, and any other value, null included, maps to 2.
                // The number filters actions and news, while client notifications match on the
                // ClientType string itself.
                int ClientTypeId = 1;
                if (objModel.ClientType == "company")
                {
                    ClientTypeId = 1;
                }
                else
                {
                    ClientTypeId = 2;
                }

                // Actions and news store the client id as a string, so ClientId is compared in its
                // ToString form. Example: ClientId 15 matches "15" but not "015".
                var getActionList = await dbcon.Actions.Where(_ => _.ClientIdForGuest == objModel.ClientId.ToString() && _.AssignToClientType == ClientTypeId && _.IsNotificationRead == false).OrderByDescending(_ => _.CreationDate).ToListAsync();
                // News items are ordered by CreatedType, the same field later exposed as
                // CreationDate.
                var getNewsUpdateList = await dbcon.NewsAndUpdates.Where(_ => _.ClientId == objModel.ClientId.ToString() && _.ClientType == ClientTypeId && _.IsNotificationRead == false).OrderByDescending(_ => _.CreatedType).ToListAsync();

                var getClientNotificationList = await dbcon.ClientNotifications.Where(_ => _.ClientId == objModel.ClientId && _.ClientType == objModel.ClientType && _.IsNotificationRead == false).OrderByDescending(_ => _.AddedOn).ToListAsync();
                if (getActionList != null)
                {
                    // Entries are appended group by group: actions, then news, then client
                    // notifications. Each group is newest first, with no sort across groups.
                    foreach (var h in getActionList)
                    {
                        NotificationCustomViewModel viewModel = new NotificationCustomViewModel
                        {
                            Id = (int)h.Id,
                            TableFrom = "Action Table",
                            CreatedOffice = h.CreatedOffice,
                            AssignTo = h.AssignTo,
                            Department = h.Department,
                            ClientId = h.ClientId,
                            Reference = "Action Massage",
                            Subject = h.Subject,
                            Message = h.Message,
                            CreationDate = h.CreationDate,
                            Priority = h.Priority,
                            Status = h.Status,
                            ClientIdForGuest = h.ClientIdForGuest,
                            AssignWhom = h.AssignWhom,
                            AssignToClientType = h.AssignToClientType,
                            AssignToClientOffice = h.AssignToClientOffice,
                            ClearedByClient = h.ClearedByClient,
                            IsNotificationRead = h.IsNotificationRead
                        };
                        newListModel.ListModel.Add(viewModel);
                    }

                }


                if (getNewsUpdateList != null)
                {
                    foreach (var h in getNewsUpdateList)
                    {
                        // News entries get a fixed Priority of 1 and their NewsType as Reference;
                        // Department is cast to uint.
                        NotificationCustomViewModel viewModel = new NotificationCustomViewModel
                        {
                            Id = h.Id,
                            Priority = 1,
                            Department = (uint)h.Department,
                            TableFrom = "News & Updates Table",
                            Reference = h.NewsType,
                            Subject = h.Subject,
                            Message = h.Message,
                            CreationDate = h.CreatedType,
                            ClientId = h.ClientId,
                            AssignToClientType = h.ClientType,
                            AssignToClientOffice = h.ClientOffice,
                            ClearedByClient = h.ClearedByClient,
                            IsNotificationRead = h.IsNotificationRead
                        };
                        newListModel.ListModel.Add(viewModel);
                    }

                }

                if (getClientNotificationList != null)
                {
                    foreach(var clientnoti in getClientNotificationList)
                    {
                        // Client notification entries carry the stored NotificationText as
                        // Message, not the text GetNotifications composes.
                        NotificationCustomViewModel viewModel = new NotificationCustomViewModel
                        {
                            Id = clientnoti.Id,
                            TableFrom = "Client Notification Table",
                            ClientId = clientnoti.ClientId.ToString(),
                            Section = clientnoti.Section,
                            SectionId = clientnoti.SectionId,
                            Reference = clientnoti.Reference,
                            Subject = clientnoti.SubReference,
                            Message = clientnoti.NotificationText,
                            Action = clientnoti.Action,
                            TrackingStatus = clientnoti.TrackingStatus,
                            CreationDate = clientnoti.AddedOn,
                            ClearedByClient = clientnoti.ClearedByClient,
                            IsNotificationRead = clientnoti.IsNotificationRead
                        };
                        newListModel.ListModel.Add(viewModel);

                    }

                }



                if (getActionList != null || getNewsUpdateList != null || getClientNotificationList != null)
                {
                    newListModel.Massage = "Notification Fetched";
                    newListModel.FailureStatus = false;
                    newListModel.StatusCode = 200;
                }
                else
                {
                    newListModel.Massage = "No Notification Found";
                    newListModel.FailureStatus = false;
                    newListModel.StatusCode = 204; //No content
                }

            }
            catch (Exception e)
            {
                newListModel.FailureStatus = true;
                newListModel.Massage = e.Message;
                newListModel.StatusCode = 500;
            }

            return newListModel;

        }

        /// <summary>
        /// Lists active office folders in their maintained display order.
        /// </summary>
        public async Task<AzureFileListViewModel> GetOfficeFolders()
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            AzureFileListViewModel getFolderModel = new AzureFileListViewModel { GuestInfo = new GuestUserList() };

            try
            {

                // This is an inner join, so a folder without an order row is left out and a folder
                // with several order rows appears once per row. Only FolderType "Office" with
                // Status "0" passes, sorted ascending by SerialOrder.
                var GetFolderInfo = await dbcon.AzureRenameFolderNames
               .Join(
                   dbcon.FolderOrderMaintainTables,
                   folderName => folderName.Id,
                   folderOrder => folderOrder.FolderId,
                   (folderName, folderOrder) => new { folderName, folderOrder }
               )
               .Where(h => h.folderName.FolderType == "Office" && h.folderName.Status == "0")
               .OrderBy(h => h.folderOrder.SerialOrder)
               .Select(h => h.folderName)
               .ToListAsync();

                getFolderModel.AzureFoldersInfo = new List<AzureRenameFolderName>();
                if (GetFolderInfo.Any())
                {
                    getFolderModel.AzureFoldersInfo = GetFolderInfo;

                    getFolderModel.FailureStatus = false;
                    getFolderModel.Massage = "Folder Data Found";
                    getFolderModel.StatusCode = 200;
                }
                else
                {
                    getFolderModel.FailureStatus = false;
                    getFolderModel.Massage = "No Data Found";
                    getFolderModel.StatusCode = 404;
                }
                // Returning from inside the try leaves the read transaction uncommitted; disposal
                // ends it.
                return getFolderModel;
            }
            catch (Exception e)
            {
                await Transaction.RollbackAsync();
                getFolderModel.FailureStatus = true;
                getFolderModel.Massage = e.Message;
                getFolderModel.StatusCode = 500;
            }

            return getFolderModel;
        }

        /// <summary>
        /// Lists active staff linked to an office as lightweight StaffDetails entries, leaving out
        /// one staff Type.
        /// </summary>
        public async Task<SOSAssignedStaffListViewModel> AssignedStaffList(SOSAssignedStaffListViewModel objModel)
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);

            try
            {
                // The first query collects the staff ids linked to the office. The second query
                // uses them in a Contains filter, which EF Core translates into an IN list.
                var GetStaffId = await dbcon.OfficeStaffs.Where(_ => _.OfficeId == objModel.OfficeId).Select(_ => _.StaffId).ToListAsync(); // Fetch StaffId based on Office

                if (GetStaffId?.Count > 0)
                {
                    // Keeps staff whose Type isn't "5" and whose Status is 1.
                    var GetStaffList = await dbcon.Staff.Where(_ => GetStaffId.Contains(_.Id) && _.Type != "5" && _.Status == 1).ToListAsync(); // Fetch Staff Based on Office Staff Data
                    if (GetStaffList?.Count > 0)
                    {
                        // StaffList is replaced only when staff are found; on the 404 paths it
                        // keeps whatever the request carried.
                        objModel.StaffList = new List<StaffDetails>();
                        foreach (var x in GetStaffList)
                        {
                            StaffDetails staffDetails = new StaffDetails
                            {
                                Id = x.Id,
                                FirstName = x.FirstName,
                                LastName = x.LastName,
                                MiddleName = x.MiddleName,
                                Type = x.Type,
                                Status = x.Status
                            };

                            objModel.StaffList.Add(staffDetails);
                        }

                        objModel.FailureStatus = false;
                        objModel.Massage = "Staff Data Retrived";
                        objModel.StatusCode = 200;
                    }
                    else
                    {
                        objModel.FailureStatus = false;
                        objModel.Massage = "No Data Found";
                        objModel.StatusCode = 404;
                    }
                }
                else
                {
                    objModel.FailureStatus = false;
                    objModel.Massage = "No Data Found";
                    objModel.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = e.Message;
                objModel.StatusCode = 500;
            }

            return objModel;

        }

        /// <summary>
        /// Uploads one SOS attachment to a document library through Microsoft Graph and records it
        /// in the local reference table. It returns true only when the folder exists, the upload
        /// succeeds and the reference row is saved. Every exception is caught and returned as
        /// false.
        /// </summary>
        public async Task<bool> UploadSOSFile(UploadFile UploadedFile)
        {
            try
            {

                // library_id from the SharePointSettings section is used as the Graph drive id.
                var SharePointSettings = configuration.GetSection("SharePointSettings");
                string library_id = SharePointSettings["library_id"];
                // The token is fetched before the inputs are checked, so it is requested even when
                // no file was supplied.
                Result NewResult = await filerepo.GetAccessTokenForGraphAPI();

                // The root:/ form addresses items by path relative to the drive root.
                string uploadUrl = $"https://graph.microsoft.com/v1.0/drives/{library_id}/root:/";

                if (UploadedFile.FileData != null && UploadedFile.FileName != null)
                {
                    int Year = DateTime.Now.Year;
                    int PeriodCode = DateTime.Now.Month;
                    string PeriodText = DateTime.Now.ToString("MMM");
                    string Description = "SOS";
                    // Name pattern: year, month number, abbreviated month name, SOS, client id,
                    // original name. Example: in month 3 with ClientId "42" and file "scan.pdf",
                    // the result ends in "-3-Mar-SOS-42-scan.pdf". The month name follows the
                    // current culture.
                    UploadedFile.FileName = $"{Year}-{PeriodCode}-{PeriodText}-{Description}-{UploadedFile.ClientId}-{UploadedFile.FileName}";
                    UploadedFile.SharepointFolderName = "Temporary Folder 1";
                    //Increment Digit  
                    int IncrementDigit = 1;
                    string originalFileName = UploadedFile.FileName;
                    //After Fetching This Increment it !! Important
                    var GetFileOriginalExist = await dbcon.SharepointFileStructureLocalReferences.FirstOrDefaultAsync(_ => _.FileName == UploadedFile.FileName);

                    // Collisions are checked against the local reference table, not the drive.
                    // Each retry inserts a counter before the extension of the first-built name,
                    // so "…scan.pdf" becomes "…scan-1.pdf", then "…scan-2.pdf". A name without an
                    // extension gets the counter at its end.
                    while (GetFileOriginalExist != null)
                    {
                        UploadedFile.FileName = originalFileName.Insert(originalFileName.Length - Path.GetExtension(originalFileName).Length, $"-{IncrementDigit}");
                        IncrementDigit++;
                        GetFileOriginalExist = await dbcon.SharepointFileStructureLocalReferences.FirstOrDefaultAsync(_ => _.FileName == UploadedFile.FileName);
                    }

                    // Brand, OfficeId, ClientType and the folder name must be non-null, because
                    // Trim on null throws and the catch returns false. A null ClientId leaves an
                    // empty path segment.
                    string remoteFolderPath = $"Live/{UploadedFile.Brand.Trim()}/{UploadedFile.OfficeId.Trim()}/{UploadedFile.ClientType.Trim()}/{UploadedFile.ClientId?.Trim()}/{UploadedFile.SharepointFolderName.Trim()}";

                    // Setting the header on the shared client replaces any earlier token for all
                    // of its later requests.
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", NewResult.AccessToken);
                    string folderUrl = uploadUrl + remoteFolderPath;
                    // A GET on the folder path checks that the folder exists. A missing folder
                    // returns false, since nothing here creates it.
                    HttpResponseMessage response = await _httpClient.GetAsync(folderUrl);


                    if (response.IsSuccessStatusCode)
                    {
                        var fileContent = new ByteArrayContent(UploadedFile.FileData);
                        // A PUT to "path:/content" uploads the bytes directly as the item's
                        // content. Only the file name is escaped; the folder segments are sent as
                        // built.
                        string uploadUrlFilePath = $"{uploadUrl}{remoteFolderPath}/{Uri.EscapeDataString(UploadedFile.FileName)}:/content";
                        HttpResponseMessage responseFile = await _httpClient.PutAsync(uploadUrlFilePath, fileContent);

                        if (responseFile.IsSuccessStatusCode)
                        {
                            // The staff lookup only fills UploadedByName. A missing staff row
                            // gives a name of a single space, because null parts concatenate as
                            // empty.
                            var StaffData = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == UploadedFile.UserId);

                            // Section, SectionId and Reference tie the row to the SOS and to the
                            // action. FileName is the final de-duplicated name, so later uploads
                            // see it in the collision check.
                            SharepointFileStructureLocalReference NewFile = new SharepointFileStructureLocalReference
                            {
                                Brand = UploadedFile.Brand,
                                OfficeId = UploadedFile.OfficeId,
                                ClientType = UploadedFile.ClientType,
                                ClientId = UploadedFile.ClientId ?? string.Empty,
                                Section = "Action SOS",
                                SectionId = UploadedFile.SOSId.ToString(),
                                Reference = UploadedFile.RequestId.ToString(),
                                ReferenceSubType = "Action Request",
                                SharepointFolderName = UploadedFile.SharepointFolderName,
                                DocumentType = "Others",
                                Variables = "\"\"",
                                FileName = UploadedFile.FileName,
                                FileType = UploadedFile.FileType,
                                UploadedDateTime = DateTime.Now,
                                UploadedBy = UploadedFile.UserId.ToString(),
                                Period = PeriodCode.ToString(),
                                PeriodText = PeriodText,
                                Year = Year.ToString(),
                                YearText = Year.ToString(),
                                Description = Description,
                                SubDocumentType = string.Empty,
                                Status = "0",
                                UploadedFrom = "Client",
                                UploadedByName = StaffData?.FirstName + " " + StaffData?.LastName,
                                FileAcceptanceStatus = 0
                            };

                            // Saving on the shared context lets a caller's open transaction, as in
                            // AddSOS, commit or roll back this row together with its own.
                            await dbcon.SharepointFileStructureLocalReferences.AddAsync(NewFile);
                            await dbcon.SaveChangesAsync();

                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                }

                // Reached when FileData or FileName is null.
                return false;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Changes only the PostOrReply field of an existing SOS post.
        /// </summary>
        public async Task<RequestSOSViewModel> UpdateSOS(RequestSOSViewModel objModel)
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                // A null SosModel leaves the status fields as the caller sent them and commits
                // nothing.
                if (objModel.SosModel != null)
                {
                    var data = await dbcon.SosNotifications.FirstOrDefaultAsync(_ => _.Id == objModel.SosModel.Id);

                    if (data != null)
                    {
                        data.PostOrReply = objModel.SosModel.PostOrReply;
                        dbcon.SosNotifications.Update(data);
                        await dbcon.SaveChangesAsync();
                        await Transaction.CommitAsync();
                        objModel.FailureStatus = false;
                        objModel.Massage = "SOS Updated";
                        objModel.StatusCode = 200;
                    }
                    else
                    {
                        // A missing SOS isn't treated as a failure: FailureStatus stays false with
                        // StatusCode 404.
                        objModel.FailureStatus = false;
                        objModel.Massage = "SOS Not Found";
                        objModel.StatusCode = 404;
                    }

                }
            }
            catch (Exception e)
            {
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = e.Message;
                objModel.StatusCode = 500;
            }

            return objModel;

        }

        /// <summary>
        /// Deletes an SOS post by the Id carried in SosModel.
        /// </summary>
        public async Task<RequestSOSViewModel> DeleteSOS(RequestSOSViewModel objModel)
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {

                if (objModel.SosModel != null)
                {
                    var data = await dbcon.SosNotifications.FirstOrDefaultAsync(_ => _.Id == objModel.SosModel.Id);
                    if (data != null)
                    {

                        // Only the SosNotification row is removed explicitly; this method doesn't
                        // delete the staff assignment or file reference rows that AddSOS created.
                        dbcon.SosNotifications.Remove(data);
                        await dbcon.SaveChangesAsync();
                        await Transaction.CommitAsync();

                        objModel.FailureStatus = false;
                        objModel.Massage = "SOS Removed";
                        objModel.StatusCode = 200;

                    }
                    else
                    {

                        // As in UpdateSOS, a missing row gives 404 with FailureStatus false.
                        objModel.FailureStatus = false;
                        objModel.Massage = "SOS Not Found";
                        objModel.StatusCode = 404;

                    }
                }
            }
            catch (Exception e)
            {
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = e.Message;
                objModel.StatusCode = 500;
            }

            return objModel;

        }

    }

}
