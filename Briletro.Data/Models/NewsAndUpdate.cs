namespace Briletro.Data.Models
{
    /// <summary>
    /// News item with subject, message, type, department and the client audience it targets, plus
    /// read and cleared flags. ClientId is text while ClientType is an int. CreatedType holds a
    /// DateTime with no database default configured, so callers must set it.
    /// </summary>
    public class NewsAndUpdate
    {
        public string ClearedByClient { get; set; }
        public string ClientId { get; set; }
        public int? ClientOffice { get; set; }
        public int ClientType { get; set; }
        public DateTime CreatedType { get; set; }
        public int Department { get; set; }
        public int Id { get; set; }
        public bool IsNotificationRead { get; set; }
        public string Message { get; set; }
        public string NewsType { get; set; }
        public string Subject { get; set; }
    }
}
