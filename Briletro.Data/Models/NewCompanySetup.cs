namespace Briletro.Data.Models
{
    /// <summary>
    /// Per-state row with state id, name, status and a decimal RetailPrice.
    /// </summary>
    public class NewCompanySetup
    {
        public int Id { get; set; }
        public decimal RetailPrice { get; set; }
        public int StateId { get; set; }
        public string StateName { get; set; }
        public int StateStatus { get; set; }
    }
}
