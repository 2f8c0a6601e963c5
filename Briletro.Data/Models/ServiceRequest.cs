namespace Briletro.Data.Models
{
    /// <summary>
    /// Work item for one order: a nullable ServicesId, the responsible staff, a status, the price
    /// charged as text and a nullable completion time.
    /// </summary>
    public class ServiceRequest
    {
        public DateTime? DateCompleted { get; set; }
        public int Id { get; set; }
        public int OrderId { get; set; }
        public string PriceCharged { get; set; }
        public int ResponsibleStaff { get; set; }
        public int? ServicesId { get; set; }
        public int Status { get; set; }
    }
}
