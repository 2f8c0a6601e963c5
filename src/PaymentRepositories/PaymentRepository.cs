/*
 * Implements the payment and document-signing operations behind IPaymentRepository, using an EF
 * Core DataContext together with the SignNow and PayPal HTTP APIs. Every public method takes a
 * view model, fills in its result fields (StatusCode, FailureStatus, Massage and a payload) and
 * returns that same instance. Only SignNewCompanyFormation lets exceptions escape. The two signing
 * methods share one flow. When a document id and an invite id are both already known, they just
 * request a fresh link. Otherwise they download the source PDF, upload it, place signature fields,
 * create an embedded invite and request its link, writing the new ids back to the database.
 * AddPayment writes one payment row per service request of the invoice's order and rolls the
 * summed total into the invoice, collection and recurring plan. PaymentStatus gets a PayPal token
 * and creates a checkout order. All methods except SignNewCompanyFormation open a serializable
 * transaction.
 */
using Briletro.Data.Contexts;
using Briletro.Data.Models;
using Briletro.Repo.HelperModels.PaymentHelper;
using Briletro.Repo.HelperModels.SignInHelpers;
using Briletro.Repo.StaffRepositories;
using Briletro.Repo.ViewModels;
using Briletro.Repo.ViewModels.PaymentViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using PayPalCheckoutSdk.Orders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Briletro.Repo.PaymentRepositories
{
    /// <summary>
    /// Besides the Authorization header that SignProjectDocuments sets on the injected HttpClient,
    /// the class keeps no per-call state. Each method works only from the injected services and the
    /// view model it receives, which it mutates and returns.
    /// </summary>
    public class PaymentRepository : IPaymentRepository
    {
        /// <summary>
        /// EF Core context for every query and update here. The transactions the methods open are
        /// begun on its Database facade, so SaveChangesAsync calls inside such a method join that
        /// transaction.
        /// </summary>
        private readonly DataContext dbcon;
        /// <summary>
        /// Injected client used for file downloads in both signing methods and for every SignNow
        /// call in SignProjectDocuments. That method assigns DefaultRequestHeaders.Authorization on
        /// it, and the header stays on this instance for later requests made through it.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly IStaffRepository staffrepo;
        /// <summary>
        /// Supplies the SignNow base URL under SignNow:URL and the Paypal section holding the
        /// client id, secret and endpoint URLs.
        /// </summary>
        private readonly IConfiguration configuration;
        /// <summary>
        /// Source of signing records, attachment metadata, SignNow access tokens looked up by brand
        /// id, company codes and stored signature positions.
        /// </summary>
        private readonly ISignInHelper signHelp;


        /// <summary>
        /// Only stores the injected dependencies and validates none of them, so a null argument
        /// first shows up inside whichever method uses it.
        /// </summary>
        public PaymentRepository(DataContext dbcon, IStaffRepository staffrepo, IConfiguration configuration, HttpClient httpClient, ISignInHelper signHelp)
        {
            this.staffrepo = staffrepo;
            this.dbcon = dbcon;
            this.configuration = configuration;
            _httpClient = httpClient;
            this.signHelp = signHelp;
        }


        /// <summary>
        /// Returns every TaxReturnSigningTransactions row, projected to its template id and its
        /// order id as a string. No filter is applied; nothing on objModel except the result fields
        /// is read or changed.
        /// </summary>
        public async Task<ClientDocumentsListViewModel> GetPendingList(ClientDocumentsListViewModel objModel)
        {
            // Serializable isolation keeps locks on the rows read until the transaction ends. The
            // transaction is never committed here; it ends when the using declaration disposes it
            // at method exit.
            using var transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                // The projection runs in the database. An empty table yields an empty list and
                // still reports 200.
                var docResult = await dbcon.TaxReturnSigningTransactions.Select(_ => new DocumentViewModel { TemplateId = _.TaxTemplateId, OrderId = _.OrderId.ToString() }).ToListAsync();

                objModel.DocumentList = docResult;
                objModel.FailureStatus = false;
                objModel.StatusCode = 200;

                return objModel;
            }
            catch (Exception ex)
            {
                // Any failure in the query or projection is reported through the model rather than
                // thrown: FailureStatus true, the exception message in Massage, and status 500.
                await transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;

                return objModel;
            }
        }

        /// <summary>
        /// Same shape as GetPendingList but reads TaxReturnCompletedDocuments, so callers receive
        /// both lists in the same DocumentViewModel form.
        /// </summary>
        public async Task<ClientDocumentsListViewModel> GetCompletedList(ClientDocumentsListViewModel objModel)
        {
            using var transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                // An empty table again gives an empty list with status 200.
                var docResult = await dbcon.TaxReturnCompletedDocuments.Select(_ => new DocumentViewModel { TemplateId = _.TaxTemplateId, OrderId = _.OrderId.ToString() }).ToListAsync();

                objModel.DocumentList = docResult;
                objModel.FailureStatus = false;
                objModel.StatusCode = 200;

                return objModel;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;

                return objModel;
            }
        }

        /// <summary>
        /// Produces an embedded SignNow signing link for a tax-return template and puts it in
        /// InviteLink with StatusCode 200. Failures along the way set only Massage and leave
        /// StatusCode and FailureStatus as the caller passed them. The catch block is the
        /// exception: it sets 500 and FailureStatus true. Callers therefore need to check
        /// InviteLink or StatusCode, not FailureStatus alone.
        /// </summary>
        public async Task<ClientDocumentsViewModel> SignProjectDocuments(ClientDocumentsViewModel objModel)
        {
            // Covers the template and transaction updates made after upload. It is committed on
            // the reuse path and after an upload that returned an id; on every other exit it ends
            // uncommitted when disposed.
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                // Retrieve SignNow base URL
                string SignNowBaseUrl = configuration["SignNow:URL"];

                // Fetch signing information asynchronously
                var getSingingInfo = await signHelp.FetchTaxReturnSigningInfoAsync(objModel.TemplateId);

                // A null signing record ends the call with only Massage set, before any HTTP
                // request.
                if (getSingingInfo == null)
                {
                    objModel.Massage = "Template not found";
                    return objModel;
                }

                // Extract necessary information
                string brandId = string.Empty;
                string taxFormId = string.Empty;
                string attachmentId = string.Empty;
                string clientEmail = string.Empty;
                string signatureCoordinate = string.Empty;
                string transactionId = string.Empty;
                string recipientDocId2 = string.Empty;
                string fieldInviteId = string.Empty;

                // Each key is optional. A missing key or a null value becomes an empty string, so
                // the checks below use IsNullOrEmpty instead of null tests. For example, a record
                // without field_invite_id leaves fieldInviteId empty and sends the call down the
                // upload path.
                brandId = getSingingInfo.ContainsKey("brand_id") ? getSingingInfo["brand_id"]?.ToString() ?? string.Empty : string.Empty;
                taxFormId = getSingingInfo.ContainsKey("tax_form_id") ? getSingingInfo["tax_form_id"]?.ToString() ?? string.Empty : string.Empty;
                attachmentId = getSingingInfo.ContainsKey("attachment_id") ? getSingingInfo["attachment_id"]?.ToString() ?? string.Empty : string.Empty;
                clientEmail = getSingingInfo.ContainsKey("recipient") ? getSingingInfo["recipient"]?.ToString() ?? string.Empty : string.Empty;
                signatureCoordinate = getSingingInfo.ContainsKey("signature_coordinate") ? getSingingInfo["signature_coordinate"]?.ToString() ?? string.Empty : string.Empty;
                transactionId = getSingingInfo.ContainsKey("transaction_id") ? getSingingInfo["transaction_id"]?.ToString() ?? string.Empty : string.Empty;
                recipientDocId2 = getSingingInfo.ContainsKey("recipient_doc_id2") ? getSingingInfo["recipient_doc_id2"]?.ToString() ?? string.Empty : string.Empty;
                fieldInviteId = getSingingInfo.ContainsKey("field_invite_id") ? getSingingInfo["field_invite_id"]?.ToString() ?? string.Empty : string.Empty;

                // If both recipientDocId2 and fieldInviteId are available, proceed to get the embedded signing link
                if (!string.IsNullOrEmpty(recipientDocId2) && !string.IsNullOrEmpty(fieldInviteId))
                {
                    // Reuse path: a SignNow document and invite already exist, so only a new link
                    // is requested. The token is looked up by brand id, and a null result stops
                    // with a message.
                    var tokenInfo = await signHelp.GetSignNowAccessTokenAsync(brandId);

                    if (tokenInfo == null)
                    {
                        objModel.Massage = "Error obtaining access token";
                        return objModel;
                    }

                    // Body for the link endpoint: auth_method none and link_expiration 30, sent as
                    // JSON.
                    var postData = new
                    {
                        auth_method = "none",
                        link_expiration = 30
                    };

                    // Serialize the data to JSON
                    var jsonData = JsonConvert.SerializeObject(postData);
                    // Built from the stored ids. For example, recipientDocId2 abc and
                    // fieldInviteId def give the base URL followed by
                    // /v2/documents/abc/embedded-invites/def/link?=null.
                    var validateInUrl = $"{SignNowBaseUrl}/v2/documents/{recipientDocId2}/embedded-invites/{fieldInviteId}/link?=null";
                    // Written to the shared client's default headers, so the bearer token stays in
                    // place for later requests through this client instance.
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokenInfo["ACCESS_TOKEN"]);

                    var response = await _httpClient.PostAsync(validateInUrl, new StringContent(jsonData, Encoding.UTF8, "application/json"));

                    if (response.IsSuccessStatusCode)
                    {
                        // The body is parsed into a dictionary of dynamic values. Because data is
                        // a JSON object here, its ContainsKey call guards the read of link.
                        var resultToken = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(await response.Content.ReadAsStringAsync());

                        if (resultToken != null && resultToken.ContainsKey("data") && resultToken["data"].ContainsKey("link"))
                        {
                            string inviteLink = resultToken["data"]["link"];
                            objModel.StatusCode = 200;
                            objModel.Massage = "Successfully received signing link";
                            objModel.InviteLink = inviteLink;
                        }
                        else
                        {
                            objModel.Massage = "Error invite link is blank";
                        }
                    }
                    else
                    {
                        objModel.Massage = "Error in sending the signing invite link";
                    }

                    // Committed although this path changes no rows. A non-success response also
                    // reaches this point, with only Massage set.
                    await Transaction.CommitAsync();
                    return objModel;
                }

                // Signing information not available, proceed to sign the document

                var getTaxFormInfo = await signHelp.GetAttachmentInfoByIdAsync(attachmentId);

                // The upload path starts by resolving the attachment named by attachment_id. An
                // unknown id returns before anything is downloaded or a temp file is created.
                if (getTaxFormInfo == null)
                {
                    objModel.Massage = "Attachment not found";
                    return objModel;
                }

                // Names are derived from the attachment record. For example, FileName Return,
                // FileType pdf and taxFormId 42 give fileName Return-42 and a referenceFilePath of
                // the fixed folder prefix plus Return.pdf.
                string fileName = getTaxFormInfo.FileName + "-" + taxFormId;
                string referenceFilePath = "sharepoint/" + getTaxFormInfo.FileName + "." + getTaxFormInfo.FileType;

                string cleanRecipientId = clientEmail.Replace(" ", "").Trim();
                string cleanRecipientIdForDocName = cleanRecipientId.Replace("@", "");

                // Construct file URL
                string getExternalFilePath = "https://documents.example/" + referenceFilePath;

                // Download the file
                string localFilePath = Path.GetTempFileName();

                // GetTempFileName has already created an empty file on disk, so the
                // failed-download branch deletes it before returning.
                using (HttpResponseMessage httpResponse = await _httpClient.GetAsync(getExternalFilePath))
                {
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        using (Stream fileStream = await httpResponse.Content.ReadAsStreamAsync())
                        using (FileStream localFileStream = System.IO.File.Create(localFilePath))
                        {
                            // The body is streamed straight to disk. The local stream closes at
                            // the end of this using block, so the file can be reopened for upload
                            // below.
                            await fileStream.CopyToAsync(localFileStream);
                        }
                    }
                    else
                    {
                        objModel.Massage = "Failed to download the file";
                        System.IO.File.Delete(localFilePath);
                        return objModel;
                    }
                }

                // Continuing the example, documentName is Return-42-for-abx.test and the uploaded
                // part is named Return-42-for-abx.test.pdf.
                string documentName = fileName + "-for-" + cleanRecipientIdForDocName;

                // Get SignNow access token
                var getSignNowAccessToken = await signHelp.GetSignNowAccessTokenAsync(brandId);

                // A missing token also deletes the downloaded file, because the DeleteOnClose
                // stream that would otherwise remove it is not opened on this exit.
                if (getSignNowAccessToken == null)
                {
                    objModel.Massage = "Error obtaining access token";
                    System.IO.File.Delete(localFilePath);
                    return objModel;
                }

                using (var formData = new MultipartFormDataContent())
                {
                    // With DeleteOnClose the temp file is removed when this stream is disposed, so
                    // no exit after this point needs an explicit delete. FileShare.Read is enough
                    // because only the upload reads the file.
                    using (var localFileStream = new FileStream(localFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose))
                    {
                        // The multipart part is named file, and its filename becomes the name of
                        // the uploaded document.
                        formData.Add(new StreamContent(localFileStream), "file", documentName + ".pdf");

                        // The token set here stays on the shared client and also authorises the
                        // field PUT and both invite POSTs that follow in this method.
                        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", getSignNowAccessToken["ACCESS_TOKEN"]);
                        var responses = await _httpClient.PostAsync($"{SignNowBaseUrl}/document", formData);

                        if (responses.IsSuccessStatusCode)
                        {
                            string syncResult = await responses.Content.ReadAsStringAsync();
                            // A successful upload is expected to return JSON containing id.
                            // Without it the method stops with a message and the transaction is
                            // not committed.
                            var getDocumentId = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(syncResult);

                            if (getDocumentId != null && getDocumentId.ContainsKey("id"))
                            {
                                string documentId = getDocumentId["id"];

                                // Both lookups take the first row matching the template id. If
                                // several transaction rows share a template, only one of them
                                // receives the new document id.
                                var getTemplate = await dbcon.TaxReturnSigningTemplates.FirstOrDefaultAsync(_ => _.TaxTemplateId == objModel.TemplateId);
                                var getTransaction = await dbcon.TaxReturnSigningTransactions.FirstOrDefaultAsync(_ => _.TaxTemplateId == objModel.TemplateId);

                                if (getTemplate != null)
                                {
                                    // The new document id is set on the tracked template and
                                    // transaction rows. The SaveChangesAsync near the end writes
                                    // them whether or not the field, invite and link steps
                                    // succeed.
                                    getTemplate.SignnowDocumentId2 = documentId;
                                    dbcon.TaxReturnSigningTemplates.Update(getTemplate);
                                }

                                if (getTransaction != null)
                                {
                                    getTransaction.RecipientDocId2 = documentId;
                                    dbcon.TaxReturnSigningTransactions.Update(getTransaction);
                                }

                                // Renames the stored coordinate keys to x, y, label and type
                                // before parsing. Replace works on the whole JSON string, so those
                                // words are rewritten wherever they occur, including inside
                                // values.
                                var docSignatureCoordinate = signatureCoordinate
                                    .Replace("posizioneX", "x")
                                    .Replace("posizioneY", "y")
                                    .Replace("descrizione", "label")
                                    .Replace("valore", "type");

                                string signerRole = "Signer-" + cleanRecipientId;
                                var validatedSignatureCoordinate = new List<object>();
                                // An empty coordinate string, a JSON null or an empty array all
                                // fall back to one default field. Every path that reaches the PUT
                                // therefore sends at least one signature field.
                                if (!string.IsNullOrEmpty(docSignatureCoordinate))
                                {
                                    var coordinates = JsonConvert.DeserializeObject<List<dynamic>>(docSignatureCoordinate);
                                    if (coordinates != null && coordinates.Count > 0)
                                    {
                                        foreach (var coord in coordinates)
                                        {
                                            // x, y and page_number must convert to int, or Convert
                                            // throws and the catch reports 500. Width and height
                                            // are fixed at 100 by 34, and 1 is subtracted from
                                            // page_number. For example, {posizioneX:120,
                                            // posizioneY:700, page_number:1} yields a field at
                                            // (120, 700) on page 0 with the default label.
                                            int x = Convert.ToInt32(coord.x);
                                            int y = Convert.ToInt32(coord.y);
                                            int widthInput = 100;
                                            int heightInput = 34;
                                            int pageNumber = Convert.ToInt32(coord.page_number) - 1;

                                            validatedSignatureCoordinate.Add(new
                                            {
                                                x = x,
                                                y = y,
                                                width = widthInput,
                                                height = heightInput,
                                                page_number = pageNumber,
                                                label = coord.label ?? "Enter your signature here",
                                                role = signerRole,
                                                required = true,
                                                type = "signature"
                                            });
                                        }
                                    }
                                    else
                                    {
                                        // Default when the JSON array has no entries: a 100 by 34
                                        // field at (460, 440) on page 0.
                                        validatedSignatureCoordinate = new List<object>
                                        {
                                            new
                                            {
                                                x = 460,
                                                y = 440,
                                                width = 100,
                                                height = 34,
                                                page_number = 0,
                                                label = "Enter your signature here",
                                                role = signerRole,
                                                required = true,
                                                type = "signature"
                                            }
                                        };
                                    }
                                }
                                else
                                {
                                    // The same default when no coordinate string was stored at
                                    // all.
                                    validatedSignatureCoordinate = new List<object>
                                    {
                                        new
                                        {
                                            x = 460,
                                            y = 440,
                                            width = 100,
                                            height = 34,
                                            page_number = 0,
                                            label = "Enter your signature here",
                                            role = signerRole,
                                            required = true,
                                            type = "signature"
                                        }
                                    };
                                }

                                // Wraps the list as {fields:[...]}, the body of the document PUT
                                // below.
                                var prefillSignatureFieldJsonData = JsonConvert.SerializeObject(new { fields = validatedSignatureCoordinate });

                                // Adds the signature fields to the uploaded document. The response
                                // body is read, but only the status code decides what happens
                                // next.
                                var addPrefillSignature = await _httpClient.PutAsync($"{SignNowBaseUrl}/document/{documentId}", new StringContent(prefillSignatureFieldJsonData, Encoding.UTF8, "application/json"));
                                var jsonSignatureSyncResult = await addPrefillSignature.Content.ReadAsStringAsync();

                                if (addPrefillSignature.IsSuccessStatusCode)
                                {
                                    // Invite body naming one recipient by email, with signing
                                    // order 1 and role_id none.
                                    var inviteData = new
                                    {
                                        to = new[]
                                        {
                                        new
                                        {
                                            email = clientEmail,
                                            role = "Signer-" + clientEmail,
                                            order = 1,
                                            role_id = "none"
                                        }
                                    }
                                    };

                                    var inviteJson = JsonConvert.SerializeObject(inviteData);
                                    // Creates the embedded invite. The response's data is an
                                    // array, and the id of its first element is the invite id used
                                    // for the link request.
                                    var embeddedDoc = await _httpClient.PostAsync($"{SignNowBaseUrl}/v2/documents/{documentId}/embedded-invites", new StringContent(inviteJson, Encoding.UTF8, "application/json"));

                                    if (embeddedDoc.IsSuccessStatusCode)
                                    {
                                        var inviteResult = await embeddedDoc.Content.ReadAsStringAsync();
                                        var resultToken = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(inviteResult);

                                        // An empty data array makes data[0] throw, which ends in
                                        // the catch with status 500.
                                        if (resultToken != null && resultToken.ContainsKey("data") && resultToken["data"][0].ContainsKey("id"))
                                        {
                                            fieldInviteId = resultToken["data"][0]["id"];

                                            if (getTransaction != null)
                                            {
                                                // Records the new invite id on the tracked
                                                // transaction row, so it is saved together with the
                                                // document id.
                                                getTransaction.FieldInviteId = fieldInviteId;
                                                dbcon.TaxReturnSigningTransactions.Update(getTransaction);
                                            }

                                            var postData = new
                                            {
                                                auth_method = "none",
                                                link_expiration = 30
                                            };

                                            // Serialize the data to JSON
                                            var jsonData = JsonConvert.SerializeObject(postData);

                                            // Create the content for the POST request
                                            var stringContent = new StringContent(jsonData, Encoding.UTF8, "application/json");
                                            // Same link request as the reuse path, but for the
                                            // freshly uploaded document and invite.
                                            var getInviteLink = await _httpClient.PostAsync($"{SignNowBaseUrl}/v2/documents/{documentId}/embedded-invites/{fieldInviteId}/link?=null", stringContent);

                                            var getInviteLinkResult = await getInviteLink.Content.ReadAsStringAsync();
                                            if (getInviteLink.IsSuccessStatusCode)
                                            {
                                                var resultInviteToken = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(getInviteLinkResult);

                                                if (resultInviteToken != null && resultInviteToken.ContainsKey("data") && resultInviteToken["data"].ContainsKey("link"))
                                                {
                                                    string inviteLink = resultInviteToken["data"]["link"];

                                                    objModel.StatusCode = 200;
                                                    objModel.Massage = "Successfully received signing link";
                                                    objModel.InviteLink = inviteLink;
                                                }
                                                else
                                                {
                                                    objModel.Massage = "Error invite link is blank";
                                                }
                                            }
                                            else
                                            {
                                                objModel.Massage = "Error in sending the signing invite link";
                                            }
                                        }
                                        else
                                        {
                                            objModel.Massage = "Error receiving field invite as blank";
                                        }
                                    }
                                    else
                                    {
                                        objModel.Massage = "Error receiving field invite id";
                                    }
                                }
                                else
                                {
                                    objModel.Massage = "Error in adding signable fields in the document";
                                }

                                // Reached whenever the upload returned an id. The document id, and
                                // the invite id if one was created, are saved and committed even
                                // when a later SignNow step failed, so the stored ids match what
                                // was created remotely.
                                await dbcon.SaveChangesAsync();
                                await Transaction.CommitAsync();
                            }
                            else
                            {
                                objModel.Massage = "No synchronization document ID was found";
                            }
                        }
                        else
                        {
                            objModel.Massage = "Could not sync document to SignNow";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rolls back pending database changes. Documents or invites already created in
                // SignNow stay in place.
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }

            return objModel;
        }

        /// <summary>
        /// Runs the same signing flow as SignProjectDocuments for new-company templates, using a
        /// typed info object and the government signing tables. It opens no transaction and has no
        /// catch, so exceptions from helpers, HTTP calls or JSON parsing reach the caller. Its
        /// single SaveChangesAsync writes straight to the database. SignNow requests go through
        /// locally created HttpClient instances; _httpClient is used only to download the file.
        /// </summary>
        public async Task<ClientDocumentsViewModel> SignNewCompanyFormation(ClientDocumentsViewModel objModel)
        {
            // Retrieve SignNow base URL
            string SignNowBaseUrl = configuration["SignNow:URL"];

            // Fetch signing information asynchronously
            var getSingingInfo = await signHelp.FetchNewCompanySigningInfoAsync(objModel.TemplateId);

            var signingFields = new Dictionary<string, string>();
            signingFields.Add("status", "");
            signingFields.Add("text", "");
            signingFields.Add("link", "");

            // A null record returns with only Massage set, before any HTTP work.
            if (getSingingInfo == null)
            {
                objModel.Massage = "Template not found";
                return objModel;
            }

            // Extract necessary information
            int brandId = getSingingInfo.BrandId;
            int reference_id = getSingingInfo.ReferenceId;
            string attachmentId = getSingingInfo.AttachmentId;
            int orderId = getSingingInfo.OrderId;
            int serviceId = getSingingInfo.ServiceId;
            int taskIdService = getSingingInfo.TaskIdService;
            string clientEmail = getSingingInfo.Recipient;
            var signatureCoordinate = getSingingInfo.SignatureCoordinate;
            int transactionId = getSingingInfo.TransactionId;
            string recipientDocId2 = getSingingInfo.RecipientDocId2;
            string fieldInviteId = getSingingInfo.FieldInviteId;

            // If both recipientDocId2 and fieldInviteId are available, proceed to get the embedded signing link
            if (!string.IsNullOrEmpty(recipientDocId2) && !string.IsNullOrEmpty(fieldInviteId))
            {
                // Reuse path. It has the same effect as in SignProjectDocuments, except that a new
                // client carries the token and nothing is committed, since no transaction exists.
                var getSignNowAccessToken = await signHelp.GetSignNowAccessTokenAsync(brandId.ToString());
                if (getSignNowAccessToken == null)
                {
                    objModel.Massage = "Error obtaining access token";
                    return objModel;
                }

                var postData = new
                {
                    auth_method = "none",
                    link_expiration = 30
                };

                // Serialize the data to JSON
                var jsonData = JsonConvert.SerializeObject(postData);
                // Send a POST request to SignNow API to generate the embedded signing link
                var validateInUrl = $"{SignNowBaseUrl}/v2/documents/{recipientDocId2}/embedded-invites/{fieldInviteId}/link?=null";
                // Disposed at the end of the enclosing block by the using declaration, so the
                // token header lives only on this client.
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", getSignNowAccessToken["ACCESS_TOKEN"]);

                // Create the content for the POST request
                var stringContent = new StringContent(jsonData, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(validateInUrl, stringContent);
                var responseString = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {

                    // Parse the JSON response and extract necessary information
                    var resultToken = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(responseString);
                    // Here the guard indexes data.link directly. A data object without link yields
                    // null from the Json.NET indexer, and the else branch runs.
                    if (resultToken != null && resultToken.ContainsKey("data") && resultToken["data"]["link"] != null)
                    {
                        string inviteLink = resultToken["data"]["link"];
                        objModel.StatusCode = 200;
                        objModel.Massage = "Successfully received signing link";
                        objModel.InviteLink = inviteLink;

                    }
                    else
                    {
                        objModel.Massage = "Error invite link is blank";
                    }
                }
                else
                {
                    objModel.Massage = "Error in sending the signing invite link";
                }
            }
            else
            {
                // Upload path. Whether attachmentId is set decides whether the source is a stored
                // attachment or a generated company template.
                string fileName = "";
                string referenceFilePath = "";

                // Get company code by ref code 
                if (!string.IsNullOrEmpty(attachmentId))
                {
                    var attachmentInfo = await signHelp.GetAttachmentInfoByIdAsync(attachmentId);
                    if (attachmentInfo == null)
                    {
                        objModel.Massage = "Attachment not found";
                        return objModel;
                    }
                    // Attachment source. For example, FileName Deed, FileType pdf and attachmentId
                    // 9 give fileName Deed-9 and the fixed folder prefix plus Deed.pdf.
                    fileName = attachmentInfo.FileName + "-" + attachmentId;
                    referenceFilePath = "sharepoint/" + attachmentInfo.FileName + "." + attachmentInfo.FileType;
                }
                else
                {
                    // Template source: the name combines the company code for reference_id with
                    // the order and task ids. For example, code C12, order 55 and task 7 give
                    // Template-C12-55-7, fetched as
                    // digisign-files/new_company_templates/Template-C12-55-7.pdf.
                    var companyCode = await signHelp.ClientInfoByIdAsync(reference_id);
                    fileName = $"Template-{companyCode}-{orderId}-{taskIdService}";
                    referenceFilePath = "digisign-files/new_company_templates/" + fileName + ".pdf";
                }


                // clean recipient
                var cleanRecipientId = clientEmail.Replace(" ", "").Trim();
                // Same cleaning as in SignProjectDocuments: spaces removed for the signer role,
                // and the @ also removed for the document name.
                var cleanRecipientIdForDocName = cleanRecipientId.Replace("@", "");

                // Construct file URL
                string getExternalFilePath = "https://documents.example/" + referenceFilePath;

                // Download file
                string localFilePath = Path.GetTempFileName();

                // A failed download deletes the empty file GetTempFileName created and returns
                // with a message.
                using (HttpResponseMessage httpResponse = await _httpClient.GetAsync(getExternalFilePath))
                {
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        using (Stream fileStream = await httpResponse.Content.ReadAsStreamAsync())
                        using (FileStream localFileStream = System.IO.File.Create(localFilePath))
                        {
                            await fileStream.CopyToAsync(localFileStream);
                        }
                    }
                    else
                    {
                        objModel.Massage = "Failed to download the file";
                        System.IO.File.Delete(localFilePath);
                        return objModel;
                    }
                }

                string documentName = fileName + "-for-" + cleanRecipientIdForDocName;
                string documentId = "";
                string newFieldInviteId = "";


                // Get SignNow access token
                var getSignNowAccessToken = await signHelp.GetSignNowAccessTokenAsync(brandId.ToString());
                // The temp file is deleted here because the DeleteOnClose stream that would remove
                // it has not been opened yet.
                if (getSignNowAccessToken == null)
                {
                    objModel.Massage = "Error obtaining access token";
                    System.IO.File.Delete(localFilePath);
                    return objModel;
                }

                // A fresh client whose default Authorization header carries the token for the
                // upload, the field PUT and both invite POSTs.
                using var client = new HttpClient();

                // Prepare form data
                using (var formData = new MultipartFormDataContent())
                {
                    // DeleteOnClose removes the temp file once the upload stream is disposed,
                    // whatever the outcome of the upload.
                    using (var localFileStream = new FileStream(localFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose))
                    {
                        formData.Add(new StreamContent(localFileStream), "file", documentName + ".pdf");

                        // Make sync request to SignNow API
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", getSignNowAccessToken["ACCESS_TOKEN"]);
                        var responses = await client.PostAsync(SignNowBaseUrl + "/document", formData);
                        var syncResult = await responses.Content.ReadAsStringAsync();

                        // Process response
                        if (responses.IsSuccessStatusCode)
                        {
                            var getDocumentId = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(syncResult);

                            // If a success response lacks id, this indexer throws. With no catch
                            // here, the exception reaches the caller.
                            documentId = getDocumentId["id"];

                            // Prepare signature coordinates
                            if (!string.IsNullOrEmpty(documentId))
                            {

                                // The template is matched on GovtDocumentTemplateId, and the
                                // transaction on TxId from the signing record rather than on the
                                // template id.
                                var getTemplate = await dbcon.GovtDocumentSigningTemplates
                                                            .FirstOrDefaultAsync(_ => _.GovtDocumentTemplateId == objModel.TemplateId);

                                var getTransaction = await dbcon.GovtSigningTransactions
                                    .FirstOrDefaultAsync(_ => _.TxId == transactionId);

                                if (getTemplate != null)
                                {
                                    // These tracked updates are written by the SaveChangesAsync
                                    // below, whether or not the later steps succeed.
                                    getTemplate.SignnowDocumentId2 = documentId;
                                    dbcon.GovtDocumentSigningTemplates.Update(getTemplate);
                                }

                                if (getTransaction != null)
                                {
                                    getTransaction.RecipientDocId2 = documentId;
                                    dbcon.GovtSigningTransactions.Update(getTransaction);
                                }

                                string signerRole = "Signer-" + cleanRecipientId;
                                List<object> validatedSignatureCoordinate = new List<object>();

                                // Add prefilled signature field on document

                                List<SignaturePosition> signaturePositions;
                                // Stored positions come from the attachment when one is set,
                                // otherwise from the service and task ids, matching how the source
                                // file was chosen.
                                if (!string.IsNullOrEmpty(attachmentId))
                                {
                                    signaturePositions = await signHelp.GetAllSignaturePositionForNewCompanyIpAttachmentsAsync(attachmentId);
                                }
                                else
                                {
                                    signaturePositions = await signHelp.GetAllSignaturePositionForNewCompanyIpAsync(serviceId, taskIdService);
                                }

                                if (signaturePositions != null && signaturePositions.Any())
                                {
                                    foreach (var signatureInfo in signaturePositions)
                                    {

                                        // Every coordinate in one position record goes on that
                                        // record's PageNumber minus 1. For example, PageNumber 2
                                        // with
                                        // [{posizioneX:50,posizioneY:600},{posizioneX:300,posizioneY:600}]
                                        // yields two fields on page 1.
                                        var parsedCoordinates = JsonConvert.DeserializeObject<List<dynamic>>(signatureInfo.SignatureCoordinates);

                                        foreach (var coordinate in parsedCoordinates)
                                        {
                                            // x and y are passed through as the parsed JSON
                                            // values, with no key renaming or int conversion, so
                                            // they serialize with whatever type the stored JSON
                                            // held.
                                            validatedSignatureCoordinate.Add(new
                                            {
                                                x = coordinate.posizioneX,
                                                y = coordinate.posizioneY,
                                                width = 100,
                                                height = 34,
                                                page_number = signatureInfo.PageNumber - 1,
                                                label = "Enter your signature here",
                                                role = signerRole,
                                                required = true,
                                                type = "signature"
                                            });
                                        }
                                    }

                                }
                                else
                                {
                                    // Without stored positions, one default 100 by 34 field at
                                    // (460, 440) on page 0 is used.
                                    validatedSignatureCoordinate.Add(new
                                    {
                                        x = 460,
                                        y = 440,
                                        width = 100,
                                        height = 34,
                                        page_number = 0,
                                        label = "Enter your signature here",
                                        role = signerRole,
                                        required = true,
                                        type = "signature"
                                    });
                                }


                                var prefillSignatureFieldJsonData = JsonConvert.SerializeObject(new { fields = validatedSignatureCoordinate });
                                // Adds the fields to the uploaded document. Only the status code
                                // decides whether the invite step follows.
                                var addPrefillSignature = await client.PutAsync(SignNowBaseUrl + "/document/" + documentId, new StringContent(prefillSignatureFieldJsonData, Encoding.UTF8, "application/json"));
                                var jsonSignatureSyncResult = await addPrefillSignature.Content.ReadAsStringAsync();


                                if (addPrefillSignature.IsSuccessStatusCode)
                                {

                                    // Adding Signable Fields in the Document
                                    var inviteData = new
                                    {
                                        to = new[]
                                        {
                                            new
                                            {
                                                email = clientEmail,
                                                role = $"Signer-{clientEmail}",
                                                order = 1,
                                                role_id = "none"
                                            }
                                        }
                                    };

                                    var inviteJson = JsonConvert.SerializeObject(inviteData);

                                    // Getting Embedded Invite Id
                                    var embeddedDoc = await client.PostAsync($"{SignNowBaseUrl}/v2/documents/{documentId}/embedded-invites", new StringContent(inviteJson, Encoding.UTF8, "application/json"));

                                    if (embeddedDoc.IsSuccessStatusCode)
                                    {
                                        // Getting field id
                                        var inviteResult = await embeddedDoc.Content.ReadAsStringAsync();
                                        var resultToken = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(inviteResult);

                                        // An empty data array makes data[0] throw to the caller. A
                                        // first element without id yields null and goes to the
                                        // else branch.
                                        if (resultToken != null && resultToken.ContainsKey("data") && resultToken["data"][0]["id"] != null)
                                        {
                                            newFieldInviteId = resultToken["data"][0]["id"];

                                            // Update fieldInviteId in DB

                                            if (getTransaction != null)
                                            {
                                                // The new invite id is stored on the government
                                                // transaction row and written by the
                                                // SaveChangesAsync below.
                                                getTransaction.FieldInviteId = newFieldInviteId;
                                                dbcon.GovtSigningTransactions.Update(getTransaction);
                                            }

                                            // Get embedded signing link

                                            var postData = new
                                            {
                                                auth_method = "none",
                                                link_expiration = 30
                                            };

                                            // Serialize the data to JSON
                                            var jsonData = JsonConvert.SerializeObject(postData);

                                            // Create the content for the POST request
                                            var stringContent = new StringContent(jsonData, Encoding.UTF8, "application/json");
                                            // Link request for the freshly created invite, with
                                            // the same body as the reuse path.
                                            var getInviteLink = await client.PostAsync($"{SignNowBaseUrl}/v2/documents/{documentId}/embedded-invites/{newFieldInviteId}/link?=null", stringContent);

                                            var getInviteLinkResult = await getInviteLink.Content.ReadAsStringAsync();
                                            if (getInviteLink.IsSuccessStatusCode)
                                            {
                                                var resultInviteToken = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(getInviteLinkResult);

                                                if (resultInviteToken != null && resultInviteToken.ContainsKey("data") && resultInviteToken["data"]["link"] != null)
                                                {
                                                    string inviteLink = resultInviteToken["data"]["link"];

                                                    objModel.StatusCode = 200;
                                                    objModel.Massage = "Successfully received signing link";
                                                    objModel.InviteLink = inviteLink;


                                                }
                                                else
                                                {
                                                    objModel.Massage = "Error invite link is blank";
                                                }
                                            }
                                            else
                                            {
                                                objModel.Massage = "Error in sending the signing invite link";
                                            }
                                        }
                                        else
                                        {
                                            objModel.Massage = "Error receiving field invite as blank";
                                        }
                                    }
                                    else
                                    {
                                        objModel.Massage = "Error receiving field invite ID";
                                    }
                                }
                                else
                                {
                                    objModel.Massage = "Error in adding signable fields in the document";
                                }
                                // Runs whenever the upload returned a non-empty id. Without a
                                // transaction this immediately persists the document id and any
                                // invite id.
                                await dbcon.SaveChangesAsync();
                            }
                            else
                            {
                                objModel.Massage = "No synchronization document Id was found";
                            }

                        }
                        else
                        {
                            objModel.Massage = "Could not sync document to signNow";
                        }
                    }
                }
            }
            return objModel;
        }


        /// <summary>
        /// Records a client-portal payment covering the whole order behind an invoice. The amount
        /// paid is not read from the model. It is the sum of PriceCharged over all service requests
        /// of the order, and that sum sets the invoice, collection and recurring-plan totals. All
        /// writes share one serializable transaction that is committed at the end.
        /// </summary>
        public async Task<AddPaymentViewModel> AddPayment(AddPaymentViewModel objModel)
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                // Stays 0 when the order is missing or has no service requests. A collection row,
                // if present, is still updated with that zero below.
                double TotalCollected = 0;
                var getInvoiceInfo = await dbcon.InvoiceInfos.FirstOrDefaultAsync(_ => _.Id == objModel.PaymentHistoryInfo.InvoiceId);
                if (getInvoiceInfo != null)
                {
                    var getOrderInfo = await dbcon.Orders.FirstOrDefaultAsync(_ => _.Id == getInvoiceInfo.OrderId);

                    if (getOrderInfo != null)
                    {

                        // Each service request of the order gets one PaymentHistory row and has
                        // its Status set to 3.
                        var getServiceRequestInfo = await dbcon.ServiceRequests.Where(_ => _.OrderId == getOrderInfo.Id).ToListAsync();
                        var sIds = "";
                        // 1-based counter that feeds InvoiceSubId.
                        var getCount = 0;

                        foreach (var item in getServiceRequestInfo)
                        {
                            ++getCount;
                            // ServicesId.Value throws when a request has no service id, which the
                            // catch turns into a rollback and status 500.
                            PaymentHistory addHistory = new PaymentHistory
                            {
                                Type = "Payment",
                                InvoiceId = getInvoiceInfo.Id,
                                OrderId = getOrderInfo.Id,
                                ServiceId = item.ServicesId.Value,
                                PayAmount = item.PriceCharged.ToString(),
                            };

                            // PriceCharged is turned into a string for PayAmount and parsed back
                            // to double for the running total. For example, prices 100 and 50 give
                            // TotalCollected 150.
                            TotalCollected += Convert.ToDouble(addHistory.PayAmount);



                            // Only PaymentType 5 is stored as 5 with reference text Paypal. Any
                            // other value is stored as 3 with Credit Card.
                            if (objModel.PaymentHistoryInfo.PaymentType == 5)
                            {
                                addHistory.PaymentType = 5;
                                addHistory.ReferenceNo = "Paypal";
                            }
                            else
                            {
                                addHistory.PaymentType = 3;
                                addHistory.ReferenceNo = "Credit Card";
                            }



                            // The remaining fields are copied unchanged from the request onto
                            // every row.
                            addHistory.CheckNumber = objModel.PaymentHistoryInfo.CheckNumber;
                            addHistory.AuthorizationId = objModel.PaymentHistoryInfo.AuthorizationId;
                            addHistory.Date = objModel.PaymentHistoryInfo.Date;
                            addHistory.Note = objModel.PaymentHistoryInfo.Note;
                            addHistory.IsCancel = objModel.PaymentHistoryInfo.IsCancel;
                            addHistory.CardNumber = objModel.PaymentHistoryInfo.CardNumber;
                            addHistory.CardType = objModel.PaymentHistoryInfo.CardType;
                            addHistory.CardHolderName = objModel.PaymentHistoryInfo.CardHolderName;
                            addHistory.CreatedBy = objModel.PaymentHistoryInfo.CreatedBy;

                            // PaymentAgainstLate is no only when the order's LateStatus is 0. Any
                            // other value gives yes.
                            if (getOrderInfo.LateStatus == 0)
                            {
                                addHistory.PaymentAgainstLate = "no";
                            }
                            else
                            {
                                addHistory.PaymentAgainstLate = "yes";
                            }

                            addHistory.PayFrom = "Client Portal";
                            addHistory.PaymentFromEmail = 0;
                            addHistory.CancelledBy = objModel.PaymentHistoryInfo.CancelledBy;
                            // For invoice 10 the rows get sub ids 10-1, 10-2 and so on, in the
                            // order the service requests were read.
                            addHistory.InvoiceSubId = $"{addHistory.InvoiceId}-{getCount}";
                            // CancelledDate takes the payment date from the request.
                            addHistory.CancelledDate = objModel.PaymentHistoryInfo.Date;

                            dbcon.PaymentHistorys.Add(addHistory);

                            // Builds a list with a trailing separator. For example, services 5 and
                            // 7 give "5, 7, ".
                            sIds = sIds + addHistory.ServiceId.ToString() + ", ";

                            // The Status change on each service request is written with everything
                            // else when the transaction commits.
                            item.Status = 3;
                            dbcon.ServiceRequests.Update(item);

                        }

                        // For PaymentType 5, a tracking row stores the form details as one text
                        // keyed by a new GUID. With sIds "5, 7, " the text contains
                        // "all_service_ids : 5, 7, all_category_ids : ...", because the trailing
                        // separator runs into the next label.
                        if (objModel.PaymentHistoryInfo.PaymentType == 5)
                        {
                            TempPaypalPaymentTrack addTrackInfo = new TempPaypalPaymentTrack
                            {
                                RandomNo = Guid.NewGuid().ToString(),
                                FormDetails = $"payment_date : {objModel.PaymentHistoryInfo.Date}, payment_type : {objModel.PaymentHistoryInfo.PaymentType}," +
                                              $" payment_amount : {TotalCollected}, payment_note: {objModel.PaymentHistoryInfo.Note}," +
                                              $" coupon_code : {objModel.CouponInfo?.CouponCode}, invoice_id : {objModel.PaymentHistoryInfo.InvoiceId}," +
                                              $" service_id : all, order_id : all, due_amount : 0, all_service_ids : {sIds}all_category_ids : {getOrderInfo.CategoryId}, is_coupon_applied : {objModel.IsCouponApplied}"
                            };
                            dbcon.TempPaypalPaymentTracks.Add(addTrackInfo);
                        }

                    }

                    // Totals are applied only when a Collections row exists for the invoice.
                    // Otherwise invoice, collection and plan stay untouched, while the payment
                    // rows are still added.
                    var getCollectionInfo = await dbcon.Collections.FirstOrDefaultAsync(_ => _.InvoiceId == objModel.PaymentHistoryInfo.InvoiceId);
                    if (getCollectionInfo != null)
                    {
                        // Recurring plans are updated only when IsRecurrence is exactly y.
                        if (getInvoiceInfo.IsRecurrence == "y")
                        {
                            var getRecurringPlan = await dbcon.InvoiceRecurringPlans.FirstOrDefaultAsync(_ => _.InvoiceId == getInvoiceInfo.Id);
                            if (getRecurringPlan != null)
                            {
                                // The plan's collected amount is replaced by this total, not added
                                // to. For example, TotalAmount 300 with TotalCollected 150 gives
                                // PastDueAmount 150 and PaymentStatus 2. A total of 300 gives 0
                                // and PaymentStatus 3.
                                getRecurringPlan.AmountCollected = (decimal)TotalCollected;
                                getRecurringPlan.PastDueAmount = getRecurringPlan.TotalAmount - getRecurringPlan.AmountCollected;

                                if (getRecurringPlan.PastDueAmount == 0.0M)
                                {
                                    getRecurringPlan.PaymentStatus = (sbyte)3;
                                }
                                else
                                {
                                    getRecurringPlan.PaymentStatus = (sbyte)2;
                                }

                                dbcon.InvoiceRecurringPlans.Update(getRecurringPlan);
                            }
                        }

                        // ActualTotalPrice is overwritten with this total. PaymentStatus is 3 only
                        // when it equals TotalAmount, else 2. For example, TotalAmount 150 with
                        // 150 collected gives 3, and with 120 collected gives 2. Decimal
                        // comparison treats 150.00 and 150 as equal.
                        getInvoiceInfo.ActualTotalPrice = (decimal)TotalCollected;
                        if (Convert.ToDecimal(getInvoiceInfo.TotalAmount) == getInvoiceInfo.ActualTotalPrice)
                        {
                            getInvoiceInfo.PaymentStatus = (sbyte)3;
                        }
                        else
                        {
                            getInvoiceInfo.PaymentStatus = (sbyte)2;
                        }

                        // Status mirrors PaymentStatus: 3 when it is 3, otherwise 2.
                        if (getInvoiceInfo.PaymentStatus == 3)
                        {
                            getInvoiceInfo.Status = (sbyte)3;
                        }
                        else
                        {
                            getInvoiceInfo.Status = (sbyte)2;
                        }

                        dbcon.InvoiceInfos.Update(getInvoiceInfo);

                        // The collection row copies both statuses from the invoice and uses
                        // ActualTotalPrice for both its price and its collected amount.
                        getCollectionInfo.PaymentStatus = getInvoiceInfo.PaymentStatus;
                        getCollectionInfo.Status = getInvoiceInfo.Status;
                        getCollectionInfo.ActualTotalPrice = getInvoiceInfo.ActualTotalPrice;
                        getCollectionInfo.AmountCollected = getInvoiceInfo.ActualTotalPrice;

                        dbcon.Collections.Update(getCollectionInfo);
                    }

                    // The action block runs only when the invoice's client has a guest-user row,
                    // that row's staff member exists and the staff member has an office link. Any
                    // missing link skips it without a message.
                    var getClient = await dbcon.GuestUserLists.FirstOrDefaultAsync(_ => _.ClientId == getInvoiceInfo.ClientId);

                    //add action for office staff
                    if (getClient != null)
                    {
                        var getStaff = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == getClient.StaffId);
                        if (getStaff != null)
                        {
                            var getOfficeStaff = await dbcon.OfficeStaffs.FirstOrDefaultAsync(_ => _.StaffId == getStaff.Id);
                            if (getOfficeStaff != null)
                            {
                                // ActionStaffModel names the payment creator, CreatedBy cast to
                                // uint, as the staff to attach. The client list model starts
                                // empty, so its values fall back to the client row below.
                                RequetViewModel newRequest = new RequetViewModel
                                {
                                    ActionClientListModel = new ActionClientList(),
                                    ActionNoteListModel = new List<ActionNote>(),
                                    ActionStaffModel = new ActionStaff
                                    {
                                        StaffId = (uint)objModel.PaymentHistoryInfo.CreatedBy
                                    }
                                };

                                // Template action whose subject and message name the staff member
                                // and the invoice. It has fixed Priority 3, Department 3, Office
                                // 17, IsAll 1 and Status 2, and a DateOnly.MinValue due date.
                                var addAction = new Briletro.Data.Models.Action
                                {
                                    CreatedOffice = getOfficeStaff.OfficeId,
                                    AssignTo = 0,
                                    ClientId = getClient.Client,
                                    Subject = $"New Payment has been placed",
                                    Message = $"{getStaff.FirstName} {getStaff.LastName} has added a payment on invoice {getInvoiceInfo.Id}",
                                    Priority = 3,
                                    Department = 3,
                                    Office = 17,
                                    IsAll = 1,
                                    Status = 2,
                                    AddedByUser = (uint)getStaff.Id,
                                    DueDate = DateOnly.MinValue,
                                    IsCreatedFromAction = "y",
                                    ClientIdForGuest = getClient.Client,
                                    AssignWhom = "Staff"
                                };
                                newRequest.ActionModel = addAction;

                                // Re-reads the guest-user row, requiring both the same client id
                                // and a staff id equal to the action's AddedByUser. getClient is
                                // replaced, so a miss skips action creation.
                                getClient = await dbcon.GuestUserLists.FirstOrDefaultAsync(x => x.StaffId == newRequest.ActionModel.AddedByUser && x.ClientId == getClient.ClientId);

                                if (getClient != null)
                                {
                                    // Copies the template into the stored action and fills
                                    // defaults: Category 0 and ClientId from the client row when
                                    // null, IsCreatedFromAction n and AssignWhom staff when null.
                                    // CreationDate is the current local time, because ActionTime
                                    // is never set on newRequest.
                                    Briletro.Data.Models.Action newAction = new Briletro.Data.Models.Action
                                    {
                                        OfficeId = (newRequest.ActionModel.OfficeId == 0) ? 0 : newRequest.ActionModel.OfficeId,
                                        Category = newRequest.ActionModel.Category == null ? "0" : newRequest.ActionModel.Category,
                                        CreatedOffice = newRequest.ActionModel.CreatedOffice,
                                        CreatedDepartment = (newRequest.ActionModel.CreatedDepartment == 0) ? 0 : newRequest.ActionModel.CreatedDepartment,
                                        AssignTo = newRequest.ActionModel.AssignTo,
                                        Department = (newRequest.ActionModel.Department == 0) ? 0 : newRequest.ActionModel.Department,
                                        Office = (newRequest.ActionModel.Office == 0) ? 0 : newRequest.ActionModel.Office,
                                        ClientId = (newRequest.ActionModel.ClientId != null) ? newRequest.ActionModel.ClientId : getClient.Client,
                                        Subject = newRequest.ActionModel.Subject,
                                        Message = newRequest.ActionModel.Message,
                                        CreationDate = (newRequest.ActionTime != null) ? (DateTime)newRequest.ActionTime : DateTime.Now,
                                        StartDate = DateOnly.MinValue,
                                        CompleteDate = DateOnly.MinValue,
                                        Priority = newRequest.ActionModel.Priority,
                                        Status = newRequest.ActionModel.Status,
                                        AddedByUser = newRequest.ActionModel.AddedByUser,
                                        DueDate = newRequest.ActionModel.DueDate,
                                        MyTask = (newRequest.ActionModel.MyTask == 0) ? (sbyte)0 : newRequest.ActionModel.MyTask,
                                        IsAll = (newRequest.ActionModel.IsAll == 0) ? (sbyte)0 : newRequest.ActionModel.IsAll,
                                        IsCreatedFromAction = newRequest.ActionModel.IsCreatedFromAction ?? "n",
                                        ClientIdForGuest = (newRequest.ActionModel.ClientIdForGuest != null) ? newRequest.ActionModel.ClientIdForGuest : getClient.ClientId.ToString(),
                                        AssignWhom = newRequest.ActionModel.AssignWhom ?? "staff"
                                    };

                                    dbcon.Actions.Add(newAction);

                                    // Saves now so the database assigns newAction.Id, which the
                                    // client-list and staff link rows below need. This save runs
                                    // inside the open transaction and also flushes the payment
                                    // rows added earlier.
                                    await dbcon.SaveChangesAsync();

                                    // ClientType stays 0 and ClientListId falls back to the guest
                                    // row's ClientId, because the client list model was created
                                    // empty.
                                    ActionClientList newActionClient = new ActionClientList
                                    {
                                        ActionId = (int)newAction.Id,
                                        ClientType = (newRequest.ActionClientListModel.ClientType == 0) ? 0 : newRequest.ActionClientListModel.ClientType,
                                        ClientListId = (newRequest.ActionClientListModel.ClientListId == 0) ? Convert.ToInt32(getClient.ClientId) : newRequest.ActionClientListModel.ClientListId,
                                        ClientId = (newRequest.ActionClientListModel.ClientId != null) ? newRequest.ActionClientListModel.ClientId : getClient.Client
                                    };
                                    dbcon.ActionClientLists.Add(newActionClient);



                                    // Links the new action to the payment creator's staff id,
                                    // which was set on newRequest.
                                    ActionStaff newActionStaff = new ActionStaff
                                    {
                                        ActionId = newAction.Id,
                                        StaffId = newRequest.ActionStaffModel.StaffId
                                    };
                                    dbcon.ActionStaffs.Add(newActionStaff);
                                }
                            }
                        }

                    }
                    // Writes the remaining changes and commits everything as one unit. A failure
                    // in either step ends in the catch.
                    await dbcon.SaveChangesAsync();
                    await Transaction.CommitAsync();
                    objModel.Massage = "Payment Done";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = (int)HttpStatusCode.OK;
                }
                else
                {
                    // A missing invoice rolls back and reports 404 while FailureStatus stays
                    // false.
                    objModel.FailureStatus = false;
                    await Transaction.RollbackAsync();
                    objModel.Massage = "No Invoice Found";
                    objModel.StatusCode = (int)HttpStatusCode.NotFound;
                }

            }
            catch (Exception ex)
            {
                // Undoes every payment, status and action row added in this call.
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }
            return objModel;
        }

        /// <summary>
        /// Uses the first entry of CouponListInfo as the filter and replaces the whole list with
        /// the coupons matching its BrandName and Office. A null or empty list makes the [0] access
        /// throw, which the catch reports as 500.
        /// </summary>
        public async Task<CouponListViewModel> GetCoupons(CouponListViewModel objModel)
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                var getRecords = await dbcon.Coupons.Where(_ => _.BrandName == objModel.CouponListInfo[0].BrandName && _.Office == objModel.CouponListInfo[0].Office).ToListAsync();

                // No match returns 404 with FailureStatus false and leaves the caller's list in
                // place.
                if (getRecords.Any())
                {
                    objModel.CouponListInfo = getRecords;
                    objModel.Massage = "Coupon List Data Fetched";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = (int)HttpStatusCode.OK;
                }
                else
                {
                    objModel.FailureStatus = false;
                    objModel.Massage = "Data Not Found";
                    objModel.StatusCode = (int)HttpStatusCode.NotFound;
                }
            }
            catch (Exception ex)
            {
                // Only reads happen in this transaction, so the rollback releases locks and
                // nothing else.
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }
            return objModel;
        }

        /// <summary>
        /// Returns every PaymentTypes row. An empty table gives 404 with FailureStatus false.
        /// </summary>
        public async Task<PaymentTypeListViewModel> GetPaymentType(PaymentTypeListViewModel objModel)
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                var getRecords = await dbcon.PaymentTypes.ToListAsync();

                if (getRecords.Any())
                {
                    objModel.PaymentTypeListInfo = getRecords;
                    objModel.Massage = "Payment Type List Data Fetched";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = (int)HttpStatusCode.OK;
                }
                else
                {
                    objModel.FailureStatus = false;
                    objModel.Massage = "Data Not Found";
                    objModel.StatusCode = (int)HttpStatusCode.NotFound;
                }
            }
            catch (Exception ex)
            {
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }
            return objModel;
        }

        /// <summary>
        /// Creates a PayPal checkout order for the model's amount and invoice and stores the
        /// deserialized response in PaymentLinks. It first obtains an access token, and creates the
        /// order only when the token parsed and the client id has an office link. It reports 200
        /// whenever no exception occurs, so PaymentLinks can be unset on a 200 result.
        /// </summary>
        public async Task<ClientPaymentStatusViewModel> PaymentStatus(ClientPaymentStatusViewModel objModel)
        {
            using var Transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                PaypalToken newToken = new PaypalToken();

                //paypal values
                IConfigurationSection PaypalInfo = configuration.GetSection("Paypal");
                // Credentials and URLs come from the Paypal configuration section. A missing key
                // yields a null string.
                string PaypalClientID = PaypalInfo["ClientId"];
                string PaypalSecretKey = PaypalInfo["ClientSecret"];
                string TokenUrl = PaypalInfo["SandTokenUrl"];
                string sandOrderCreateURL = PaypalInfo["SandCreateOrderURL"];

                // ServicePointManager.SecurityProtocol is a process-wide static setting, so this
                // affects other code in the process that relies on it.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                HttpClient client = new HttpClient();
                using (client)
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en-US"));

                    // ... Add a Basic Authentication Header.
                    byte[] credentialBytes = Encoding.UTF8.GetBytes(PaypalClientID + ":" + PaypalSecretKey);
                    // Basic authentication over the UTF-8 bytes of the client id and secret joined
                    // by a colon, Base64-encoded. For example, id A and secret B encode the text
                    // A:B.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(credentialBytes));

                    var formFields = new List<KeyValuePair<string, string>>();
                    // Client-credentials grant, sent as a form-urlencoded body.
                    formFields.Add(new KeyValuePair<string, string>("grant_type", "client_credentials"));

                    //... Use the client to get the response.
                    HttpResponseMessage response = await client.PostAsync(TokenUrl, new FormUrlEncodedContent(formFields));

                    //...Read the string.
                    var result = await response.Content.ReadAsStringAsync();

                    // The body is deserialized whatever the status code. A body that is not JSON
                    // throws into the catch, and an empty body gives null, which skips order
                    // creation.
                    newToken = JsonConvert.DeserializeObject<PaypalToken>(result);
                }

                //create Paypal Link if Token Generated
                if (newToken != null)
                {
                    var getClientInfo = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == objModel.ClientId);

                    // Looks up the office link by the model's ClientId used as a StaffId. Without
                    // one, no order is created.
                    var getOfficeCon = await dbcon.OfficeStaffs.FirstOrDefaultAsync(_ => _.StaffId == objModel.ClientId);

                    if (getOfficeCon != null)
                    {
                        var getInfo = await dbcon.Offices.FirstOrDefaultAsync(_ => _.Id == getOfficeCon.OfficeId);

                        // A new client replaces the one disposed above and carries the bearer
                        // token from the token response.
                        using (client = new HttpClient())
                        {
                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en-US"));

                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", newToken.Access_token);

                            // CAPTURE intent with a single USD purchase unit. The amount is
                            // formatted with two decimals, so 12.5 becomes 12.50, and ReferenceId
                            // is the invoice id as text.
                            OrderRequest orderRequest = new OrderRequest()
                            {
                                CheckoutPaymentIntent = "CAPTURE",
                                ApplicationContext = new ApplicationContext
                                {
                                    BrandName = "Briletro"
                                },
                                PurchaseUnits = new List<PurchaseUnitRequest>()
                                    {
                                        new PurchaseUnitRequest()
                                        {
                                            AmountWithBreakdown = new AmountWithBreakdown()
                                            {
                                                CurrencyCode = "USD",
                                                Value = objModel.PaymentAmount.ToString("0.00")
                                            },
                                            ReferenceId = $"{objModel.InvoiceId}"
                                        }
                                    }
                            };

                            // The serialized order is posted to the configured create-order URL.
                            string json = JsonConvert.SerializeObject(orderRequest);

                            //... Use the client to get the response.
                            var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                            HttpResponseMessage response = await client.PostAsync(sandOrderCreateURL, stringContent);

                            //...Read the string.
                            var result = await response.Content.ReadAsStringAsync();

                            //Paypal Payment Link
                            var getPaymentLink = JsonConvert.DeserializeObject<PaymentLink>(result);

                            // The response is mapped into PaymentLink without a status check, so
                            // error bodies are deserialized the same way.
                            objModel.PaymentLinks = getPaymentLink;
                        }
                    }
                }

                // These success fields are set whenever no exception occurred, including when no
                // token or office link was found.
                objModel.Massage = "Payment Type List Data Fetched";
                objModel.FailureStatus = false;
                objModel.StatusCode = (int)HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                // Only reads happen in this transaction, so rolling back changes no data. The
                // PayPal order, if created, remains.
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }
            return objModel;
        }


    }
}
