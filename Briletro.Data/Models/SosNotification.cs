namespace Briletro.Data.Models
{
    /// <summary>
    /// Message posted against a reference and service, with the posting user and a PostOrReply int.
    /// SosNotificationStaff rows refer to it through SosNotificationId.
    /// </summary>
    public class SosNotification
    {
        public int AddedByUser { get; set; }
        public int Id { get; set; }
        public string Msg { get; set; }
        public int PostOrReply { get; set; }
        public string Reference { get; set; }
        public int ReferenceId { get; set; }
        public int ServiceId { get; set; }
    }
}
