/*
 * A plain record pairing an id with form details and a RandomNo string.
 */
namespace Briletro.Data.Models
{
    public class TempPaypalPaymentTrack
    {
        public string FormDetails { get; set; }
        public int Id { get; set; }
        public string RandomNo { get; set; }
    }
}
