/*
 * Holds a FolderStatus string for the client given by ClientId and ClientType.
 */
namespace Briletro.Data.Models
{
    public class AzureFolderStatusForClient
    {
        public int? ClientId { get; set; }
        public string ClientType { get; set; }
        public string FolderStatus { get; set; }
        public int Id { get; set; }
    }
}
