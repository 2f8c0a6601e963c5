/*
 * Transaction row tied to a signing template through GovtDocumentTemplateId, with invite and
 * document ids held as strings.
 */
namespace Briletro.Data.Models
{
    public class GovtSigningTransaction
    {
        public string FieldInviteId { get; set; }
        public int? GovtDocumentTemplateId { get; set; }
        public int Id { get; set; }
        public string RecipientDocId2 { get; set; }
        public int? TxId { get; set; }
    }
}
