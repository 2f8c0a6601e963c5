using Briletro.Data.Models;
using Briletro.Repo.ViewModels.StaffHistoryModels;
using Briletro.Repo.ViewModels.WebAPIModels;
using Briletro.Repo.ViewModels.WebAPIModels.WebhooksModel;

namespace Briletro.Repo.WebRepositories
{
    /// <summary>
    /// Contract for the web side: token fetch, lead and chat handling, website details, licence
    /// services, service prices and staff history. Lead and chat methods go through the Web API, so
    /// the token from GetToken is needed for that communication.
    /// </summary>
    public interface IWebRepository
    {
        #region Web Chat API Repository
        /// <summary>
        /// This method is used to get Token for Communication with Web API
        /// </summary>
        Task<LeadManagementViewModel> GetToken();
        #endregion

        #region Web API's for Lead Management
        /// <summary>
        /// This method is used to get List of Recent Leads 
        /// </summary>
        Task<LeadsListViewModel> GetRecentLeads();

        /// <summary>
        /// This method is used to get List of Confirm Leads
        /// </summary>
        Task<LeadsListViewModel> GetConfirmLeads();

        /// <summary>
        /// This method is used to Add New Lead using Web API
        /// </summary>
        /// <param name="objModel">UserChatResponse model</param>
        Task<UserChatResponseViewModel> AddLead(UserChatResponseViewModel objModel);

        /// <summary>
        /// This method is used to Add New Lead Chat using Web API
        /// </summary>
        /// <param name="objModel">UserChatResponse model</param>
        Task<UserChatResponseViewModel> AddMassage(UserChatResponseViewModel objModel);

        /// <summary>
        /// This method is used to Update Lead using Web API
        /// </summary>
        Task<LeadManagementViewModel> UpdateLead(LeadManagementViewModel objModel);

        /// <summary>
        /// This method is used to get Website Details
        /// </summary>
        /// <param name="objModel">OfficeWebsiteDetailsViewModel model</param>
        Task<OfficeWebsiteDetailsViewModel> GetWebsiteDetails(OfficeWebsiteDetailsViewModel objModel);

        /// <summary>
        /// This method is used to get License Service list
        /// </summary>
        /// <param name="objModel">OfficeLicenseServiceViewModel model</param>
        /// <returns>object of OfficeLicenseServiceViewModel model</returns>
        Task<OfficeLicenseServiceViewModel> GetServices(OfficeLicenseServiceViewModel objModel);
        #endregion

        #region Staff History
        /// <summary>
        /// This method is used to get staff history
        /// </summary>
        /// <param name="objModel">StaffHistoryInputModel model</param>
        /// <returns>object of StaffHistoryListViewModel model</returns>
        Task<StaffHistoryListViewModel> GetStaffHistory(StaffHistoryInputModel objModel);
        #endregion

        /// <summary>
        /// Unlike the other methods, this one takes no input and returns data-layer Service
        /// entities rather than a view model, so callers receive the stored price records directly.
        /// </summary>
        Task<List<Service>> GetServicePriceList();

        /// <summary>
        /// Takes no input and returns only a string; no other contract in this interface depends on
        /// it.
        /// </summary>
        Task<string> Test();
    }
}
