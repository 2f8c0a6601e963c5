/*
 * Carries one payment history entry with a coupon entity and a nullable flag for whether a coupon
 * was applied.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.PaymentViewModels
{
    public class AddPaymentViewModel : CommonModel
    {
        public PaymentHistory PaymentHistoryInfo { get; set; }
        public Coupon CouponInfo { get; set; }
        public bool? IsCouponApplied { get; set; }
    }
}
