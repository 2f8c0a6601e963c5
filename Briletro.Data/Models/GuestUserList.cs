namespace Briletro.Data.Models
{
    /// <summary>
    /// Guest entry with client name text, a nullable client id, a client type, a nullable staff id
    /// and a verification status string.
    /// </summary>
    public class GuestUserList
    {
        public string Client { get; set; }
        public int? ClientId { get; set; }
        public string ClientType { get; set; }
        public int Id { get; set; }
        public int? StaffId { get; set; }
        public string VerificationStatus { get; set; }
    }
}
