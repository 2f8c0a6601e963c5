namespace Briletro.Data.Models
{
    /// <summary>
    /// One interaction recorded against a lead through the nullable LeadId: type text, message,
    /// optional file text, labels, status and creating user.
    /// </summary>
    public class LeadInteraction
    {
        public int CreatedBy { get; set; }
        public string File { get; set; }
        public int Id { get; set; }
        public int Labels { get; set; }
        public int? LeadId { get; set; }
        public string Message { get; set; }
        public int Status { get; set; }
        public string Type { get; set; }
    }
}
