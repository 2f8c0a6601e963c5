namespace Briletro.Data.Models
{
    /// <summary>
    /// Row holding an InvoiceId next to its own Id key.
    /// </summary>
    public class ConnectProjectWithInvoice
    {
        public int Id { get; set; }
        public int InvoiceId { get; set; }
    }
}
