namespace Briletro.Data.Models
{
    /// <summary>
    /// Office with its brand, state, name, photo string and group email. The nullable OfficeId is a
    /// second id, separate from the Id key.
    /// </summary>
    public class Office
    {
        public int BrandId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public int? OfficeId { get; set; }
        public string Photo { get; set; }
        public int State { get; set; }
        public string WebGroupEmail { get; set; }
    }
}
