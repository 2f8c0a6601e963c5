namespace Briletro.Data.Models
{
    /// <summary>
    /// Country name with a SortOrder kept as text, so ordering by it compares characters: "10"
    /// sorts before "9".
    /// </summary>
    public class Country
    {
        public string CountryName { get; set; }
        public int Id { get; set; }
        public string SortOrder { get; set; }
    }
}
