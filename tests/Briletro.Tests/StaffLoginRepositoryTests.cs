/*
 * Tests the staff login repository's lookup lists and guest setup. Each test seeds rows through
 * app.Db, calls one IStaffLoginRepositories method through app.With, and checks the status code
 * together with the filter or order applied. Setup is also checked for the rows it writes.
 */
using Briletro.Data.Models;
using Briletro.Repo.StaffLoginRepositories;
using Briletro.Repo.ViewModels;
using Briletro.Repo.ViewModels.StaffSetupGetModels;
using Microsoft.EntityFrameworkCore;

namespace Briletro.Tests;

public class StaffLoginRepositoryTests : IClassFixture<AppFixture>
{
    private readonly AppFixture app;
    public StaffLoginRepositoryTests(AppFixture app) => this.app = app;

    [Fact]
    public async Task GetCountries_lists_in_sort_order_and_404_when_empty()
    {
        // Runs before any country is added, and only this test adds countries, so the empty case
        // gives 404 with FailureStatus false.
        var empty = await app.With<IStaffLoginRepositories, CountryListViewModel>(r => r.GetCountries(new CountryListViewModel()));
        Assert.Equal((404, false), (empty.StatusCode, empty.FailureStatus));

        // SortOrder is a string; Italy ("1") must come before Spain ("2") even though Spain was
        // added first.
        await app.Db(async db => db.Countrys.AddRange(
            new Country { CountryName = "Spain", SortOrder = "2" }, new Country { CountryName = "Italy", SortOrder = "1" }));
        var list = await app.With<IStaffLoginRepositories, CountryListViewModel>(r => r.GetCountries(new CountryListViewModel()));
        Assert.Equal(200, list.StatusCode);
        Assert.Equal(new[] { "Italy", "Spain" }, list.CountryList.Select(c => c.CountryName));
    }

    [Fact]
    public async Task GetInterests_lists_every_interest_area()
    {
        // Two rows with no values set must both be counted, showing that no filter applies.
        await app.Db(async db => db.ClientInterestedAreas.AddRange(new ClientInterestedArea(), new ClientInterestedArea()));
        var list = await app.With<IStaffLoginRepositories, InterestListViewModel>(r => r.GetInterests(new InterestListViewModel()));
        Assert.Equal((200, 2), (list.StatusCode, list.clientInterestedAreaList.Count));
    }

    [Fact]
    public async Task GetLanguages_lists_only_status_1()
    {
        // Latin has status 0 and must be dropped.
        await app.Db(async db => db.Languages.AddRange(new Language { Language1 = "English", Status = 1 },
            new Language { Language1 = "Latin", Status = 0 }, new Language { Language1 = "French", Status = 1 }));
        var list = await app.With<IStaffLoginRepositories, LanguageListViewModel>(r => r.GetLanguages(new LanguageListViewModel()));
        Assert.Equal(200, list.StatusCode);
        Assert.Equal(new[] { "English", "French" }, list.Languages.Select(l => l.Language1));
    }

    [Fact]
    public async Task Setup_confirms_guest_user_with_brand_and_404_without_guest_user()
    {
        var guest = new GuestUserList { StaffId = 31, ClientType = "company", ClientId = 5 };
        // The guest row and the staff row share StaffId 31, which is how Setup finds the brand
        // "Acme".
        await app.Db(async db => { db.GuestUserLists.Add(guest); db.Staff.Add(new Staff { Id = 31, ClientBrand = "Acme" }); });
        Task<StaffLoginSetupViewModel> Setup(int clientId) => app.With<IStaffLoginRepositories, StaffLoginSetupViewModel>(r => r.Setup(
            new StaffLoginSetupViewModel { StaffData = new GuestClientConfirmationDatum { StaffId = 31, ClientType = "company", ClientId = clientId } }));

        // Client 6 has no guest row for staff 31, so Setup returns 404.
        var none = await Setup(6);
        Assert.Equal((404, false), (none.StatusCode, none.FailureStatus));
        var done = await Setup(5);
        Assert.Equal((200, "Acme"), (done.StatusCode, done.BrandName));
        await app.Db(async db =>
        {
            // A successful Setup sets VerificationStatus to "1" and stores one confirmation row
            // for client 5; the failed call stores none.
            Assert.Equal("1", (await db.GuestUserLists.SingleAsync(g => g.Id == guest.Id)).VerificationStatus);
            Assert.Equal(new int?[] { 5 }, await db.GuestClientConfirmationDatums.Select(c => c.ClientId).ToArrayAsync());
        });
    }

    [Fact]
    public async Task GetProfessions_lists_only_status_0()
    {
        // Status is a string, and only the "0" rows are listed, in insertion order.
        var rows = new[] { new ProfessionList { Status = "0" }, new ProfessionList { Status = "1" }, new ProfessionList { Status = "0" } };
        await app.Db(async db => db.ProfessionLists.AddRange(rows));
        var list = await app.With<IStaffLoginRepositories, ProfessionListViewModel>(r => r.GetProfessions(new ProfessionListViewModel()));
        Assert.Equal(200, list.StatusCode);
        Assert.Equal(new[] { rows[0].Id, rows[2].Id }, list.ProfessionListView.Select(p => p.Id));
    }
}
