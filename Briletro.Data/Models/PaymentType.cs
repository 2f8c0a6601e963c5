namespace Briletro.Data.Models
{
    /// <summary>
    /// Entity with only its key, so EF maps just the Id column.
    /// </summary>
    public class PaymentType
    {
        public int Id { get; set; }
    }
}
