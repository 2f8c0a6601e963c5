namespace Briletro.Data.Models
{
    /// <summary>
    /// Pairs a main client with a sub client, each given by a nullable id and a type string, and
    /// holds an int LeafcloudStatus for the pair.
    /// </summary>
    public class SetupLeafcloudForClient
    {
        public int Id { get; set; }
        public int LeafcloudStatus { get; set; }
        public int? MainClientId { get; set; }
        public string MainClientType { get; set; }
        public int? SubClientId { get; set; }
        public string SubClientType { get; set; }
    }
}
