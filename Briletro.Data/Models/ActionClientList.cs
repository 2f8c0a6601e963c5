/*
 * Links an action, through ActionId, to a client given by ClientId, ClientListId and ClientType.
 */
namespace Briletro.Data.Models
{
    public class ActionClientList
    {
        public int ActionId { get; set; }
        public string ClientId { get; set; }
        public int ClientListId { get; set; }
        public int ClientType { get; set; }
        public int Id { get; set; }
    }
}
