/*
 * Holds the fields of a PayPal OAuth token response, including the access token and its lifetime.
 */
namespace Briletro.Repo.HelperModels.PaymentHelper
{
    public class PaypalToken
    {
        public string? Scope { get; set; }
        public string? Access_token { get; set; }
        public string? Token_type { get; set; }
        public string? App_id { get; set; }
        public int? Expires_in { get; set; }
        public string? Nonce { get; set; }
    }
}
