/*
 * FetchTaxReturnSigningInfoAsync reads this row by TaxTemplateId and copies its brand, tax form,
 * attachment, recipient and signature-coordinate values into its result dictionary.
 */
namespace Briletro.Data.Models
{
    public class TaxReturnSigningTemplate
    {
        public string AttachmentId { get; set; }
        public int BrandId { get; set; }
        public int Id { get; set; }
        public string Recipient { get; set; }
        public string SignatureCoordinate { get; set; }
        public string SignnowDocumentId2 { get; set; }
        public int? TaxFormId { get; set; }
        public int TaxTemplateId { get; set; }
    }
}
