/*
 * Returns coupon entities as a list together with the inherited CommonModel result fields.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.PaymentViewModels
{
    public class CouponListViewModel : CommonModel
    {
        public List<Coupon> CouponListInfo { get; set; }
    }
}
