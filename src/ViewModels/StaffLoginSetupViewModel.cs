/*
 * Carries a staff member's guest client confirmation data together with the brand name.
 */
using Briletro.Repo.HelperModels;
using Briletro.Data.Models;

namespace Briletro.Repo.ViewModels
{
    public class StaffLoginSetupViewModel : CommonModel
    {
        public GuestClientConfirmationDatum StaffData { get; set; }
        public string BrandName { get; set; }
    }
}
