/*
 * A property bag pairing an OrderId with a TaxTemplateId; it has no logic.
 */
namespace Briletro.Data.Models
{
    public class TaxReturnCompletedDocument
    {
        public int Id { get; set; }
        public int OrderId { get; set; }
        public int TaxTemplateId { get; set; }
    }
}
