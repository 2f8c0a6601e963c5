/*
 * Associates a folder name and type with the document type ids in DocumentTypeIds, kept as one
 * string, plus a status.
 */
namespace Briletro.Data.Models
{
    public class AzureRenameFolderName
    {
        public string AzureFolderName { get; set; }
        public string DocumentTypeIds { get; set; }
        public string FolderType { get; set; }
        public int Id { get; set; }
        public string Status { get; set; }
    }
}
