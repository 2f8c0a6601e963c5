/*
 * A plain settable record with no logic. It holds phone and WhatsApp numbers with their country
 * codes; chat, form-submission, logo, sidebar-position and mail-receive strings; a description;
 * and an optional ManagerId and OfficeId. StaffIds is kept as one string rather than a list.
 */
namespace Briletro.Data.Models
{
    public class WebMember
    {
        public string Chat { get; set; }
        public string Description { get; set; }
        public string FormSubmission { get; set; }
        public int Id { get; set; }
        public string MailReceiveEmail { get; set; }
        public int? ManagerId { get; set; }
        public int? OfficeId { get; set; }
        public string Phone { get; set; }
        public string PhoneCountryCode { get; set; }
        public string SideBarPosition { get; set; }
        public string StaffIds { get; set; }
        public string WebsiteLogo { get; set; }
        public string WhatsappChat { get; set; }
        public string WhatsappCountryCode { get; set; }
        public string WhatsappNumber { get; set; }
    }
}
