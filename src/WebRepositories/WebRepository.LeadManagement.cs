/*
 * Answers the web API's lead and website queries from DataContext: it issues tokens, lists leads
 * by status, reads an office's website settings with its manager's name and email, and checks
 * whether the database can be reached. The query methods report their outcome through StatusCode,
 * FailureStatus and Massage on a CommonModel-derived result instead of throwing, using 500 with
 * the exception text when a query fails.
 */
using Briletro.Data.Contexts;
using Briletro.Repo.HelperModels.EmailHelper;
using Briletro.Repo.HelperModels.TokenHelper;
using Briletro.Repo.ViewModels.WebAPIModels;
using Briletro.Repo.ViewModels.WebAPIModels.WebhooksModel;
using Microsoft.EntityFrameworkCore;

namespace Briletro.Repo.WebRepositories
{
    public partial class WebRepository : IWebRepository
    {
        private readonly DataContext dbcon;
        private readonly ITokenManager tokenmanage;
        private readonly IMailRepository mailRepository;

        public WebRepository(DataContext dbcon, ITokenManager tokenmanage, IMailRepository mailRepository)
        {
            this.dbcon = dbcon;
            this.tokenmanage = tokenmanage;
            this.mailRepository = mailRepository;
        }

        /// <summary>
        /// Finishes synchronously: the token from CreateToken is wrapped in a completed task, so an
        /// exception from CreateToken escapes the call itself rather than coming back as a faulted
        /// task.
        /// </summary>
        public Task<LeadManagementViewModel> GetToken()
        {
            return Task.FromResult(new LeadManagementViewModel { Token = tokenmanage.CreateToken(), FailureStatus = false, StatusCode = 200, Massage = "Token Generated" });
        }

        /// <summary>
        /// Recent leads are Status 0 and confirmed ones Status 1; no other status value is queried
        /// by these methods.
        /// </summary>
        public Task<LeadsListViewModel> GetRecentLeads() => GetLeadsByStatus(0);

        public Task<LeadsListViewModel> GetConfirmLeads() => GetLeadsByStatus(1);

        // Leads of one status, newest first: WebHooks creates them with Status 0.
        private async Task<LeadsListViewModel> GetLeadsByStatus(int status)
        {
            // Built before the try so it is returned on every path, including after an exception;
            // callers inspect StatusCode instead of catching.
            var objModel = new LeadsListViewModel();
            try
            {
                // The filter and sort run in the database and every matching row is loaded, with
                // no paging; ids 3, 7 and 5 come back as 7, 5, 3.
                var leads = await dbcon.LeadManagements.Where(_ => _.Status == status).OrderByDescending(_ => _.Id).ToListAsync();
                // An empty result is not a failure: FailureStatus stays false, StatusCode is 404
                // and LeadListModel is left null.
                if (leads.Any())
                {
                    objModel.LeadListModel = leads;
                    objModel.Massage = "Lead List Data Fetched";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = 200;
                }
                else
                {
                    objModel.FailureStatus = false;
                    objModel.Massage = "Data Not Found";
                    objModel.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }
            return objModel;
        }

        /// <summary>
        /// These three public writes are plain forwards, so their behavior lives entirely in
        /// WebHooks, UpdateLeadByEmail and AddLeadByWebAPI.
        /// </summary>
        public Task<UserChatResponseViewModel> AddLead(UserChatResponseViewModel objModel) => WebHooks(objModel);

        public Task<UserChatResponseViewModel> AddMassage(UserChatResponseViewModel objModel) => UpdateLeadByEmail(objModel);

        public Task<LeadManagementViewModel> UpdateLead(LeadManagementViewModel objModel) => AddLeadByWebAPI(objModel);

        /// <summary>
        /// The same instance is input and output: OfficeId selects the website row, and the website
        /// fields are overwritten from it when one is found.
        /// </summary>
        public async Task<OfficeWebsiteDetailsViewModel> GetWebsiteDetails(OfficeWebsiteDetailsViewModel objModel)
        {
            try
            {
                // Without ordering, when several WebMembers rows share the OfficeId, whichever one
                // the database returns first is used.
                var web = await dbcon.WebMembers.FirstOrDefaultAsync(_ => _.OfficeId == objModel.OfficeId);
                if (web != null)
                {
                    objModel.WebsiteLogo = web.WebsiteLogo;
                    objModel.Phone = web.Phone;
                    objModel.PhoneCountryCode = web.PhoneCountryCode;
                    objModel.WhatsappCountryCode = web.WhatsappCountryCode;
                    objModel.WhatsappNumber = web.WhatsappNumber;
                    objModel.Description = web.Description;
                    objModel.SideBarPosition = web.SideBarPosition;
                    objModel.Chat = web.Chat;
                    objModel.FormSubmission = web.FormSubmission;
                    objModel.WhatsappChat = web.WhatsappChat;
                    objModel.MailReceiveEmail = web.MailReceiveEmail;
                    objModel.ManagerId = web.ManagerId;
                    // A second query by ManagerId; when no Staff row has that id, ManagerName and
                    // ManagerEmail stay unset, yet the call still reports 200.
                    var manager = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == web.ManagerId);
                    if (manager != null)
                    {
                        // First and last name are joined by one space, e.g. "X" and "Y" give "X
                        // Y"; a null part concatenates as empty, leaving just the other name and
                        // the space.
                        objModel.ManagerName = manager.FirstName + " " + manager.LastName;
                        objModel.ManagerEmail = manager.User;
                    }
                    objModel.Massage = "Website Details Fetched";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = 200;
                }
                else
                {
                    // Every field other than the status ones keeps whatever the caller sent, since
                    // nothing was copied.
                    objModel.FailureStatus = false;
                    objModel.Massage = "Data Not Found";
                    objModel.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }
            return objModel;
        }

        /// <summary>
        /// Maps CanConnectAsync's true or false to a message; no table is read.
        /// </summary>
        public async Task<string> Test()
        {
            return await dbcon.Database.CanConnectAsync() ? "Database Connected" : "Database Not Connected";
        }
    }
}
