/*
 * Covers web leads, chat transcripts, staff requests, SOS messages, contact mail, SignNow token
 * refresh and both mail paths. Results are checked through database rows read with app.Db and
 * through the mail, drive and smtp files written under standIn.State. Lead builds the chat webhook
 * payload that AddLead reads, and SeedBrands adds three brands once per shared database. Mails
 * collects every recorded mail with a given subject, Folder creates a client folder in
 * placeholder-library, and AddStaff saves a staff row so its generated Id can be used. All tests
 * in the class share one AppFixture, so each test picks out its own rows by unique emails,
 * subjects or ids.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Briletro.Data.Models;
using Briletro.Repo.HelperModels.EmailHelper;
using Briletro.Repo.HelperModels.SignInHelpers;
using Briletro.Repo.RequestRepositories;
using Briletro.Repo.StaffRepositories;
using Briletro.Repo.ViewModels;
using Briletro.Repo.WebRepositories;
using Microsoft.EntityFrameworkCore;
using Chat = Briletro.Repo.ViewModels.WebAPIModels.WebhooksModel.UserChatResponseViewModel;
using Action = Briletro.Data.Models.Action;

namespace Briletro.Tests;

[Collection("StandIns")]
public class OutsideWebStaffTests : IClassFixture<AppFixture>
{
    private readonly AppFixture app;
    private readonly StandInFixture standIn;
    public OutsideWebStaffTests(AppFixture app, StandInFixture standIn) => (this.app, this.standIn) = (app, standIn);

    /// <summary>
    /// Builds a payload with the fixed chat id 7. The email becomes data.email, and last_url is the
    /// page the lead came from, which AddLead reads for brand, category, language and source.
    /// </summary>
    private static Chat Lead(string url, string email, params (string name, string value)[] attributes) => new()
    {
        data = new Chat.DataDetails
        {
            id = 7, email = email, last_url = url,
            user_attributes = attributes.Select(a => new Chat.UserAttribute { name = a.name, value = a.value }).ToList()
        }
    };

    private Task<Chat> AddLead(Chat payload) => app.With<IWebRepository, Chat>(r => r.AddLead(payload));

    /// <summary>
    /// The Any check stops the fixed Ids 1 to 3 from being added twice, since several tests call
    /// this against the same database.
    /// </summary>
    private Task SeedBrands() => app.Db(async db =>
    {
        if (!await db.Brands.AnyAsync())
            db.Brands.AddRange(new Brand { Id = 1, Name = "Veltador", Status = true }, new Brand { Id = 2, Name = "Contador", Status = true },
                new Brand { Id = 3, Name = "Caldetia", Status = true });
    });

    /// <summary>
    /// Mail files from all tests accumulate in one folder, so matching the first personalization's
    /// subject picks out this test's mails.
    /// </summary>
    private List<JsonNode> Mails(string subject) =>
        Directory.GetFiles(Path.Combine(standIn.State, "mail")).Select(f => JsonNode.Parse(File.ReadAllText(f))).Where(m => (string)m["personalizations"][0]["subject"] == subject).ToList();

    /// <summary>
    /// Returns the address of the first recipient in the first personalization.
    /// </summary>
    private static string To(JsonNode mail) => (string)mail["personalizations"][0]["to"][0]["email"];

    /// <summary>
    /// Creates a folder under the drive library placeholder-library, where the request and SOS
    /// uploads in these tests land.
    /// </summary>
    private string Folder(string path) => Directory.CreateDirectory(Path.Combine(standIn.State, "drive", "placeholder-library", path)).FullName;

    private async Task<Staff> AddStaff(Staff staff)
    {
        // Saving inside app.Db fills in staff.Id, which callers then read from the returned
        // object.
        await app.Db(async db => db.Staff.Add(staff));
        return staff;
    }

    [Fact]
    public async Task AddLead_stores_franchise_lead_notifies_brand_and_admin_staff_and_mails_them()
    {
        await SeedBrands();
        var office = new Office { Name = "CALDETIA", BrandId = 3 };
        // Brand 3 matches the office, and role 1 with type 2 makes this staff a recipient of both
        // the notification and the mail.
        var a = new Staff { User = "a@staff.example", FirstName = "Al", LastName = "One", BrandId = "3", Role = 1, Type = "2", Status = 1, IsDelete = "n" };
        // Same profile as above, but the setting added below turns off Office Lead mail for this
        // staff, who still gets a notification.
        var optedOut = new Staff { User = "b@staff.example", BrandId = "3", Role = 1, Type = "2", Status = 1, IsDelete = "n" };
        // An admin with role 0 and type 1 on another brand is still notified and mailed.
        var admin = new Staff { User = "c@staff.example", FirstName = "Cy", LastName = "Admin", BrandId = "1", Role = 0, Type = "1", Status = 1, IsDelete = "n" };
        // A staff of type 4 gets neither a notification nor a mail.
        var left = new Staff { User = "d@staff.example", BrandId = "3", Role = 1, Type = "4", Status = 1, IsDelete = "n" };
        await app.Db(async db => db.AddRange(office, a, optedOut, admin, left));
        // Added in a second app.Db call because it needs optedOut.Id, which exists only after the
        // first save.
        await app.Db(async db => db.BriletroNotificationSettings.Add(new BriletroNotificationSetting { StaffId = optedOut.Id, Section = "Office Lead", EmailSettings = "0" }));

        // The Name attribute has a double space: its first word becomes FirstName and the
        // remaining words become LastName. The /es/ path gives language 2, Spanish.
        var result = await AddLead(Lead("https://www.caldetia.com/es/franchise", "ana@lead.example",
            ("Name", "Ana  Maria Silva"), ("Phone Number", "555-0100"), ("Email", "ana@attr.example")));
        Assert.Equal((200, false, "Lead Successfully Added"), (result.StatusCode, result.FailureStatus, result.Massage));

        await app.Db(async db =>
        {
            // The lead keeps data.email rather than the Email attribute; the attribute only
            // appears in the mail body.
            var lead = await db.LeadManagements.SingleAsync(l => l.Email == "ana@lead.example");
            // City is the office name and Office is the office id as a string. Category 16 and
            // type 3 mark a franchise lead.
            Assert.Equal(("CALDETIA", 3, 16, "franchise", 3, office.Id.ToString()), (lead.City, lead.BrandId, lead.CategoryId, lead.LeadFor, lead.Type, lead.Office));
            Assert.Equal(("Ana", "Maria Silva", "555-0100", "2", "Spanish", 0), (lead.FirstName, lead.LastName, lead.Phone1, lead.Language, lead.LanguageName, lead.Status));
            var notes = await db.GeneralNotifications.Where(n => n.ReferenceId == lead.Id).ToListAsync();
            // The notified staff are a, optedOut and admin; the type 4 staff is absent.
            Assert.Equal(new int?[] { a.Id, optedOut.Id, admin.Id }.Order(), notes.Select(n => n.UserId).Order());
            Assert.All(notes, n => Assert.Equal(($"OFFICE-LEAD(#{lead.Id})", "office_lead"), (n.NotificationText, n.Reference)));
            Assert.Equal(1, await db.LeadInteractions.CountAsync(i => i.LeadId == lead.Id && i.Type == "automatic"));

            var mails = Mails("Notification: New Office Lead Received - Ana  Maria Silva");
            // Mail goes to a and admin, plus the office-leads channel address; optedOut gets no
            // mail.
            Assert.Equal(new[] { "a@staff.example", "c@staff.example", "office-leads@channel.example" }, mails.Select(To).Order());
            var html = (string)mails.Single(m => To(m) == "a@staff.example")["content"][1]["value"];
            Assert.Contains("Al One", html);
            Assert.Contains("ana@attr.example", html, StringComparison.OrdinalIgnoreCase);
            Assert.Contains($"/lead_management/home/view/{lead.Id}/franchise", html);
            // Each of the three sends is logged in TempEmailResponses with the lead name in
            // EmailError and the response Accepted.
            Assert.Equal(3, await db.TempEmailResponses.CountAsync(t => t.EmailError.Contains("Ana  Maria Silva") && t.EmailResponse == "Accepted"));
        });
    }

    [Fact]
    public async Task AddLead_sets_brand_category_and_lead_source_from_page_url()
    {
        await SeedBrands();
        // Each row gives a page URL and the expected city, brand, category, lead type, lead source
        // and language. For example, the fourth row's /es-es/ path and ref=facebook give language
        // 2, source 23 and brand 2. An unmatched host falls back to city Unknown and brand 1.
        var cases = new (string url, string city, int brand, int category, int type, int source, string language)[]
        {
            ("https://caldetia.com/franchise", "CALDETIA", 3, 16, 3, 17, "1"),
            ("https://caldetia.com/Office-plan?gclid=1", "CALDETIA", 3, 0, 1, 17, "1"),
            ("https://www.contadormiami.com/pt/new-franchise", "Contador Miami", 2, 16, 3, 1, "3"),
            ("https://bookkeepersmiami.com/es-es/?ref=facebook", "BOOKKEEPERS MIAMI", 2, 0, 1, 23, "2"),
            ("https://luxxaccounting.com/?from=instagram", "Partner Office East", 3, 0, 1, 22, "1"),
            ("https://elsewhere.example/fr/youtube", "Unknown", 1, 0, 1, 25, "1"),
        };
        for (var i = 0; i < cases.Length; i++)
            Assert.Equal(200, (await AddLead(Lead(cases[i].url, $"rule{i}@lead.example"))).StatusCode);
        // A URL without a scheme fails with 500 and the failure flag set.
        var bad = await AddLead(Lead("www.caldetia.com/franchise", "bad@lead.example"));
        Assert.Equal((500, true), (bad.StatusCode, bad.FailureStatus));

        await app.Db(async db =>
        {
            var leads = await db.LeadManagements.Where(l => l.Email.StartsWith("rule") || l.Email == "bad@lead.example").OrderBy(l => l.Id).ToListAsync();
            Assert.Equal(cases.Select(c => (c.url, c.city, c.brand, (int?)c.category, c.type, c.source, c.language)),
                leads.Select(l => (l.Website, l.City, l.BrandId, l.CategoryId, l.Type, l.LeadSource, l.Language)));
        });
    }

    [Fact]
    public async Task AddLead_notifies_and_mails_the_web_member_staff_and_group_inbox_of_a_client_leads_office()
    {
        await SeedBrands();
        // WebGroupEmail is the office's group inbox, and OfficeId 4107 is the number shown in the
        // mail.
        var office = new Office { Name = "Veltador Kissimmee", BrandId = 1, OfficeId = 4107, WebGroupEmail = "kissimmee@office.example" };
        var listed = new Staff { User = "listed@staff.example", FirstName = "Li", LastName = "Sted", Type = "2", Status = 1, IsDelete = "n" };
        // This staff is linked only through OfficeStaff and gets no notification or mail.
        var officeOnly = new Staff { User = "office@staff.example", Type = "2", Status = 1, IsDelete = "n" };
        await app.Db(async db => db.AddRange(office, listed, officeOnly));
        // WebMember.StaffIds holds ids as text, here only listed.Id.
        await app.Db(async db => db.AddRange(new OfficeStaff { OfficeId = office.Id, StaffId = officeOnly.Id }, new WebMember { OfficeId = office.Id, StaffIds = $"{listed.Id}" }));

        // data.email is null, so the lead's email comes from the Email attribute. The host and
        // contact path resolve to the office above as a client lead.
        Assert.Equal(200, (await AddLead(Lead("https://kissimmee.veltador.com/en-us/contact?gclid=abc", null, ("Name", "Kim Client"), ("Email", "kim@lead.example")))).StatusCode);
        await app.Db(async db =>
        {
            var lead = await db.LeadManagements.SingleAsync(l => l.Email == "kim@lead.example");
            Assert.Equal((1, 1, office.Id.ToString()), (lead.Type, lead.BrandId, lead.Office));
            var note = await db.GeneralNotifications.SingleAsync(n => n.ReferenceId == lead.Id);
            // Only the listed web member is notified.
            Assert.Equal(((int?)listed.Id, $"CLIENT-LEAD(#{lead.Id})", "client_lead"), (note.UserId, note.NotificationText, note.Reference));
        });
        var mails = Mails("Notification: New Client Lead Received - Kim Client");
        // Mails go to the office group inbox and to the listed member.
        Assert.Equal(new[] { "kissimmee@office.example", "listed@staff.example" }, mails.Select(To).Order());
        // The sender is brand 1's address.
        Assert.All(mails, m => Assert.Equal("info@brand-one.example", (string)m["from"]["email"]));
        Assert.Contains("<td>4107</td>", (string)mails.Single(m => To(m) == "listed@staff.example")["content"][1]["value"]);
    }

    [Fact]
    public async Task AddMassage_stores_every_page_of_the_chat_transcript_on_the_newest_lead()
    {
        // Two leads share the same email; the transcript must land on the later one, the one with
        // the highest Id.
        await app.Db(async db => db.LeadManagements.AddRange(new LeadManagement { Email = "chat@lead.example", LeadName = "Old Lead" },
            new LeadManagement { Email = "chat@lead.example", LeadName = "Ana <Silva>" }));
        using var http = new HttpClient();
        // Messages are posted for chat user 4242 with the same bearer value that the webhook
        // carries as SecretKey.
        http.DefaultRequestHeaders.Authorization = new("Bearer", "secret");
        var messages = new List<object> { new { body = "Hi, how can I help?", sender_type = "operator", sender = new { forename = "Bo", surname = "Staff" } },
            new { body = "The visitor got status message to wait for a reply.", sender_type = "operator" } };
        messages.AddRange(Enumerable.Range(1, 100).Select(i => new { body = $"line {i}", sender_type = "user" }));
        foreach (var m in messages)
            (await http.PostAsJsonAsync("https://api.signalzen.com/external/users/4242/messages", m)).EnsureSuccessStatusCode();

        // A user.closed event for chat user 4242 with the matching SecretKey makes AddMassage read
        // the transcript.
        var closed = new Chat { event_type = "user.closed", SecretKey = "secret", data = new Chat.DataDetails { id = 4242, email = "chat@lead.example" } };
        // Running it twice must still leave a single interaction, as the SingleAsync below
        // requires.
        for (var i = 0; i < 2; i++)
        {
            var result = await app.With<IWebRepository, Chat>(r => r.AddMassage(closed));
            Assert.Equal((200, "Lead Successfully Updated"), (result.StatusCode, result.Massage));
        }

        await app.Db(async db =>
        {
            var lead = await db.LeadManagements.Where(l => l.Email == "chat@lead.example").OrderByDescending(l => l.Id).FirstAsync();
            // CreatedBy holds the chat user id.
            var interaction = await db.LeadInteractions.SingleAsync(i => i.CreatedBy == 4242);
            Assert.Equal(lead.Id, interaction.LeadId);
            var lines = interaction.Message.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(101, lines.Length);
            // Operator lines use the sender's forename and surname and end with type staff.
            Assert.StartsWith("<name>Bo Staff</name><message>Hi, how can I help?</message><time>", lines[0]);
            Assert.EndsWith("<type>staff</type>", lines[0]);
            // User lines take the lead's name, HTML-encoded so that < and > become &lt; and &gt;.
            Assert.StartsWith("<name>Ana &lt;Silva&gt;</name><message>line 100</message>", lines[100]);
            Assert.Equal(Enumerable.Range(1, 100).Select(i => $"line {i}"), lines.Skip(1).Select(l => l.Split("<message>")[1].Split("</message>")[0]));
        });
    }

    [Fact]
    public async Task SubmitRequest_with_file_then_GetRequestById_reads_action_notes_and_file_back()
    {
        // The path is Live/brand/office/client type/client id/folder, matching the upload model
        // fields below.
        var folder = Folder("Live/Caldetia/5/company/C1/Requests");
        var staff = await AddStaff(new Staff { User = "req@staff.example", FirstName = "Rae", LastName = "Q" });
        // Ties the staff to client C1 as a company guest user.
        await app.Db(async db => db.GuestUserLists.Add(new GuestUserList { StaffId = staff.Id, ClientId = 9, Client = "C1", ClientType = "company" }));
        var request = new RequetViewModel
        {
            ActionModel = new Action { AddedByUser = (uint)staff.Id, ClientId = "C1", Subject = "Need a form", Message = "Please", Priority = 2, Office = 5, DueDate = new DateOnly(2030, 1, 2) },
            ActionClientListModel = new ActionClientList { ClientType = 1 },
            ActionStaffModel = new ActionStaff { StaffId = 11 },
            ActionNoteListModel = [new ActionNote { Note = "first" }, new ActionNote { Note = "second" }],
            UploadFileModel = new UploadFile { FileData = [1, 2, 3], FileName = "id card #1.pdf", FileType = "pdf", Brand = "Caldetia", OfficeId = "5", ClientType = "company", ClientId = "C1", SharepointFolderName = "Requests", UserId = staff.Id }
        };
        var submitted = await app.With<IStaffRepository, RequetViewModel>(r => r.SubmitRequest(request));
        Assert.Equal((200, "Submit Request Sent"), (submitted.StatusCode, submitted.Massage));
        // The file keeps its given name, spaces and # included.
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "id card #1.pdf")));

        // Reads the request back by the action id that SubmitRequest filled in.
        var read = await app.With<IStaffRepository, RequetViewModel>(r => r.GetRequestById(new RequetViewModel { ActionModel = new Action { Id = submitted.ActionModel.Id } }));
        Assert.Equal((200, "Need a form", "C1", 11u), (read.StatusCode, read.ActionModel.Subject, read.ActionClientListModel.ClientId, read.ActionStaffModel.StaffId));
        Assert.Equal(new[] { "first", "second" }, read.ActionNoteListModel.Select(n => n.Note));
        // CreationDate and each note's AddedAt are set at save time in local time, and are checked
        // to fall within five minutes of now.
        Assert.All(read.ActionNoteListModel.Select(n => n.AddedAt.Value).Append(read.ActionModel.CreationDate), t => Assert.InRange(t, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5)));
        var file = Assert.Single(read.ActionFileList);
        // The file row points at the action through SectionId and names the uploader by first and
        // last name.
        Assert.Equal(("id card #1.pdf", submitted.ActionModel.Id.ToString(), "Rae Q"), (file.FileModel.FileName, file.FileModel.SectionId, file.FileModel.UploadedByName));
        Assert.True(file.FileData.Status);
        // The file listing comes from the drive folder and holds the one uploaded file.
        Assert.Equal("id card #1.pdf", Assert.Single(file.FileData.DriveItemList).Name);
    }

    [Fact]
    public async Task UploadRequestFile_names_file_by_document_type_avoiding_taken_names_and_fails_without_folder()
    {
        var folder = Folder("Live/Caldetia/5/company/C2/Taxes");
        await app.Db(async db =>
        {
            // With Year 2024, document type W2 and Period Q1 the sequence gives 2024-W2-Q1; the
            // unset description adds nothing.
            db.ManageDocumentTypes.Add(new ManageDocumentType { DocumentType = "W2", VariableSequence = "year,document_type,period,description" });
            // This name is already taken, so the upload becomes 2024-W2-Q1-1. No extension is
            // added, unlike in UploadFiles.
            db.SharepointFileStructureLocalReferences.Add(new SharepointFileStructureLocalReference { FileName = "2024-W2-Q1" });
        });
        UploadFile Upload(string client) => new()
        {
            FileData = [7, 7], FileName = "scan.pdf", FileType = "pdf", Brand = "Caldetia", OfficeId = "5", ClientType = "company", ClientId = client,
            SharepointFolderName = "Taxes", DocumentType = "W2", Year = "2024", Period = "Q1", RequestId = 31
        };
        var uploaded = await app.With<IStaffRepository, UploadFile>(r => r.UploadRequestFile(Upload("C2")));
        Assert.Equal((true, "2024-W2-Q1-1"), (uploaded.IsSuccess, uploaded.FileName));
        Assert.Equal(new byte[] { 7, 7 }, File.ReadAllBytes(Path.Combine(folder, "2024-W2-Q1-1")));
        await app.Db(async db =>
        {
            var row = await db.SharepointFileStructureLocalReferences.SingleAsync(f => f.FileName == "2024-W2-Q1-1");
            // Section Action and a SectionId taken from RequestId 31 tie the row to the request.
            Assert.Equal(("Action", "31", "Taxes", "2024", "Q1"), (row.Section, row.SectionId, row.SharepointFolderName, row.Year, row.Period));
        });

        // Client C404 has no folder, so the upload fails with IsSuccess false.
        var missing = await app.With<IStaffRepository, UploadFile>(r => r.UploadRequestFile(Upload("C404")));
        Assert.Equal((false, "File Upload Failed"), (missing.IsSuccess, missing.ResponseMassage));
    }

    [Fact]
    public async Task AddSOS_stores_message_assigned_staff_and_file()
    {
        // SOS files go to the client's Temporary Folder 1, since the request names no folder.
        var folder = Folder("Live/Caldetia/5/company/C9/Temporary Folder 1");
        var user = await AddStaff(new Staff { FirstName = "Sue", LastName = "S" });
        var result = await app.With<IRequestRepository, RequestSOSViewModel>(r => r.AddSOS(new RequestSOSViewModel
        {
            ActionId = 77, SOSMassage = "urgent", UserId = user.Id, OfficeId = 5, OfficeName = "Office Five", StaffId = [21, 22],
            UploadFileModel = new UploadFile { FileData = [9], FileName = "proof #2.pdf", FileType = "pdf", Brand = "Caldetia", OfficeId = "5", ClientType = "company", ClientId = "C9" }
        }));
        Assert.Equal((200, "SOS Added Successfully"), (result.StatusCode, result.Massage));

        var now = DateTime.Now;
        // The name is the year, the month number without padding, the short month name, SOS, the
        // client id and the file name. For example, month 3 gives <year>-3-Mar-SOS-C9-proof
        // #2.pdf.
        var name = $"{now.Year}-{now.Month}-{now:MMM}-SOS-C9-proof #2.pdf";
        Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(Path.Combine(folder, name)));
        await app.Db(async db =>
        {
            var sos = await db.SosNotifications.SingleAsync(s => s.ReferenceId == 77);
            // Reference is action and ReferenceId is the action id, and each staff id becomes its
            // own SosNotificationStaff row.
            Assert.Equal(("action", "urgent", user.Id), (sos.Reference, sos.Msg, sos.AddedByUser));
            Assert.Equal(new int?[] { 21, 22 }, await db.SosNotificationStaffs.Where(s => s.SosNotificationId == sos.Id).OrderBy(s => s.StaffId).Select(s => s.StaffId).ToListAsync());
            var file = await db.SharepointFileStructureLocalReferences.SingleAsync(f => f.FileName == name);
            // The file row's SectionId is the SOS id, while Reference keeps the action id 77.
            Assert.Equal(("Action SOS", sos.Id.ToString(), "77", "Sue S"), (file.Section, file.SectionId, file.Reference, file.UploadedByName));
        });
    }

    [Fact]
    public async Task SendContact_mails_the_staff_member_and_rejects_an_address_without_domain()
    {
        var staff = await AddStaff(new Staff { User = "desk@staff.example", FirstName = "Dee", MiddleName = "M", LastName = "Desk" });
        // Only the address changes between the calls below; the staff id picks the recipient.
        RequestContactViewModel Contact(string email) => new()
        {
            ReceipentName = "Carla Client", ReceipentEmail = email, ReceiverStaffId = staff.Id, ReceipentPhoneWhatsapp = "+1 555", ReceipentCountry = "Peru", ReceipentMassage = "Call me"
        };
        var sent = await app.With<IRequestRepository, RequestContactViewModel>(r => r.SendContact(Contact("carla@northdesk.example")));
        Assert.Equal((200, "Mail Sent Successfully"), (sent.StatusCode, sent.Massage));
        var mail = Assert.Single(Mails("New Contact Request"));
        // The recipient name joins the first, middle and last names, and the sender name is the
        // contact's name.
        Assert.Equal(("desk@staff.example", "Dee M Desk", "Carla Client"), (To(mail), (string)mail["personalizations"][0]["to"][0]["name"], (string)mail["from"]["name"]));
        var body = (string)mail["content"][1]["value"];
        Assert.Contains("Our North Desk Client Carla Client Sent You A New Request To Review.", body);
        Assert.Contains("Call me", body);
        // The send is logged with an EmailError that starts with To: and the recipient address.
        await app.Db(async db => Assert.Equal("Accepted", (await db.TempEmailResponses.SingleAsync(t => t.EmailError.StartsWith("To: desk@staff.example"))).EmailResponse));

        // An address with no @ or domain is rejected with 500 and the failure flag set.
        var bad = await app.With<IRequestRepository, RequestContactViewModel>(r => r.SendContact(Contact("carla-at-nowhere")));
        Assert.Equal((500, true, "Give Proper Email Address"), (bad.StatusCode, bad.FailureStatus, bad.Massage));
        var nobody = Contact("carla@northdesk.example");
        // An id 100 past the saved staff has no matching row, which gives 404.
        nobody.ReceiverStaffId = staff.Id + 100;
        nobody = await app.With<IRequestRepository, RequestContactViewModel>(r => r.SendContact(nobody));
        Assert.Equal((404, true, "Staff Not Found"), (nobody.StatusCode, nobody.FailureStatus, nobody.Massage));
    }

    [Fact]
    public async Task GetSignNowAccessToken_refreshes_and_saves_rotated_refresh_token()
    {
        // There are two taxleaf rows: the DEV one must stay untouched, and only the PROD token is
        // rotated.
        await app.Db(async db => db.SignnowConfigurations.AddRange(new SignnowConfiguration { BrandName = "taxleaf", EnvType = "DEV", RefreshToken = "dev" },
            new SignnowConfiguration { BrandName = "taxleaf", EnvType = "PROD", RefreshToken = "r0" }));
        // Brand id 1 reads taxleaf, and the returned dictionary has ACCESS_TOKEN and SENDER keys.
        var token = await app.With<ISignInHelper, Dictionary<string, string>>(h => h.GetSignNowAccessTokenAsync("1"));
        // Each tokens.log line holds an access token, then a refresh token. The line for the
        // returned access token gives the refresh token that must now be saved.
        var issued = File.ReadLines(Path.Combine(standIn.State, "signnow", "tokens.log")).Single(l => l.StartsWith(token["ACCESS_TOKEN"] + " ")).Split(' ');
        // SENDER is empty in the result.
        Assert.Equal("", token["SENDER"]);
        await app.Db(async db => Assert.Equal(new[] { "dev", issued[1] }, await db.SignnowConfigurations.OrderBy(c => c.Id).Select(c => c.RefreshToken).ToListAsync()));

        // Brand 2 has no configuration here, so ACCESS_TOKEN comes back empty.
        var none = await app.With<ISignInHelper, Dictionary<string, string>>(h => h.GetSignNowAccessTokenAsync("2"));
        Assert.Equal("", none["ACCESS_TOKEN"]);
    }

    [Fact]
    public async Task Execute_sends_through_mail_api_and_logs_the_response()
    {
        var email = new Email { FromEmail = "info@brand-one.example", SenderName = "Veltador", ToEmail = "to@client.example", ReceiverName = "Tom", Subject = "Api mail", MsgBody = "<p>Hello</p>" };
        // Execute sends through the mail API and returns the text True on success.
        Assert.Equal("True", await app.With<IMailRepository, string>(m => m.Execute(email)));
        var mail = Assert.Single(Mails("Api mail"));
        Assert.Equal(("to@client.example", "info@brand-one.example", "<p>Hello</p>"), (To(mail), (string)mail["from"]["email"], (string)mail["content"][1]["value"]));
        await app.Db(async db =>
        {
            var log = await db.TempEmailResponses.SingleAsync(t => t.EmailError.StartsWith("To: to@client.example"));
            Assert.Equal("Accepted", log.EmailResponse);
            // EmailError records the recipient and the success flag, and EmailResponse3 holds the
            // response headers, including X-Message-Id.
            Assert.Contains("IsSuccess: True", log.EmailError);
            Assert.Contains("X-Message-Id", log.EmailResponse3);
        });
    }

    [Fact]
    public async Task SendEmail_delivers_over_smtp()
    {
        var email = new Email { ToEmail = "smtp@client.example", Subject = "Smtp mail", MsgBody = "<b>Body text</b>" };
        // SendEmail is synchronous and returns ok; Task.FromResult adapts it to app.With.
        Assert.Equal("ok", await app.With<IMailRepository, string>(m => Task.FromResult(m.SendEmail(email))));
        // Each SMTP message is saved as text under smtp, and its subject header picks out this
        // one.
        var message = Directory.GetFiles(Path.Combine(standIn.State, "smtp")).Select(File.ReadAllText).Single(t => t.Contains("Subject: Smtp mail"));
        Assert.Contains("To: smtp@client.example", message);
        // The sender address comes from the mail repository, since the Email sets no FromEmail.
        Assert.Contains("From: portal@briletro.example", message);
        Assert.Contains("<b>Body text</b>", message);
    }
}
