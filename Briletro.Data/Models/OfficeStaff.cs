namespace Briletro.Data.Models
{
    /// <summary>
    /// Links an office id to a nullable staff id.
    /// </summary>
    public class OfficeStaff
    {
        public int Id { get; set; }
        public int OfficeId { get; set; }
        public int? StaffId { get; set; }
    }
}
