/*
 * Returns payment type entities as a list together with the inherited result fields.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.PaymentViewModels
{
    public class PaymentTypeListViewModel : CommonModel
    {
        public List<PaymentType> PaymentTypeListInfo { get; set; }
    }
}
