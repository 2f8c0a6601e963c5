/*
 * Money tracked for one invoice and order: ActualTotalPrice against AmountCollected, with a
 * payment status and a status. Both amounts are decimal, so sums and differences of them are exact
 * in base ten.
 */
namespace Briletro.Data.Models
{
    public class Collection
    {
        public decimal ActualTotalPrice { get; set; }
        public decimal AmountCollected { get; set; }
        public int Client { get; set; }
        public string ClientType { get; set; }
        public int Id { get; set; }
        public int InvoiceId { get; set; }
        public int OrderId { get; set; }
        public sbyte PaymentStatus { get; set; }
        public int Status { get; set; }
    }
}
