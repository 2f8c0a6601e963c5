namespace Briletro.Data.Models
{
    /// <summary>
    /// Recurring plan entry for an invoice, with decimal total, collected and past-due amounts and
    /// a signed byte payment status.
    /// </summary>
    public class InvoiceRecurringPlan
    {
        public decimal AmountCollected { get; set; }
        public int Id { get; set; }
        public int InvoiceId { get; set; }
        public decimal PastDueAmount { get; set; }
        public sbyte PaymentStatus { get; set; }
        public decimal TotalAmount { get; set; }
    }
}
