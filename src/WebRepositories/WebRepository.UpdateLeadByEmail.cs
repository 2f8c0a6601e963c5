/*
 * Handles a chat "user.closed" webhook by turning that chat's full message history into a
 * transcript stored against the matching lead. It picks the newest lead with the chat's email and
 * pages through the chat service's messages endpoint. Each message becomes a tagged, HTML-encoded
 * line. The result is then saved as a LeadInteraction tied to the lead and the chat user id. All
 * database work runs in one serializable transaction, and the status is reported through the
 * returned view model rather than by throwing.
 */
using Briletro.Data;
using Briletro.Data.Models;
using Briletro.Repo.WebRepositories;
using Briletro.Repo.ViewModels;
using Briletro.Repo.ViewModels.WebAPIModels;
using WebhooksModel = Briletro.Repo.ViewModels.WebAPIModels.WebhooksModel;
using Briletro.Repo.ViewModels.WebAPIModels.WebhooksModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http.Headers;

namespace Briletro.Repo.WebRepositories
{
    public partial class WebRepository : IWebRepository
    {
        /// <summary>
        /// Method for the UpdateLeadByEmail 
        /// </summary>
        /// <param name="objModel"></param>
        /// <returns></returns>
        public async Task<WebhooksModel.UserChatResponseViewModel> UpdateLeadByEmail(WebhooksModel.UserChatResponseViewModel objModel)
        {
            // If the event is not handled or no lead matches, this object is returned exactly as
            // constructed, with no message or status set.
            var result = new WebhooksModel.UserChatResponseViewModel();
            // The using block disposes an uncommitted transaction, so every path that skips
            // CommitAsync rolls back.
            using (IDbContextTransaction transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable))
            {
                try
                {
                    // Only closed-chat events that carry both a chat user id and an email are
                    // handled; any other payload falls through to the default result.
                    if (objModel != null && objModel.data?.id != null && objModel.event_type == "user.closed" && objModel.data.email != null)
                    {
                        // Several leads can share an email, so ordering by descending Id picks the
                        // most recently created one.
                        var updateLead = await dbcon.LeadManagements
                            .OrderByDescending(_ => _.Id)
                            .FirstOrDefaultAsync(_ => _.Email == objModel.data.email);

                        if (updateLead != null)
                        {
                            HttpClient client = new HttpClient();
                            var apiUrl = $"https://api.signalzen.com/external/users/{objModel.data.id}/messages";
                            // The caller-supplied SecretKey is sent as the bearer token, and the
                            // Accept header asks for the vendor's v1 JSON media type.
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", objModel.SecretKey);
                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/vnd.signalzen.v1+json"));
                            var limit = 100;
                            var offset = 0;
                            bool hasMoreMessages = true;
                            var transcript = string.Empty;
                            // With a limit of 100, offsets go 0, 100, 200 and so on; for 230
                            // messages the pages return 100, 100 and 30, then the request at
                            // offset 300 comes back empty and ends the loop.
                            while (hasMoreMessages)
                            {
                                string urlWithParameters = $"{apiUrl}?limit={limit}&offset={offset}";
                                var response = await client.GetAsync(urlWithParameters);
                                if (response.IsSuccessStatusCode)
                                {
                                    var data = await response.Content.ReadAsStringAsync();
                                    var deserializedData = JsonConvert.DeserializeObject<SignalZenMessagesResponse>(data);
                                    if (deserializedData?.messages != null && deserializedData.messages.Count > 0)
                                    {
                                        foreach (var item in deserializedData.messages)
                                        {
                                            // These two system notices are dropped so that only
                                            // real exchanges appear in the transcript.
                                            if (item.body != "The visitor got status message to wait for a reply." && item.body != "The visitor got prompted with rating request.")
                                            {
                                                if (item.sender_type == "user")
                                                {
                                                    // Visitor messages are labelled with the lead's
                                                    // stored name, not a name from the chat, and the
                                                    // time is rendered by Convert.ToDateTime in the
                                                    // current culture.
                                                    transcript = transcript + "<name>" + WebUtility.HtmlEncode(updateLead.LeadName) + "</name><message>" + WebUtility.HtmlEncode(item.body) + "</message><time>" + Convert.ToDateTime(item.created_at) + "</time>" + "<type>user</type>" + '\n';
                                                }
                                                else
                                                {
                                                    // Encoding the names and bodies keeps any angle
                                                    // brackets in the text from breaking the surrounding
                                                    // tags.
                                                    transcript = transcript + "<name>" + WebUtility.HtmlEncode(item.sender.forename + " " + item.sender.surname) + "</name><message>" + WebUtility.HtmlEncode(item.body) + "</message><time>" + Convert.ToDateTime(item.created_at) + "</time>" + "<type>staff</type>" + '\n';
                                                }
                                            }
                                        }
                                        // Only an empty or missing page stops paging, so a short
                                        // final page still costs one more request.
                                        offset += limit; // Move to the next page
                                    }
                                    else
                                    {
                                        // No more messages
                                        hasMoreMessages = false;
                                    }
                                }
                                else
                                {
                                    // A failed page aborts the whole update, and the catch below
                                    // rolls back and reports a 500.
                                    throw new Exception("Failed to retrieve messages from SignalZen API.");
                                }
                            }
                            // The interaction is keyed by lead and chat user id, so a repeated
                            // close event overwrites the earlier transcript with the full rebuilt
                            // one instead of appending a new row.
                            var checkLastInteraction = await dbcon.LeadInteractions
                                                .FirstOrDefaultAsync(_ => _.LeadId == updateLead.Id && _.CreatedBy == objModel.data.id);
                            if (checkLastInteraction != null)
                            {
                                checkLastInteraction.Message = transcript;
                                dbcon.LeadInteractions.Update(checkLastInteraction);
                            }
                            else
                            {
                                var chatHistoryEntry = new LeadInteraction
                                {
                                    Type = "manual",
                                    LeadId = updateLead.Id,
                                    Labels = 3,
                                    Message = transcript,
                                    File = string.Empty,
                                    Status = 1,
                                    CreatedBy = objModel.data.id,
                                };
                                dbcon.LeadInteractions.Add(chatHistoryEntry);
                            }
                            // Nothing reaches the database until this save, and the save only
                            // becomes permanent once the commit below succeeds.
                            await dbcon.SaveChangesAsync();
                            result.Massage = "Lead Successfully Updated";
                            result.FailureStatus = false;
                            result.StatusCode = 200;
                            await transaction.CommitAsync();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception message is returned to the caller in Massage, together with a
                    // 500 status code.
                    await transaction.RollbackAsync();
                    result.FailureStatus = true;
                    result.Massage = ex.Message;
                    result.StatusCode = 500;
                }
            }

            return result;
        }
    }
}
