/*
 * Links a client, given by ClientId and ClientType, to a staff id; both ids are nullable.
 */
namespace Briletro.Data.Models
{
    public class GuestClientConfirmationDatum
    {
        public int? ClientId { get; set; }
        public string ClientType { get; set; }
        public int Id { get; set; }
        public int? StaffId { get; set; }
    }
}
