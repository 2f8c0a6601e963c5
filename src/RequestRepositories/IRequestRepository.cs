/*
 * Declares the asynchronous request operations. They cover SOS entries (add, update, delete,
 * assigned staff and file upload), client notifications (list, dashboard and read status), contact
 * messages, notes, and action-status updates with their logs and status list, plus the office
 * folder list. Most take a view model and return one. UploadSOSFile takes an UploadFile and
 * reports success as a bool, and GetActionStatus and GetOfficeFolders take no input.
 */
using Briletro.Repo.ViewModels;
using Briletro.Repo.ViewModels.RequestModels;

namespace Briletro.Repo.RequestRepositories
{
    public interface IRequestRepository
    {
        Task<RequestSOSViewModel> AddSOS(RequestSOSViewModel objModel);
        Task<ClientDashboardNotificationListViewModel> GetNotifications(ClientDashboardNotificationListViewModel objModel);
        Task<RequestContactViewModel> SendContact(RequestContactViewModel objModel);
        Task<NoteListViewModel> UpdateNotes(NoteListViewModel objModel);
        Task<NoteListViewModel> AddNotes(NoteListViewModel objModel);
        Task<RequetViewModel> UpdateActionStatus(RequetViewModel objModel);
        Task<TrackingLogListViewModel> ViewActionLogs(TrackingLogListViewModel objModel);
        Task<ActionStatusListViewModel> GetActionStatus();
        Task<NotificationListViewModel> UpdateNotificationReadStatus(NotificationListViewModel objModel);
        Task<NotificationCustomListViewModel> NotificationDashboard(ClientDashboardNotificationListViewModel objModel);
        Task<AzureFileListViewModel> GetOfficeFolders();
        Task<SOSAssignedStaffListViewModel> AssignedStaffList(SOSAssignedStaffListViewModel objModel);
        Task<bool> UploadSOSFile(UploadFile UploadedFile);
        Task<RequestSOSViewModel> UpdateSOS(RequestSOSViewModel objModel);
        Task<RequestSOSViewModel> DeleteSOS(RequestSOSViewModel objModel);
    }
}
