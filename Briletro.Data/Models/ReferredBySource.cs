namespace Briletro.Data.Models
{
    /// <summary>
    /// Referral source text keyed by Id.
    /// </summary>
    public class ReferredBySource
    {
        public int Id { get; set; }
        public string Source { get; set; }
    }
}
