// Stand-in for the PayPal Checkout SDK's order types (the package is not served here): only the
// members PaymentRepository.PaymentStatus sets, serialised under PayPal's v2 order field names.
using Newtonsoft.Json;

namespace PayPalCheckoutSdk.Orders
{
    public class OrderRequest
    {
        [JsonProperty("intent")]
        public string CheckoutPaymentIntent { get; set; }

        [JsonProperty("application_context")]
        public ApplicationContext ApplicationContext { get; set; }

        [JsonProperty("purchase_units")]
        public List<PurchaseUnitRequest> PurchaseUnits { get; set; }
    }

    public class ApplicationContext
    {
        [JsonProperty("brand_name")]
        public string BrandName { get; set; }
    }

    public class PurchaseUnitRequest
    {
        [JsonProperty("amount")]
        public AmountWithBreakdown AmountWithBreakdown { get; set; }

        [JsonProperty("reference_id")]
        public string ReferenceId { get; set; }
    }

    public class AmountWithBreakdown
    {
        [JsonProperty("currency_code")]
        public string CurrencyCode { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
