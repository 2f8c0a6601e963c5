/*
 * Declares the asynchronous signing lookups: a SignNow access token returned as a string map,
 * attachment and client info by id, and signature positions by attachment or by service and task
 * ids. It also covers the tax-return and new-company signing records fetched by template id.
 */
using Briletro.Repo.ViewModels.PaymentViewModels;

namespace Briletro.Repo.HelperModels.SignInHelpers
{
    public interface ISignInHelper
    {
        Task<Dictionary<string, string>> GetSignNowAccessTokenAsync(string clientType = "");
        Task<FileAttachmentInfo> GetAttachmentInfoByIdAsync(string attachmentId);
        Task<string> ClientInfoByIdAsync(int id);
        Task<List<SignaturePosition>> GetAllSignaturePositionForNewCompanyIpAttachmentsAsync(string attachmentId);
        Task<List<SignaturePosition>> GetAllSignaturePositionForNewCompanyIpAsync(int serviceId, int taskIdService);
        Task<Dictionary<string, object>> FetchTaxReturnSigningInfoAsync(int templateId);
        Task<SignatureInformation> FetchNewCompanySigningInfoAsync(int templateId);
    }
}
