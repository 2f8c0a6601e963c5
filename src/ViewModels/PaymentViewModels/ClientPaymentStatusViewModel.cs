/*
 * Reports a client's payment on one invoice by type, amount and capture link, with a PaymentLink
 * record holding an id, a status and Link entries that each give an href, a rel name and an HTTP
 * method.
 */
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.PaymentViewModels
{
    public class ClientPaymentStatusViewModel : CommonModel
    {
        public int ClientId { get; set; }
        public int InvoiceId { get; set; }
        public int PaymentType { get; set; }
        public double PaymentAmount { get; set; }
        public string CaptureLink { get; set; }
        public PaymentLink PaymentLinks { get; set; }
    }
    public class PaymentLink
    {
        public string Id { get; set; }
        public string Status { get; set; }
        public List<Link> Links { get; set; }

    }
    public class Link
    {
        public string Href { get; set; }
        public string Rel { get; set; }
        public string Method { get; set; }
    }
}
