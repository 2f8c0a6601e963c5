/*
 * GetWebsiteDetails uses this as both input and output: the caller sets OfficeId, and the method
 * copies the office's website settings into the other fields and the manager's name and email from
 * the Staff row. The manager name and email stay unset when no Staff row matches.
 */
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.WebAPIModels
{
    public class OfficeWebsiteDetailsViewModel : CommonModel
    {
        public int OfficeId { get; set; }
        public string WebsiteLogo { get; set; }
        public string Phone { get; set; }
        public string PhoneCountryCode { get; set; }
        public string WhatsappCountryCode { get; set; }
        public string WhatsappNumber { get; set; }
        public string Description { get; set; }
        public string SideBarPosition { get; set; }
        public string Chat { get; set; }
        public string FormSubmission { get; set; }
        public string WhatsappChat { get; set; }
        public string MailReceiveEmail { get; set; }
        public string ManagerName { get; set; }
        public string ManagerEmail { get; set; }
        public int? ManagerId { get; set; }
    }
}
