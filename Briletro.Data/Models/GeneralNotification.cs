namespace Briletro.Data.Models
{
    /// <summary>
    /// Notification text with its action, tracking status, the reference and reference id it
    /// concerns, the adding user and the assigned user. UserId is nullable, while AddedBy and
    /// AssignToUser are written as 0 when unset.
    /// </summary>
    public class GeneralNotification
    {
        public string Action { get; set; }
        public int AddedBy { get; set; }
        public int AssignToUser { get; set; }
        public int Id { get; set; }
        public string NotificationText { get; set; }
        public string Reference { get; set; }
        public int ReferenceId { get; set; }
        public string TrackingStatus { get; set; }
        public int? UserId { get; set; }
    }
}
