/*
 * Integration tests for the web repository's token, lead, office website, service, staff history
 * and price queries. Each test seeds rows through AppFixture.Db and runs one IWebRepository call
 * through Web. It reads results from the returned model, or, for UpdateLead, by reloading the row
 * with Lead. Lead ids are read from the seeded objects after the Db call.
 */
using System.IdentityModel.Tokens.Jwt;
using Briletro.Data.Models;
using Briletro.Repo.ViewModels.StaffHistoryModels;
using Briletro.Repo.ViewModels.WebAPIModels;
using Briletro.Repo.WebRepositories;
using Microsoft.EntityFrameworkCore;

namespace Briletro.Tests;

public class WebRepositoryTests : IClassFixture<AppFixture>
{
    private readonly AppFixture app;
    public WebRepositoryTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Generic wrapper so each call names only the repository method. T is inferred from the
    /// lambda.
    /// </summary>
    private Task<T> Web<T>(Func<IWebRepository, Task<T>> call) => app.With(call);

    private async Task<LeadManagement> Lead(int id)
    {
        LeadManagement lead = null;
        // AsNoTracking reads the row as stored rather than reusing a tracked entity. The
        // assignment inside the callback carries the result out of Db.
        await app.Db(async db => lead = await db.LeadManagements.AsNoTracking().SingleAsync(l => l.Id == id));
        return lead;
    }

    private Task<LeadManagementViewModel> Update(LeadManagementViewModel m) => Web(r => r.UpdateLead(m));

    [Fact]
    public async Task GetToken_issues_a_day_long_token()
    {
        var result = await Web(r => r.GetToken());
        var jwt = new JwtSecurityTokenHandler().ReadJwtToken(result.Token);
        Assert.Equal((200, false, "Token Generated", "Briletro"), (result.StatusCode, result.FailureStatus, result.Massage, jwt.Issuer));
        // A window of 23 to 25 hours from now allows for clock drift while still pinning a
        // lifetime of about one day.
        Assert.InRange(jwt.ValidTo, DateTime.UtcNow.AddHours(23), DateTime.UtcNow.AddHours(25));
    }

    [Fact]
    public async Task GetRecentLeads_and_GetConfirmLeads_list_status_0_and_1_newest_first()
    {
        // Statuses alternate 0, 1, 0, 1. Ids are assigned on save, so leads[2] is newer than
        // leads[0] and leads[3] is newer than leads[1].
        var leads = new[] { 0, 1, 0, 1 }.Select(s => new LeadManagement { Status = s }).ToArray();
        await app.Db(async db => db.LeadManagements.AddRange(leads));
        var recent = await Web(r => r.GetRecentLeads());
        var confirm = await Web(r => r.GetConfirmLeads());
        Assert.Equal((200, 200), (recent.StatusCode, confirm.StatusCode));
        // Recent leads are those with status 0 and confirmed leads those with status 1, each
        // listed with the higher id first.
        Assert.Equal(new[] { leads[2].Id, leads[0].Id }, recent.LeadListModel.Select(l => l.Id));
        Assert.Equal(new[] { leads[3].Id, leads[1].Id }, confirm.LeadListModel.Select(l => l.Id));
    }

    [Fact]
    public async Task UpdateLead_resolves_names_on_newest_lead_with_that_phone()
    {
        // Both leads share Phone1, and the test expects only the later one, lead, to change.
        var old = new LeadManagement { Phone1 = "555-1", FirstName = "Old", Status = 2 };
        var lead = new LeadManagement { Phone1 = "555-1", FirstName = "Ann", LastName = "Lee", Status = 2 };
        await app.Db(async db =>
        {
            db.LeadManagements.AddRange(old, lead);
            db.Offices.Add(new Office { Id = 8, Name = "Austin", BrandId = 9 });
            db.LeadTypes.Add(new LeadType { Id = 4, Type = "Web" });
            db.Categorys.Add(new Category { Id = 3, Name = "Tax" });
            db.Services.Add(new Service { Id = 300, Description = "Payroll" });
            db.Staff.AddRange(new Staff { Id = 11, FirstName = "Pat", LastName = "Lee" },
                new Staff { Id = 12, FirstName = "Max", LastName = "Roe" }, new Staff { Id = 13, FirstName = "Sam", LastName = "Fox" });
            db.States.Add(new State { Id = 5, StateName = "Texas" });
            db.Countrys.Add(new Country { Id = 6, CountryName = "USA" });
            db.Languages.Add(new Language { Id = 7, Language1 = "Spanish" });
        });
        // The names in the view model are looked up to ids. City is matched against Office.Name
        // and ServiceName against Service.Description. Staff names are matched as first and last
        // name with a space, and state, country and language by their name columns.
        var result = await Update(new LeadManagementViewModel
        {
            LeadManagementModel = new LeadManagement { Phone1 = "555-1", City = "Austin", CategoryName = "Tax", LanguageName = "Spanish", LastName = "Bay", TypeOfContact = 3 },
            ServiceName = "Payroll", LeadTypeName = "Web", PartnerName = "Pat Lee", ManagerName = "Max Roe", StaffName = "Sam Fox", StateName = "Texas", CountryName = "USA"
        });
        Assert.Equal((200, "Lead Successfully Updated"), (result.StatusCode, result.Massage));
        var l = await Lead(lead.Id);
        // City "Austin" resolves to office 8, stored as the string "8", and BrandId 9 comes from
        // that office. CategoryName "Tax" sets CategoryId 3 and is also kept.
        Assert.Equal((9, "8", "Austin", 4, 3, "Tax", 300), (l.BrandId, l.Office, l.City, l.Type, l.CategoryId, l.CategoryName, l.ServiceId));
        // LeadManager, Country and Language are string columns, so their ids come back as "12",
        // "6" and "7".
        Assert.Equal((11, "12", 13, 5, "6", "7", "Spanish"), (l.PartnerManager, l.LeadManager, l.StaffRequestedBy, l.State, l.Country, l.Language, l.LanguageName));
        // LeadName joins the stored FirstName "Ann" with the incoming LastName "Bay", not the
        // stored "Lee".
        Assert.Equal(("Ann Bay", 3), (l.LeadName, l.TypeOfContact));
        var o = await Lead(old.Id);
        Assert.Equal(("Old", null), (o.FirstName, o.City));
    }

    [Fact]
    public async Task UpdateLead_keeps_fields_without_names_and_defaults_unknown_names()
    {
        var lead = new LeadManagement
        {
            Phone1 = "555-3", Status = 2, BrandId = 4, Office = "4", City = "Keep", Type = 5, CategoryId = 6, ServiceId = 7, PartnerManager = 8, LeadManager = "9",
            StaffRequestedBy = 10, State = 11, Country = "12", Language = "13", LanguageName = "Greek", TypeOfContact = 14, EventId = 15, FirstName = "Kim", LastName = "Ray"
        };
        await app.Db(async db => db.LeadManagements.Add(lead));
        // A model with only Phone1 changes nothing: every lookup field keeps its stored value, and
        // LeadName is rebuilt from the stored Kim and Ray.
        await Update(new LeadManagementViewModel { LeadManagementModel = new LeadManagement { Phone1 = "555-3" } });
        var l = await Lead(lead.Id);
        Assert.Equal((4, "4", "Keep", 5, 6, 7, 8, "9"), (l.BrandId, l.Office, l.City, l.Type, l.CategoryId, l.ServiceId, l.PartnerManager, l.LeadManager));
        Assert.Equal((10, 11, "12", "13", "Greek", 14, 15, "Kim Ray"), (l.StaffRequestedBy, l.State, l.Country, l.Language, l.LanguageName, l.TypeOfContact, l.EventId, l.LeadName));

        // None of the names here matches any row.
        await Update(new LeadManagementViewModel { LeadManagementModel = new LeadManagement { Phone1 = "555-3", City = "Nowhere", LanguageName = "Klingon", CategoryName = "None" },
            LeadTypeName = "None", ServiceName = "None", PartnerName = "No One", ManagerName = "No One", StaffName = "No One", StateName = "None", CountryName = "None" });
        l = await Lead(lead.Id);
        // An unmatched office, lead type or language falls back to fixed defaults: brand 2, office
        // "1", city "Sample Office", type 1, and language "1" named "English".
        Assert.Equal((2, "1", "Sample Office", 1, "1", "English"), (l.BrandId, l.Office, l.City, l.Type, l.Language, l.LanguageName));
        // An unmatched category, service, staff name, state or country keeps the previous value
        // instead of taking a default.
        Assert.Equal((6, 7, 8, "9", 10, 11, "12"), (l.CategoryId, l.ServiceId, l.PartnerManager, l.LeadManager, l.StaffRequestedBy, l.State, l.Country));

        var missing = await Update(new LeadManagementViewModel { LeadManagementModel = new LeadManagement { Phone1 = "555-404" } });
        // An unknown phone is treated as a failure, with FailureStatus true, unlike the 404 from
        // GetWebsiteDetails.
        Assert.Equal((404, true, "Lead Not Found"), (missing.StatusCode, missing.FailureStatus, missing.Massage));
    }

    [Fact]
    public async Task GetWebsiteDetails_reads_office_widget_and_manager_and_404_for_unknown_office()
    {
        await app.Db(async db =>
        {
            db.Staff.Add(new Staff { Id = 21, FirstName = "Mia", LastName = "Cole", User = "mia@example.com" });
            db.WebMembers.Add(new WebMember { OfficeId = 40, ManagerId = 21, WebsiteLogo = "logo.png", WhatsappNumber = "777", Chat = "y", MailReceiveEmail = "in@example.com" });
        });
        var w = await Web(r => r.GetWebsiteDetails(new OfficeWebsiteDetailsViewModel { OfficeId = 40 }));
        // The widget fields come straight from the WebMember row for office 40.
        Assert.Equal((200, "logo.png", "777", "y", "in@example.com", 21), (w.StatusCode, w.WebsiteLogo, w.WhatsappNumber, w.Chat, w.MailReceiveEmail, w.ManagerId));
        // ManagerId 21 resolves to the staff member's full name, and its User value is returned as
        // the email.
        Assert.Equal(("Mia Cole", "mia@example.com"), (w.ManagerName, w.ManagerEmail));
        var none = await Web(r => r.GetWebsiteDetails(new OfficeWebsiteDetailsViewModel { OfficeId = 41 }));
        Assert.Equal((404, false, "Data Not Found"), (none.StatusCode, none.FailureStatus, none.Massage));
    }

    [Fact]
    public async Task GetServices_lists_taken_services_of_office_by_category_with_new_token()
    {
        await app.Db(async db => db.LicenseeOfficeServices.AddRange(
            new LicenseeOfficeService { OfficeId = 7, CategoryId = 3, IsServiceTaken = "y" }, new LicenseeOfficeService { OfficeId = 7, CategoryId = 1, IsServiceTaken = "y" },
            new LicenseeOfficeService { OfficeId = 7, CategoryId = 2, IsServiceTaken = "n" }, new LicenseeOfficeService { OfficeId = 8, CategoryId = 0, IsServiceTaken = "y" }));
        var result = await Web(r => r.GetServices(new OfficeLicenseServiceViewModel { OfficeId = 7, Token = "old" }));
        Assert.Equal(200, result.StatusCode);
        // Only the CategoryIds of office 7 with IsServiceTaken "y" appear, in ascending order.
        // Office 8's row and the "n" row are left out.
        Assert.Equal(new int?[] { 1, 3 }, result.ServiceList.Select(s => s.CategoryId));
        // The incoming token "old" is not echoed back; the result carries a newly issued JWT that
        // parses.
        Assert.NotNull(new JwtSecurityTokenHandler().ReadJwtToken(result.Token));
    }

    [Fact]
    public async Task GetStaffHistory_pages_and_defaults_to_first_page_of_10()
    {
        var rows = new[] { new VStaffHistory(), new VStaffHistory(), new VStaffHistory() };
        await app.Db(async db => db.VStaffHistorys.AddRange(rows));
        var page2 = await Web(r => r.GetStaffHistory(new StaffHistoryInputModel { PageNumber = 2, PageSize = 2 }));
        // Page 2 with a size of 2, over three rows, skips two rows and returns the third.
        Assert.Equal((200, rows[2].Id), (page2.StatusCode, page2.StaffHistoryList.Single().Id));
        var input = new StaffHistoryInputModel();
        var all = await Web(r => r.GetStaffHistory(input));
        // Unset page values are replaced by 1 and 10 on the input object itself, and ten per page
        // covers all three rows.
        Assert.Equal((1, 10, 3), (input.PageNumber, input.PageSize, all.StaffHistoryList.Count));
    }

    [Fact]
    public async Task GetServicePriceList_prices_each_state_from_its_source_by_state_then_service()
    {
        await app.Db(async db =>
        {
            // Services 1, 5 and 52 are active, and service 6 is set inactive.
            db.Services.AddRange(new Service { Id = 1, IsActive = "y" }, new Service { Id = 5, IsActive = "y", Title = "Books" },
                new Service { Id = 52, IsActive = "y" }, new Service { Id = 6, IsActive = "n" });
            // Service 1 is expected at 110 for S1 and 100 for S2. The state 3 row, with no status
            // or name set, does not appear.
            db.NewCompanySetups.AddRange(new NewCompanySetup { StateId = 2, StateName = "S2", RetailPrice = 100, StateStatus = 1 },
                new NewCompanySetup { StateId = 1, StateName = "S1", RetailPrice = 110, StateStatus = 1 }, new NewCompanySetup { StateId = 3, RetailPrice = 120 });
            // For service 52 only the S1 row at 200 is expected. Neither the state 2 row, with no
            // status or name, nor the 220 row for service 5 appears.
            db.ServicePricingSetups.AddRange(new ServicePricingSetup { ServiceId = 52, StateId = 1, StateName = "S1", RetailPrice = 200, StateStatus = 1 },
                new ServicePricingSetup { ServiceId = 52, StateId = 2, RetailPrice = 210 }, new ServicePricingSetup { ServiceId = 5, StateId = 3, RetailPrice = 220, StateStatus = 1 });
            // Service 5's expected prices, 300 for S2 and 310 for S3, come from these rows. The
            // 320 row for service 52 and the row for inactive service 6 do not appear.
            db.ServiceByStates.AddRange(new ServiceByState { ServiceId = 5, StateId = 3, StateName = "S3", RetailPrice = 310 },
                new ServiceByState { ServiceId = 5, StateId = 2, StateName = "S2", RetailPrice = 300 },
                new ServiceByState { ServiceId = 52, StateId = 3, RetailPrice = 320 }, new ServiceByState { ServiceId = 6, StateId = 1, RetailPrice = 330 });
        });
        var list = await Web(r => r.GetServicePriceList());
        // Results are sorted by state first, then by service id: S1 rows for services 1 and 52,
        // then S2 rows for services 1 and 5, then S3 for service 5.
        Assert.Equal(new[] { (1, "S1", 110m), (52, "S1", 200m), (1, "S2", 100m), (5, "S2", 300m), (5, "S3", 310m) },
            list.Select(s => (s.Id, s.StateName, s.StateRetailPrice)));
        // Priced entries also carry the service's own fields, such as Title.
        Assert.Equal("Books", list[3].Title);
    }

    /// <summary>
    /// Expects the exact text "Database Connected" from the connection check.
    /// </summary>
    [Fact]
    public async Task Test_reports_database_connected() => Assert.Equal("Database Connected", await Web(r => r.Test()));
}
