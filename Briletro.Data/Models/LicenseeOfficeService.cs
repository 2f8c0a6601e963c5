namespace Briletro.Data.Models
{
    /// <summary>
    /// Marks, per office and category, whether the service is taken, as text in IsServiceTaken.
    /// </summary>
    public class LicenseeOfficeService
    {
        public int? CategoryId { get; set; }
        public int Id { get; set; }
        public string IsServiceTaken { get; set; }
        public int? OfficeId { get; set; }
    }
}
