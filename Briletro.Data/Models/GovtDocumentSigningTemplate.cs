/*
 * Signing document for one order, service and brand, with its recipient, attachment id and
 * SignatureCoordinate, kept as one string. GovtSigningTransaction rows carry the same
 * GovtDocumentTemplateId field, which is how a transaction is matched to this template.
 * ReferenceId and TaskIdService are plain ints.
 */
namespace Briletro.Data.Models
{
    public class GovtDocumentSigningTemplate
    {
        public string AttachmentId { get; set; }
        public int BrandId { get; set; }
        public int? GovtDocumentTemplateId { get; set; }
        public int Id { get; set; }
        public int OrderId { get; set; }
        public string Recipient { get; set; }
        public int ReferenceId { get; set; }
        public int ServiceId { get; set; }
        public string SignatureCoordinate { get; set; }
        public string SignnowDocumentId2 { get; set; }
        public int TaskIdService { get; set; }
    }
}
