/*
 * Describes client documents with their signing status: the list model returns DocumentViewModel
 * rows for one client id and numeric client type, and ClientDocumentsViewModel returns a template
 * id with its invite link. DocumentViewModel keeps transaction and order ids as strings, unlike
 * the integer ids in SignatureInformation.
 */
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.PaymentViewModels
{
    public class ClientDocumentsListViewModel : CommonModel
    {
        public List<DocumentViewModel> DocumentList { get; set; }
        public int ClientID { get; set; }
        public int ClientType { get; set; }
    }
    public class ClientDocumentsViewModel : CommonModel
    {
        public int TemplateId { get; set; }
        public string InviteLink { get; set; }
    }
    public class DocumentViewModel
    {
        public string MainFileName { get; set; }
        public int TemplateId { get; set; }
        public string SignedStatus { get; set; }
        public string RecipientDocName { get; set; }
        public string TransactionId { get; set; }
        public string SectionName { get; set; }
        public string OrderId { get; set; }
    }
}
