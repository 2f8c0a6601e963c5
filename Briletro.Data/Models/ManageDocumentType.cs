namespace Briletro.Data.Models
{
    /// <summary>
    /// Document type name with its VariableSequence, kept as one string.
    /// </summary>
    public class ManageDocumentType
    {
        public string DocumentType { get; set; }
        public int Id { get; set; }
        public string VariableSequence { get; set; }
    }
}
