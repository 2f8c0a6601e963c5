/*
 * Sends email by two routes: SMTP through MailKit, with host, port and credentials read from
 * configuration, or the SendGrid web API, with a key decrypted from configuration. The SendGrid
 * path also stores each response's status, body, headers and error messages as a TempEmailResponse
 * row.
 */
using Briletro.Data.Contexts;
using Briletro.Data.Models;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Configuration;
using MimeKit;
using MimeKit.Text;
using SendGrid.Helpers.Mail;
using SendGrid;
using System.Text.Json;

namespace Briletro.Repo.HelperModels.EmailHelper
{
    public class Email
    {
        public string? FromEmail { get; set; }
        public string? SenderName { get; set; }
        public string? ToEmail { get; set; }
        public string? ReceiverName { get; set; }
        public string? Subject { get; set; }
        public string? MsgBody { get; set; }
    }
    public class MailRepository : IMailRepository
    {
        private readonly IConfiguration config;
        private readonly DataContext dbcon;
        public MailRepository(IConfiguration config, DataContext dbcon)
        {
            this.config = config;
            this.dbcon = dbcon;
        }

        public string SendEmail(Email objModel)
        {
            var emailRequest = new MimeMessage();
            // The sender is always the configured EmailUsername account rather than
            // objModel.FromEmail, because that same account authenticates below.
            emailRequest.From.Add(MailboxAddress.Parse(config.GetSection("EmailUsername").Value));
            emailRequest.To.Add(MailboxAddress.Parse(objModel.ToEmail));
            emailRequest.Subject = objModel.Subject;
            emailRequest.Body = new TextPart(TextFormat.Html) { Text = objModel.MsgBody };

            //Send Email
            using var smtp = new SmtpClient();
            // The port must parse as an integer, and StartTls upgrades the plain connection before
            // credentials are sent. Connection, authentication or send failures throw out of this
            // method, so reaching the return means the server accepted the message.
            smtp.Connect(config.GetSection("EmailHost").Value, int.Parse(config.GetSection("EmailHostPort").Value), SecureSocketOptions.StartTls);
            smtp.Authenticate(config.GetSection("EmailUsername").Value, config.GetSection("EmailPassword").Value);
            smtp.Send(emailRequest);
            smtp.Disconnect(true);

            return "ok";
        }

        public async Task<string> Execute(Email objModel)
        {
            // The configured API key is stored encrypted and is decrypted before use.
            var client = new SendGridClient(Encrypter.Decrypt(config.GetSection("EmailAPI").Value));
            var fromEmail = new EmailAddress(objModel.FromEmail, objModel.SenderName);
            var toEmail = new EmailAddress(objModel.ToEmail, objModel.ReceiverName);
            // The fixed sentence becomes the plain-text part and MsgBody becomes the HTML part.
            var msg = MailHelper.CreateSingleEmail(fromEmail, toEmail, objModel.Subject, "A new lead has been received.", objModel.MsgBody);
            var response = await client.SendEmailAsync(msg);

            string? detailedError = null;
            // SendGrid error bodies hold an errors array of objects with message fields, which are
            // joined with " | ", so two errors "a" and "b" give "a | b". A body that is not such
            // JSON lands in the catch.
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(await response.Body.ReadAsStringAsync());
                if (doc.RootElement.TryGetProperty("errors", out var errors) && errors.ValueKind == JsonValueKind.Array)
                {
                    var messages = errors.EnumerateArray().Select(e => e.GetProperty("message").GetString()).ToArray();
                    detailedError = string.Join(" | ", messages);
                }
            }
            catch { detailedError = "Unable to parse error details"; }
            var newResponse = new TempEmailResponse
            {
                EmailResponse = response.StatusCode.ToString(),
                EmailResponse2 = await response.Body.ReadAsStringAsync(),
                EmailResponse3 = string.Join("\n", response.Headers.Select(h => $"{h.Key}: {string.Join(",", h.Value)}")),
                EmailError = $"To: {objModel.ToEmail}\n" +
                $"Status: {response.StatusCode}\n" +
                $"IsSuccess: {response.IsSuccessStatusCode}\n" +
                $"Massage Body: {objModel.MsgBody}\n",
                EmailResponse4 = detailedError ?? "No error message"
            };
            await dbcon.TempEmailResponses.AddAsync(newResponse);
            await dbcon.SaveChangesAsync();

            // Returns the text "True" or "False" rather than a bool, and the log row is saved
            // either way.
            return response.IsSuccessStatusCode.ToString();
        }
    }
}
