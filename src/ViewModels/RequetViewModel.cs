/*
 * Assembles one request with everything attached to it: the action, its staff and client-list
 * entries, notes, uploaded files and SOS notifications. Each UploadedFileDetails pairs a Result,
 * which can carry file bytes, with its SharePoint file reference row. Each SOSNotifications entry
 * nests its own file, the SOS message entity and SOSStaffs rows that join a staff assignment
 * record to the assigned Staff entity. The using aliases bind Action and the other short names to
 * the data model types.
 */
using Briletro.Repo.HelperModels;
using Briletro.Repo.ViewModels.FileCabinetModels;
using Action = Briletro.Data.Models.Action;
using ActionClientList = Briletro.Data.Models.ActionClientList;
using ActionNote = Briletro.Data.Models.ActionNote;
using ActionStaff = Briletro.Data.Models.ActionStaff;
using SharepointFileStructureLocalReference = Briletro.Data.Models.SharepointFileStructureLocalReference;

namespace Briletro.Repo.ViewModels
{
    public class RequetViewModel : CommonModel
    {

        public Action ActionModel { get; set; }
        public ActionStaff ActionStaffModel { get; set; }
        public ActionClientList ActionClientListModel { get; set; }
        public List<ActionNote> ActionNoteListModel { get; set; }
        public List<UploadedFileDetails> ActionFileList { get; set; }
        public List<SOSNotifications> SOSNotificaitonList { get; set; }
        public UploadFile UploadFileModel { get; set; }
    }
    public class UploadedFileDetails
    {
        public Result FileData { get; set; }
        public SharepointFileStructureLocalReference FileModel { get; set;}
    }
    public class SOSNotifications
    {
        public UploadedFileDetails SOSFileDetail { get; set; }
        public global::Briletro.Data.Models.SosNotification SosMsgInfo { get; set; }
        public List<SOSStaffs> SosStaffList { get; set; }

    }
    public class SOSStaffs
    {
        public global::Briletro.Data.Models.SosNotificationStaff SosStaffInfo { get; set; }
        public global::Briletro.Data.Models.Staff SOSAssignedStaffInfo { get; set; }
    }
}
