namespace Briletro.Data.Models
{
    /// <summary>
    /// Entity with only its key, so EF maps just the Id column.
    /// </summary>
    public class CompanyType
    {
        public int Id { get; set; }
    }
}
