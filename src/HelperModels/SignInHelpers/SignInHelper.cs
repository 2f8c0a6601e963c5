/*
 * Supplies data for a SignNow signing flow. It trades a stored refresh token for an access token
 * for one of three brands, and it reads attachment details, a company's practice id and signature
 * coordinates from the database. The token method saves any new refresh token the service returns,
 * so the next call sends that one.
 */
using Briletro.Data.Contexts;
using Briletro.Data.Models;
using Briletro.Repo.ViewModels.PaymentViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Net.Http.Headers;


namespace Briletro.Repo.HelperModels.SignInHelpers
{
    public partial class SignInHelper : ISignInHelper
    {
        private readonly DataContext dbcon;
        private readonly HttpClient _httpClient;
        private readonly IConfiguration configuration;
        public SignInHelper(DataContext dbcon, HttpClient httpClient, IConfiguration configuration)
        {
            this.dbcon = dbcon;
            _httpClient = httpClient;
            this.configuration = configuration;
        }

        public async Task<Dictionary<string, string>> GetSignNowAccessTokenAsync(string clientType = "")
        {
            // Maps clientType to one of three brand names. Empty and "1" share the same brand, and
            // any other value throws ArgumentException before the database is touched.
            string? brandName = clientType switch
            {
                "1" or "" => "taxleaf",
                "2" => "contador",
                "3" => "taxtree",
                _ => throw new ArgumentException("Invalid client type")
            };
            // Only the PROD row for the brand is used, and if none exists the method falls through
            // to the empty-token result.
            var signnowConfig = await dbcon.SignnowConfigurations.FirstOrDefaultAsync(_ => _.BrandName == brandName && _.EnvType == "PROD");
            if (signnowConfig != null)
            {

                // Perform the HTTP POST request with form data to get the access token
                string url = configuration["SignNow:URL"] + "/oauth2/token";
                var content = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        { "grant_type", "refresh_token" },
                        { "refresh_token", signnowConfig.RefreshToken }
                    });

                if (string.IsNullOrEmpty(signnowConfig.RefreshToken)) throw new InvalidOperationException("Refresh token not found.");
                var requestMessage = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = content
                };
                string authCode = configuration["SignNow:Basic_Auth_Token"];
                // The token endpoint expects HTTP Basic client credentials, taken as-is from
                // configuration, alongside the refresh token in the form body.
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Basic", authCode);
                var response = await _httpClient.SendAsync(requestMessage);

                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    var jsonResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);
                    // A success response without access_token counts as failure and yields the
                    // empty result below.
                    if (jsonResponse.ContainsKey("access_token"))
                    {
                        // The service may issue a new refresh token with each exchange, and saving
                        // it keeps the next call from sending an outdated one.
                        if (jsonResponse.ContainsKey("refresh_token"))
                        {
                            signnowConfig.RefreshToken = jsonResponse["refresh_token"];
                            dbcon.SignnowConfigurations.Update(signnowConfig);
                            await dbcon.SaveChangesAsync();
                        }
                        return new Dictionary<string, string>
                        {
                            { "ACCESS_TOKEN", jsonResponse["access_token"] },
                            { "SENDER", "" }
                        };
                    }
                }
            }
            // Callers always get both keys. An empty ACCESS_TOKEN means no config row, an HTTP
            // error, or no token in the reply, and SENDER is empty on every path.
            return new Dictionary<string, string>
            {
                { "ACCESS_TOKEN", "" },
                { "SENDER", "" }
            };
        }
        /// <summary>
        /// Looks up a stored file reference by numeric id and returns its id, name and type, or
        /// null when no row matches.
        /// </summary>
        public async Task<FileAttachmentInfo> GetAttachmentInfoByIdAsync(string attachmentId)
        {
            return await dbcon.SharepointFileStructureLocalReferences
                .Where(file => file.Id == Convert.ToInt32(attachmentId))
                .Select(file => new FileAttachmentInfo
                {
                    Id = file.Id,
                    FileName = file.FileName,
                    FileType = file.FileType
                }).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Joins the company to its internal-data row whose Reference is "company" and whose
        /// ReferenceId equals the company id. A null ReferenceId becomes -1, so such rows match no
        /// positive id. Returns the PracticeId, or an empty string when nothing is found.
        /// </summary>
        public async Task<string> ClientInfoByIdAsync(int id)
        {
            return await (from c in dbcon.Companys
                          join ind in dbcon.InternalDatums on new { reference = "company", referenceId = c.Id } equals new { reference = ind.Reference, referenceId = ind.ReferenceId ?? -1 }
                          where c.Id == id
                          select ind.PracticeId).FirstOrDefaultAsync() ?? string.Empty;
        }
        /// <summary>
        /// Returns every stored coordinate set for one attachment with its page number, replacing
        /// null coordinates with an empty string, and returns an empty list if there are none.
        /// </summary>
        public async Task<List<SignaturePosition>> GetAllSignaturePositionForNewCompanyIpAttachmentsAsync(string attachmentId)
        {
            return await dbcon.TaskIpForSigantureCoordinates
                                    .Where(t => t.AttachmentId == attachmentId)
                                    .Select(t => new SignaturePosition
                                    {
                                        SignatureCoordinates = t.SigantureCoordinates ?? string.Empty,
                                        PageNumber = t.PageNumber
                                    })
                                    .ToListAsync();
        }
        /// <summary>
        /// Uses the same projection, but selects rows by service and task instead of attachment.
        /// </summary>
        public async Task<List<SignaturePosition>> GetAllSignaturePositionForNewCompanyIpAsync(int serviceId, int taskIdService)
        {
            return await dbcon.TaskIpForSigantureCoordinates
                                    .Where(t => t.ServiceId == serviceId && t.TaskId == taskIdService)
                                    .Select(t => new SignaturePosition
                                    {
                                        SignatureCoordinates = t.SigantureCoordinates ?? string.Empty,
                                        PageNumber = t.PageNumber
                                    })
                                    .ToListAsync();
        }
    }    
}
