/*
 * Bundles a guest's company and individual records with their company type, state, language,
 * residence and citizenship lookups and a PaymentInfo summary; StaffViewModel holds this same set
 * plus staff, office and brand fields.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;
using Microsoft.AspNetCore.Http;
using System.Runtime.CompilerServices;

namespace Briletro.Repo.ViewModels
{
    public class IndividualCompanyViewModel : CommonModel
    {
        public GuestUserList GuestInfo { get; set; }
        public Company companyInfo { get; set; }
        public CompanyType companyTypeInfo { get; set; }
        public State stateInfo { get; set; }
        public Individual individualInfo { get; set; }
        public Language languageInfo { get; set; }
        public Country residenseInfo { get; set; }
        public Country CitizenInfo { get; set; }
        public PaymentInfo PaymentDetails { get; set; }
    }
}
