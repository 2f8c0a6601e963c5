namespace Briletro.Data.Models
{
    /// <summary>
    /// Order row with its invoice id, a nullable category id and a late status.
    /// </summary>
    public class Order
    {
        public int? CategoryId { get; set; }
        public int Id { get; set; }
        public int InvoiceId { get; set; }
        public int LateStatus { get; set; }
    }
}
