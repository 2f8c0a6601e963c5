namespace Briletro.Data.Models
{
    /// <summary>
    /// Note tied to a record through Reference text and a string ReferenceId.
    /// </summary>
    public class Note
    {
        public int Id { get; set; }
        public string Reference { get; set; }
        public string ReferenceId { get; set; }
    }
}
