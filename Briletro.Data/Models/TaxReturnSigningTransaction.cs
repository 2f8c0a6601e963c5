/*
 * FetchTaxReturnSigningInfoAsync finds this row by TaxTemplateId and returns its Id,
 * RecipientDocId2 and FieldInviteId.
 */
namespace Briletro.Data.Models
{
    public class TaxReturnSigningTransaction
    {
        public string FieldInviteId { get; set; }
        public int Id { get; set; }
        public int OrderId { get; set; }
        public string RecipientDocId2 { get; set; }
        public int TaxTemplateId { get; set; }
    }
}
