/*
 * Carries an SOS request from a user to an office for one action: the message text, a list of
 * target staff ids, the SosNotification entity and an uploaded file model.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels
{
    public class RequestSOSViewModel : CommonModel
    {
        public int OfficeId { get; set; }
        public string OfficeName { get; set; }
        public int ActionId { get; set; }
        public string SOSMassage { get; set; }
        public int UserId { get; set; }
        public List<int> StaffId { get; set; }
        public SosNotification SosModel { get; set; }
        public UploadFile UploadFileModel { get; set; }
    }
}
