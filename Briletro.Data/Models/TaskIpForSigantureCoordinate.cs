namespace Briletro.Data.Models
{
    /// <summary>
    /// Signature coordinates, kept as one string, for a page of an attachment within a service and
    /// an optional task.
    /// </summary>
    public class TaskIpForSigantureCoordinate
    {
        public string AttachmentId { get; set; }
        public int Id { get; set; }
        public int PageNumber { get; set; }
        public int ServiceId { get; set; }
        public string SigantureCoordinates { get; set; }
        public int? TaskId { get; set; }
    }
}
