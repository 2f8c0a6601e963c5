/*
 * Collects a staff member's profile with the guest, office, company and individual records and
 * their lookups, a payment summary, a nullable client setup flag and the brand name.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;
using Microsoft.AspNetCore.Http;
using System.Runtime.CompilerServices;

namespace Briletro.Repo.ViewModels
{
    public class StaffViewModel : CommonModel
    {
        public Staff staffview { get; set; }
        public GuestUserList guestInfo { get; set; }
        public Office officeInfo { get; set; }
        public Company companyInfo { get; set; }
        public CompanyType companyTypeInfo { get; set; }
        public State stateInfo { get; set; }
        public Individual individualInfo { get; set; }
        public Language languageInfo { get; set; }
        public Country residenseInfo { get; set; }
        public Country CitizenInfo { get; set; }
        public PaymentInfo PaymentDetails { get; set; }
        public bool? ClientSetupStatus { get; set; }
        public string BrandName { get; set; }
    }
    /// <summary>
    /// Payment summary also used by IndividualCompanyViewModel; every value is nullable, so a
    /// missing amount or order count stays distinct from zero.
    /// </summary>
    public class PaymentInfo
    {
        public decimal? BilledAmount { get; set; }
        public decimal? PendingAmount { get; set; }
        public int? TotalOrders { get; set; }
    }
}
