/*
 * Returns one lead entity with display names for its service, type, partner, manager, state,
 * country, source and staff, plus its chat interactions; LeadsListViewModel returns many leads
 * without those names. WebRepository returns tokens in the former and status-based lead lists in
 * the latter.
 */
using System.Collections.Generic;
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.WebAPIModels
{
    public class LeadManagementViewModel : CommonModel
    {
        public LeadManagement LeadManagementModel { get; set; }
        public string ServiceName { get; set; }
        public string LeadTypeName { get; set; }
        public string PartnerName { get; set; }
        public string ManagerName { get; set; }
        public string StateName { get; set; }
        public string CountryName { get; set; }
        public string LeadSourceName { get; set; }
        public string StaffName { get; set; }
        public List<LeadInteraction> ChatList { get; set; }
    }
    public class LeadsListViewModel : CommonModel
    {
        public List<LeadManagement> LeadListModel { get; set; }
    }
}
