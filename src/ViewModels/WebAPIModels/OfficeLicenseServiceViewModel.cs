/*
 * Returns licensed service entries for one office with the inherited result fields.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.WebAPIModels
{
    public class OfficeLicenseServiceViewModel : CommonModel
    {
        public int OfficeId { get; set; }
        public List<LicenseeOfficeService> ServiceList { get; set; }
    }
}
