namespace Briletro.Data.Models
{
    /// <summary>
    /// Coupon code tied to a brand name and an office, both kept as text.
    /// </summary>
    public class Coupon
    {
        public string BrandName { get; set; }
        public string CouponCode { get; set; }
        public int Id { get; set; }
        public string Office { get; set; }
    }
}
