/*
 * Carries a contact request to a staff member; the recipient name, email and receiving staff id
 * are required at object creation, while phone, message and country may be left unset.
 */
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels
{
    public class RequestContactViewModel : CommonModel
    {
        public required string ReceipentName { get; set; }
        public string ReceipentPhoneWhatsapp { get; set; }
        public string ReceipentMassage { get; set; }
        public string ReceipentCountry { get; set; }
        public required string ReceipentEmail { get; set; }
        public required int ReceiverStaffId { get; set; }
    }
}
