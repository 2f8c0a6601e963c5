namespace Briletro.Data.Models
{
    /// <summary>
    /// Internal data for the record named by Reference text and a nullable ReferenceId. It holds
    /// office, manager and partner ints, a practice id, the referral source and name, and a status.
    /// </summary>
    public class InternalDatum
    {
        public int Id { get; set; }
        public int Manager { get; set; }
        public int Office { get; set; }
        public int Partner { get; set; }
        public string PracticeId { get; set; }
        public string Reference { get; set; }
        public int? ReferenceId { get; set; }
        public string ReferredByName { get; set; }
        public int ReferredBySource { get; set; }
        public int Status { get; set; }
    }
}
