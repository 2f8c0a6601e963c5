/*
 * Sales lead with contact details, address, the staff and managers it is assigned to, its source,
 * the service and category it concerns, and the dates of its progress. Several facts are stored
 * twice, as an id and as text: AssignStaffId and AssignStaff, CategoryId and CategoryName, City
 * and CityName, Language and LanguageName. Code that changes one side must change the other,
 * because no link between them exists here.
 */
namespace Briletro.Data.Models
{
    public class LeadManagement
    {
        public DateTime? ActiveDate { get; set; }
        public string Address { get; set; }
        public DateTime? AppointmentTime { get; set; }
        public string AssignStaff { get; set; }
        public int AssignStaffId { get; set; }
        public string AssignedStatus { get; set; }
        public int BrandId { get; set; }
        public int? CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string ChatId { get; set; }
        public string City { get; set; }
        public string CityName { get; set; }
        public int ClientId { get; set; }
        public string ClientReference { get; set; }
        public string CompanyName { get; set; }
        public DateTime? CompleteDate { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// The column name follows the property name as it stands, so renaming the property renames
        /// the column EF expects.
        /// </summary>
        public int CovertOfficeId { get; set; }
        /// <summary>
        /// A date without time, unlike the DateTime? fields around it.
        /// </summary>
        public DateOnly? DateOfFirstContact { get; set; }
        /// <summary>
        /// Three separate nullable timestamps named for days 0, 3 and 6; each stays null until
        /// written.
        /// </summary>
        public DateTime? Day0MailDate { get; set; }
        public DateTime? Day3MailDate { get; set; }
        public DateTime? Day6MailDate { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Non-nullable ints such as EventId, LeadCallId, LeadFromChat and SalesAgentId are written
        /// as 0 when the caller leaves them unset.
        /// </summary>
        public int EventId { get; set; }
        public string FirstName { get; set; }
        public int Id { get; set; }
        public DateTime? InactiveDate { get; set; }
        public string Language { get; set; }
        public string LanguageName { get; set; }
        public string LastName { get; set; }
        public string LeadAgent { get; set; }
        public int LeadCallId { get; set; }
        public string LeadFor { get; set; }
        public int LeadFromChat { get; set; }
        public string LeadManager { get; set; }
        public string LeadName { get; set; }
        public int LeadSource { get; set; }
        public string LeadSourceDetail { get; set; }
        public int LeadStaff { get; set; }
        public string Message { get; set; }
        public string Office { get; set; }
        public int PartnerManager { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string ReferredStatus { get; set; }
        public int SalesAgentId { get; set; }
        public int ServiceId { get; set; }
        public string SourceInfo { get; set; }
        public int StaffRequestedBy { get; set; }
        /// <summary>
        /// State is an int, while Country and City are text.
        /// </summary>
        public int State { get; set; }
        public int Status { get; set; }
        public DateTime? SubmissionDate { get; set; }
        public string Timezone { get; set; }
        public int Type { get; set; }
        public int TypeOfContact { get; set; }
        public string Website { get; set; }
        public string Zip { get; set; }
    }
}
