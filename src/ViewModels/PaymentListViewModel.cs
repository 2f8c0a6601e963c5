/*
 * Builds a nested payment listing for one guest. Each PaymentInfoList row holds the client's
 * company contact and individual records, country and contact type names, a collection, a linked
 * project invoice, ManagerPercentage rows and ServiceInfoList rows. A ManagerPercentage row pairs
 * an individual and a company with a language name and a Title entity held as PercentageInfo. A
 * ServiceInfoList row joins a service request to its service, requesting staff and notes.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;
using Briletro.Repo.ViewModels.StaffHistoryModels;
using System.Collections.Generic;

namespace Briletro.Repo.ViewModels
{
    public class PaymentListViewModel : CommonModel
    {
         public GuestUserList GuestInfo { get; set; }
        public List<PaymentInfoList> PaymentListInfoModel { get; set; }
    }
    public class ManagerPercentage
    {
        public Individual IndividualInfo { get; set; } 
        public string LanguageName { get; set; } 
        public Company CompanyInfo {  get; set; }
        public Title PercentageInfo { get; set; }
    }
    public class PaymentInfoList
    {
        public ContactInfo CompanyClientContactInfo { get; set; }
        public string CountryName { get; set; }
        public string ContactTypeName { get; set; }
        public Individual IndividualClientContactInfo { get; set; }
        public List<ManagerPercentage> ManagerPercentageInfo { get; set; }
        public Collection CollectionInfo { get; set; }
        public List<ServiceInfoList> ServiceListModel { get; set; }
        public ConnectProjectWithInvoice ProjectInfo { get; set; }
    }
    public class ServiceInfoList 
    { 
        public Staff RequesetedStaffInfo { get; set; }
        public List<Note> NotesListInfo { get; set; }
        public ServiceRequest ReqInfo { get; set; }
        public Service ServiceInfo { get; set; }

    }
}
