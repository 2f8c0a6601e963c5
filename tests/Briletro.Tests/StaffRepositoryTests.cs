/*
 * Integration tests for the staff repository. Each test seeds rows through the shared AppFixture's
 * Db callback, resolves IStaffRepository through With, and calls one repository method with a view
 * model that carries only the ids or credentials it needs. It then asserts on a tuple of returned
 * fields. Each test keeps its own block of ids (1801, 1901, 2001 and so on) so that the rows of
 * one test do not turn up in another's queries. Person and Login build the common staff row and
 * the login call.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Briletro.Data.Models;
using Briletro.Repo.StaffRepositories;
using Briletro.Repo.ViewModels;
using Action = Briletro.Data.Models.Action;

namespace Briletro.Tests;

public class StaffRepositoryTests : IClassFixture<AppFixture>
{
    private readonly AppFixture app;
    public StaffRepositoryTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Stored as the password of every staff row that Person builds. The login tests pass the plain
    /// password "secret" and expect success, and expect "wrong" or an empty password to fail.
    /// </summary>
    private const string SecretMd5 = "5eb65d433a752f20d1da4eb86c784c8a";

    /// <summary>
    /// Builds an active, non-deleted client staff row with brand "Acme" and the shared stored
    /// password. The user name defaults to "u" plus the id. Status and the deleted flag can be
    /// overridden so the login test can make inactive (status 0) and deleted ("y") staff.
    /// </summary>
    private static Staff Person(int id, string user = null, int status = 1, string deleted = "n") => new Staff
    { Id = id, User = user ?? $"u{id}", Password = SecretMd5, FirstName = "F", LastName = "L", Type = "client", Status = status, IsDelete = deleted, ClientBrand = "Acme" };

    /// <summary>
    /// Puts only the user and password inside staffview, which is how every login test here passes
    /// its credentials.
    /// </summary>
    private Task<StaffViewModel> Login(string user, string password) =>
        app.With<IStaffRepository, StaffViewModel>(r => r.LoginStaff(new StaffViewModel { staffview = new Staff { User = user, Password = password } }));

    [Fact]
    public async Task GetStaffById_returns_profile_without_token_and_404_when_absent()
    {
        // The guest row's VerificationStatus "0" goes with ClientSetupStatus false in the
        // assertion below. The login test seeds "1" and expects true.
        await app.Db(async db => db.AddRange(Person(1801), new GuestUserList { Id = 1801, StaffId = 1801, VerificationStatus = "0" },
            new Office { Id = 1801, Name = "North" }, new OfficeStaff { StaffId = 1801, OfficeId = 1801 }));
        var r = await app.With<IStaffRepository, StaffViewModel>(s => s.GetStaffById(new StaffViewModel { staffview = new Staff { Id = 1801 } }));
        // Token stays null here: looking up a profile by id returns the same profile fields as a
        // login but no JWT.
        Assert.Equal((200, false, 1801, 1801, false, "Acme", "North", null),
            (r.StatusCode, r.FailureStatus, r.staffview.Id, r.guestInfo.Id, r.ClientSetupStatus, r.BrandName, r.officeInfo.Name, r.Token));

        // An unknown id gives 404 but leaves FailureStatus false, unlike a refused login, which
        // sets it true with 401.
        var none = await app.With<IStaffRepository, StaffViewModel>(s => s.GetStaffById(new StaffViewModel { staffview = new Staff { Id = 1899 } }));
        Assert.Equal((404, false), (none.StatusCode, none.FailureStatus));
    }

    [Fact]
    public async Task LoginStaff_with_md5_password_returns_profile_and_token()
    {
        await app.Db(async db => db.AddRange(Person(1901, "ann@x.example"), new GuestUserList { Id = 1901, StaffId = 1901, VerificationStatus = "1" },
            new Office { Id = 1901, Name = "South" }, new OfficeStaff { StaffId = 1901, OfficeId = 1901 }));
        // The plain "secret" is checked against the stored SecretMd5 value on staff 1901.
        var r = await Login("ann@x.example", "secret");
        Assert.Equal((200, false, "Login Successful", 1901, 1901, true, "Acme", "South"),
            (r.StatusCode, r.FailureStatus, r.Massage, r.staffview.Id, r.guestInfo.Id, r.ClientSetupStatus, r.BrandName, r.officeInfo.Name));
        // The token is only parsed, not validated, so this checks its payload: the email claim
        // holds the login user name.
        Assert.Contains(new JwtSecurityTokenHandler().ReadJwtToken(r.Token).Claims, c => c.Type == ClaimTypes.Email && c.Value == "ann@x.example");
    }

    [Fact]
    public async Task LoginStaff_refuses_empty_or_wrong_password_unknown_deleted_or_inactive_staff()
    {
        // Seeds three staff: one valid, one flagged deleted and one with status 0. The loop below
        // tries each refusal path against them.
        await app.Db(async db => db.AddRange(Person(1911, "bo"), Person(1912, "gone", deleted: "y"), Person(1913, "off", status: 0)));
        // The cases, in order, are an empty password, a wrong password, a user with no row, a
        // deleted user and an inactive user. The last three use the correct password.
        foreach (var (user, password) in new[] { ("bo", ""), ("bo", "wrong"), ("nobody", "secret"), ("gone", "secret"), ("off", "secret") })
        {
            var r = await Login(user, password);
            // Every refusal looks the same to the caller: the same 401 code and message and no
            // token, so the response does not reveal which check failed.
            Assert.Equal((true, 401, "Invalid User Or Password", null), (r.FailureStatus, r.StatusCode, r.Massage, r.Token));
        }
    }

    [Fact]
    public async Task GetAssociateList_joins_active_sub_clients_with_manager_partner_and_office()
    {
        // Three sub-clients hang off main client 2001, and 2013 has LeafcloudStatus 0. Each
        // InternalDatum matches a sub-client by ReferenceId and Reference (its id and type) and
        // names the manager, partner and office ids to resolve.
        await app.Db(async db => db.AddRange(Person(2001), Person(2002), Person(2003), new Office { Id = 2001, Name = "East" },
            new SetupLeafcloudForClient { MainClientId = 2001, MainClientType = "company", SubClientId = 2011, SubClientType = "individual", LeafcloudStatus = 1 },
            new SetupLeafcloudForClient { MainClientId = 2001, MainClientType = "company", SubClientId = 2012, SubClientType = "company", LeafcloudStatus = 1 },
            new SetupLeafcloudForClient { MainClientId = 2001, MainClientType = "company", SubClientId = 2013, SubClientType = "company", LeafcloudStatus = 0 },
            new InternalDatum { ReferenceId = 2011, Reference = "individual", Manager = 2002, Partner = 2001, Office = 2001 },
            new InternalDatum { ReferenceId = 2012, Reference = "company", Manager = 2003, Partner = 2003, Office = 2001 },
            new InternalDatum { ReferenceId = 2013, Reference = "company", Manager = 2003, Partner = 2003, Office = 2001 }));
        var r = await app.With<IStaffRepository, AssociateListViewModel>(s => s.GetAssociateList(new AssociateListViewModel { GuestInfo = new GuestUserList { ClientId = 2001, ClientType = "company" } }));
        Assert.Equal(200, r.StatusCode);
        // Only the two active links come back, in seeded order. Manager and partner resolve to
        // Staff rows and the office to its name. 2013 is dropped because of its status 0.
        Assert.Equal(new[] { (2011, 2002, 2001, "East"), (2012, 2003, 2003, "East") },
            r.AssociateListInfo.Select(a => (a.SubClientInfo.SubClientId.Value, a.ManagerInfo.Id, a.PartnerInfo.Id, a.OfficeInfo.Name)));
    }

    [Fact]
    public async Task GetManagerInfo_returns_partner_manager_office_state_and_referrer()
    {
        // The office's State id leads to a State row, and the datum's ReferredBySource id leads to
        // a source row. The result therefore needs two lookups beyond the datum itself.
        await app.Db(async db => db.AddRange(Person(2101), Person(2102), new Office { Id = 2101, Name = "West", State = 2101 },
            new State { Id = 2101, StateName = "Ohio" }, new ReferredBySource { Id = 2101, Source = "Web" },
            new InternalDatum { ReferenceId = 2101, Reference = "company", Status = 1, Manager = 2102, Partner = 2101, Office = 2101, ReferredBySource = 2101, ReferredByName = "Zoe" }));
        var r = await app.With<IStaffRepository, ManagerViewModel>(s => s.GetManagerInfo(new ManagerViewModel { ClientInfo = new GuestUserList { ClientId = 2101, ClientType = "company" } }));
        // ReferBySource comes back as the source's text "Web", while ReferByName is the datum's
        // free-text name, unchanged.
        Assert.Equal((200, 2102, 2101, "West", "Ohio", "Web", "Zoe"),
            (r.StatusCode, r.ManagerInfo.Id, r.PartnerInfo.Id, r.OfficeInfo.Name, r.OfficeStateInfo.StateName, r.ReferBySource, r.ReferByName));
    }

    [Fact]
    public async Task PaymentInfo_lists_company_collections_with_contact_titles_services_and_project()
    {
        // Seeds three company collections with statuses 1, 2 and 0. Only the first has a service
        // request (through OrderId 2201) and a linked project (through InvoiceId 2201).
        await app.Db(async db => db.AddRange(Person(2201),
            new Collection { Client = 2201, ClientType = "company", Status = 1, OrderId = 2201, InvoiceId = 2201 },
            new Collection { Client = 2201, ClientType = "company", Status = 2, OrderId = 2202, InvoiceId = 2202 },
            new Collection { Client = 2201, ClientType = "company", Status = 0, OrderId = 2203, InvoiceId = 2203 },
            new ContactInfo { ReferenceId = 2201, Status = 1, Country = 2201, Type = 2201 }, new Country { Id = 2201, CountryName = "Peru" },
            new ContactInfoType { Id = 2201, Type = "Billing" }, new Title { CompanyId = 2201, IndividualId = 2201, Status = 1 },
            new Individual { Id = 2201, Language = 2201 }, new Language { Id = 2201, Language1 = "Spanish" },
            new ServiceRequest { Id = 2201, OrderId = 2201, ResponsibleStaff = 2201, ServicesId = 2201 },
            new Service { Id = 2201, Title = "Audit", Category = new Category { Id = 2201, Name = "Tax" } },
            new Note { Reference = "service", ReferenceId = "2201" }, new ConnectProjectWithInvoice { Id = 2201, InvoiceId = 2201 }));
        var r = await app.With<IStaffRepository, PaymentListViewModel>(s => s.PaymentInfo(new PaymentListViewModel { GuestInfo = new GuestUserList { ClientId = 2201, ClientType = "company" } }));
        Assert.Equal(200, r.StatusCode);
        // Collection 2203, with status 0, is left out, while statuses 1 and 2 both count, listed
        // as 2201 then 2202.
        Assert.Equal(new[] { 2201, 2202 }, r.PaymentListInfoModel.Select(p => p.CollectionInfo.OrderId));
        var p = r.PaymentListInfoModel[0];
        // Title rows tie company 2201 to individual 2201, whose Language id resolves to "Spanish"
        // as LanguageName.
        var m = Assert.Single(p.ManagerPercentageInfo);
        var sv = Assert.Single(p.ServiceListModel);
        // Country and contact type come through the ContactInfo's ids. The service entry carries
        // its category, the ResponsibleStaff as a Staff row, and the one note whose Reference is
        // "service" and ReferenceId "2201".
        Assert.Equal(("Peru", "Billing", 2201, "Spanish", "Tax", 2201, 1, 2201), (p.CountryName, p.ContactTypeName, m.IndividualInfo.Id, m.LanguageName,
            sv.ServiceInfo.Category.Name, sv.RequesetedStaffInfo.Id, sv.NotesListInfo.Count, p.ProjectInfo.Id));
        // A collection with no service requests still appears, with an empty service list rather
        // than null.
        Assert.Empty(r.PaymentListInfoModel[1].ServiceListModel);
    }

    [Fact]
    public async Task IndividualOrderInfo_returns_the_individual_clients_order()
    {
        // Two individual collections share client 2301. Order 2302 has two service requests and
        // order 2301 has one, so the count below shows whether requests are filtered by the
        // requested order.
        await app.Db(async db => db.AddRange(Person(2301),
            new Collection { Client = 2301, ClientType = "individual", Status = 1, OrderId = 2301, InvoiceId = 2301 },
            new Collection { Client = 2301, ClientType = "individual", Status = 1, OrderId = 2302, InvoiceId = 2302 },
            new Individual { Id = 2301, Status = 1 }, new Company { Id = 2301 }, new Title { CompanyId = 2301, IndividualId = 2301, Status = 1 },
            new ServiceRequest { OrderId = 2302, ResponsibleStaff = 2301 }, new ServiceRequest { OrderId = 2302, ResponsibleStaff = 2301 },
            new ServiceRequest { OrderId = 2301, ResponsibleStaff = 2301 }, new ConnectProjectWithInvoice { Id = 2302, InvoiceId = 2302 }));
        var r = await app.With<IStaffRepository, PaymentListViewModel>(s => s.IndividualOrderInfo(new CollectionViewModel
        { collectionView = new Collection { Client = 2301, ClientType = "individual", OrderId = 2302 } }));
        var p = Assert.Single(r.PaymentListInfoModel);
        // Only order 2302 comes back. Its contact info is the Individual row, the title's company
        // fills ManagerPercentageInfo, and ServiceListModel holds that order's two requests but
        // not order 2301's one.
        Assert.Equal((200, 2302, 2301, 2301, 2, 2302), (r.StatusCode, p.CollectionInfo.OrderId, p.IndividualClientContactInfo.Id,
            Assert.Single(p.ManagerPercentageInfo).CompanyInfo.Id, p.ServiceListModel.Count, p.ProjectInfo.Id));
    }

    [Fact]
    public async Task GetAllRequest_lists_guest_actions_newest_first_with_staff_client_notes_and_sos()
    {
        // Every action gets the same timestamp. With equal dates, the newest-first expectation
        // below puts the higher Id, 2702, first.
        var now = DateTime.Now;
        await app.Db(async db => db.AddRange(Person(2701),
            new Action { Id = 2701, ClientIdForGuest = "2701", Subject = "old", CreationDate = now },
            new Action { Id = 2702, ClientIdForGuest = "2701", Subject = "new", CreationDate = now },
            new Action { Id = 2703, ClientIdForGuest = "2799", Subject = "other", CreationDate = now },
            new ActionStaff { ActionId = 2701, StaffId = 2701 }, new ActionClientList { ActionId = 2701, ClientId = "c2701" },
            new ActionNote { ActionId = 2701, Note = "a" }, new ActionNote { ActionId = 2701, Note = "b" },
            new SosNotification { Id = 2701, ReferenceId = 2701, Msg = "help" }, new SosNotificationStaff { SosNotificationId = 2701, StaffId = 2701 }));
        // The int ClientId 2701 is matched against the string ClientIdForGuest "2701", so action
        // 2703, for "2799", is excluded.
        var r = await app.With<IStaffRepository, SubmitRequestViewModel>(s => s.GetAllRequest(new SubmitRequestViewModel { GuestInfo = new GuestUserList { ClientId = 2701 } }));
        Assert.Equal(200, r.StatusCode);
        Assert.Equal(new[] { "new", "old" }, r.RequestInfoListModel.Select(a => a.ActionModel.Subject));
        var a = r.RequestInfoListModel[1];
        var sos = Assert.Single(a.SOSNotificaitonList);
        // Checks the details of action 2701: its staff, its client list entry, both notes, and the
        // SOS notification whose ReferenceId is the action id, with its assigned staff resolved to
        // a Staff row.
        Assert.Equal((2701u, "c2701", 2, "help", 2701), (a.ActionStaffModel.StaffId, a.ActionClientListModel.ClientId, a.ActionNoteListModel.Count,
            sos.SosMsgInfo.Msg, Assert.Single(sos.SosStaffList).SOSAssignedStaffInfo.Id));
    }

    [Fact]
    public async Task IndividualClientInfo_returns_company_or_individual_details_with_payment_totals()
    {
        // The company and the individual share id 2801, and ClientType picks which one is read. As
        // the totals below show, invoice Type 1 rows count for the company query and Type 2 rows
        // for the individual one.
        await app.Db(async db => db.AddRange(new Company { Id = 2801, State = 2801, Type = 2801 }, new CompanyType { Id = 2801 },
            new State { Id = 2801, StateName = "Texas" }, new Individual { Id = 2801, Language = 2801, CountryResidence = 2801, CountryCitizenship = 2802 },
            new Language { Id = 2801, Language1 = "French" }, new Country { Id = 2801, CountryName = "France" }, new Country { Id = 2802, CountryName = "Canada" },
            new InvoiceInfo { Type = 1, ClientId = 2801, TotalAmount = 100, ActualTotalPrice = 40 },
            new InvoiceInfo { Type = 1, ClientId = 2801, TotalAmount = 50, ActualTotalPrice = 50 },
            new InvoiceInfo { Type = 2, ClientId = 2801, TotalAmount = 30, ActualTotalPrice = 0 }));
        Task<IndividualCompanyViewModel> Info(string type) => app.With<IStaffRepository, IndividualCompanyViewModel>(s =>
            s.IndividualClientInfo(new IndividualCompanyViewModel { GuestInfo = new GuestUserList { ClientId = 2801, ClientType = type } }));

        var c = await Info("company");
        // Company totals: billed is the sum of TotalAmount, 100 + 50 = 150. Pending is the sum of
        // TotalAmount minus ActualTotalPrice, (100 - 40) + (50 - 50) = 60. Orders counts the two
        // Type 1 invoices.
        Assert.Equal((200, 2801, 2801, "Texas", 150m, 60m, 2), (c.StatusCode, c.companyInfo.Id, c.companyTypeInfo.Id, c.stateInfo.StateName,
            c.PaymentDetails.BilledAmount, c.PaymentDetails.PendingAmount, c.PaymentDetails.TotalOrders));
        var i = await Info("individual");
        // Individual totals use the single Type 2 invoice: billed 30, pending 30 - 0 = 30, one
        // order. The language and both countries resolve through the Individual's ids.
        Assert.Equal((200, "French", "France", "Canada", 30m, 30m, 1), (i.StatusCode, i.languageInfo.Language1, i.residenseInfo.CountryName,
            i.CitizenInfo.CountryName, i.PaymentDetails.BilledAmount, i.PaymentDetails.PendingAmount, i.PaymentDetails.TotalOrders));
    }

    [Fact]
    public async Task DashboardInfo_returns_guest_news_and_actions_within_dates_newest_first()
    {
        // Returns the first day of the given month, so the window from 2024-01-01 to 2024-12-01
        // takes the rows from February, March, June and August 2024.
        DateTime D(int y, int m) => new DateTime(y, m, 1);
        // Each news row differs from the kept pair in one way only: a year too early, a year too
        // late, ClientType 2, or office 30. Each of these is expected to be filtered out.
        await app.Db(async db => db.AddRange(
            new NewsAndUpdate { ClientId = "2901", ClientOffice = 29, ClientType = 1, CreatedType = D(2024, 3), Subject = "mar" },
            new NewsAndUpdate { ClientId = "2901", ClientOffice = 29, ClientType = 1, CreatedType = D(2024, 6), Subject = "jun" },
            new NewsAndUpdate { ClientId = "2901", ClientOffice = 29, ClientType = 1, CreatedType = D(2023, 6), Subject = "early" },
            new NewsAndUpdate { ClientId = "2901", ClientOffice = 29, ClientType = 1, CreatedType = D(2025, 6), Subject = "late" },
            new NewsAndUpdate { ClientId = "2901", ClientOffice = 29, ClientType = 2, CreatedType = D(2024, 6), Subject = "individual" },
            new NewsAndUpdate { ClientId = "2901", ClientOffice = 30, ClientType = 1, CreatedType = D(2024, 6), Subject = "office" },
            new Action { ClientIdForGuest = "2901", CreationDate = D(2024, 2), Subject = "feb" },
            new Action { ClientIdForGuest = "2901", CreationDate = D(2024, 8), Subject = "aug" },
            new Action { ClientIdForGuest = "2901", CreationDate = D(2025, 2), Subject = "late" }));
        var r = await app.With<IStaffRepository, DashboardViewModel>(s => s.DashboardInfo(new DashboardViewModel
        { GuestInfo = new GuestModel { ClientType = "company", ClientId = 2901, OfficeId = 29 }, StartDate = D(2024, 1), EndDate = D(2024, 12) }));
        Assert.Equal(200, r.StatusCode);
        // ClientType "company" selects news with ClientType 1, and OfficeId 29 restricts by
        // ClientOffice. Both lists are ordered newest first.
        Assert.Equal(new[] { "jun", "mar" }, r.newsandupdatelist.Select(n => n.Subject));
        Assert.Equal(new[] { "aug", "feb" }, r.actionmodel.Select(a => a.Subject));
    }
}
