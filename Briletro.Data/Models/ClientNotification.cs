namespace Briletro.Data.Models
{
    /// <summary>
    /// Notification for the client given by ClientId and ClientType. It holds text, the section and
    /// reference it concerns, and read and cleared flags. AddedOn is non-nullable and has no
    /// database default configured, so an insert writes whatever the caller set, DateTime.MinValue
    /// if nothing.
    /// </summary>
    public class ClientNotification
    {
        public string Action { get; set; }
        public DateTime AddedOn { get; set; }
        public string ClearedByClient { get; set; }
        public int? ClientId { get; set; }
        public string ClientType { get; set; }
        public int Id { get; set; }
        public bool IsNotificationRead { get; set; }
        public string NotificationMassage { get; set; }
        public string NotificationText { get; set; }
        public string Reference { get; set; }
        public string Section { get; set; }
        public int? SectionId { get; set; }
        public string SubReference { get; set; }
        public string TrackingStatus { get; set; }
    }
}
