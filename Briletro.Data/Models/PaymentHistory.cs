namespace Briletro.Data.Models
{
    /// <summary>
    /// One payment entry against an invoice, order and service. It holds the amount, card or check
    /// details, reference number, payer, creator, date, and cancellation fields next to the
    /// IsCancel flag. InvoiceSubId and PaymentAgainstLate are text.
    /// </summary>
    public class PaymentHistory
    {
        public int? AuthorizationId { get; set; }
        public string CancelledBy { get; set; }
        public DateTime? CancelledDate { get; set; }
        public string CardHolderName { get; set; }
        public string CardNumber { get; set; }
        public string CardType { get; set; }
        public string CheckNumber { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? Date { get; set; }
        public int Id { get; set; }
        public int InvoiceId { get; set; }
        public string InvoiceSubId { get; set; }
        public bool IsCancel { get; set; }
        public string Note { get; set; }
        public int OrderId { get; set; }
        /// <summary>
        /// The amount is a string, unlike the decimal amounts in Collection and
        /// InvoiceRecurringPlan, so it must be parsed before any arithmetic. Parsing depends on
        /// culture: under a culture with a comma decimal separator, "12.50" does not read as twelve
        /// and a half unless CultureInfo.InvariantCulture is passed.
        /// </summary>
        public string PayAmount { get; set; }
        public string PayFrom { get; set; }
        public string PaymentAgainstLate { get; set; }
        public int PaymentFromEmail { get; set; }
        public int PaymentType { get; set; }
        public string ReferenceNo { get; set; }
        public int ServiceId { get; set; }
        public string Type { get; set; }
    }
}
