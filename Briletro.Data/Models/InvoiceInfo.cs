namespace Briletro.Data.Models
{
    /// <summary>
    /// Invoice header for one order and client. TotalAmount is a double while ActualTotalPrice is a
    /// decimal, so combining them needs an explicit cast. IsRecurrence is a flag kept as text.
    /// </summary>
    public class InvoiceInfo
    {
        public decimal ActualTotalPrice { get; set; }
        public int ClientId { get; set; }
        public int Id { get; set; }
        public string IsRecurrence { get; set; }
        public int OrderId { get; set; }
        public sbyte PaymentStatus { get; set; }
        public sbyte Status { get; set; }
        public double TotalAmount { get; set; }
        public int Type { get; set; }
    }
}
