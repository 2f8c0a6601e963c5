namespace Briletro.Data.Models
{
    /// <summary>
    /// Per-staff state of one SOS notification: office, read and delete flags, and assignment
    /// status. Office is an int while OfficeId is text, and NotificationRead and ReadStatus are
    /// separate ints.
    /// </summary>
    public class SosNotificationStaff
    {
        public string AssignedStatus { get; set; }
        public int DeleteStatus { get; set; }
        public int Id { get; set; }
        public int NotificationRead { get; set; }
        public int Office { get; set; }
        public string OfficeId { get; set; }
        public int ReadStatus { get; set; }
        public int? SosNotificationId { get; set; }
        public int? StaffId { get; set; }
    }
}
