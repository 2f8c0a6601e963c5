namespace Briletro.Data.Models
{
    /// <summary>
    /// Profession entry whose Status is kept as text.
    /// </summary>
    public class ProfessionList
    {
        public int Id { get; set; }
        public string Status { get; set; }
    }
}
