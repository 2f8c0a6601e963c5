namespace Briletro.Data.Models
{
    /// <summary>
    /// Person row holding citizenship country, residence country, language and status as
    /// non-nullable ints.
    /// </summary>
    public class Individual
    {
        public int CountryCitizenship { get; set; }
        public int CountryResidence { get; set; }
        public int Id { get; set; }
        public int Language { get; set; }
        public int Status { get; set; }
    }
}
