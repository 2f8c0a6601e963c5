namespace Briletro.Data.Models
{
    /// <summary>
    /// Lookup row pairing an Id with its Type text.
    /// </summary>
    public class ContactInfoType
    {
        public int Id { get; set; }
        public string Type { get; set; }
    }
}
