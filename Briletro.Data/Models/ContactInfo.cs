namespace Briletro.Data.Models
{
    /// <summary>
    /// Contact entry for the record in ReferenceId, with int country, type and status values.
    /// </summary>
    public class ContactInfo
    {
        public int Country { get; set; }
        public int Id { get; set; }
        public int ReferenceId { get; set; }
        public int Status { get; set; }
        public int Type { get; set; }
    }
}
