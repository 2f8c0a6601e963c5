/*
 * Returns service entities for pricing as a list, while ServicePriceInfo wraps a single service.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.WebAPIModels
{
    public class ServicePriceListViewModel : CommonModel
    {
        public List<Service> ServicePriceList { get; set; }
    }
    public class ServicePriceInfo
    {
        public Service ServiceModel { get; set; }
    }
}
