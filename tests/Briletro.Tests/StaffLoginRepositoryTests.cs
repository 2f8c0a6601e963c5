using Briletro.Data.Models;
using Briletro.Repo.StaffLoginRepositories;
using Briletro.Repo.ViewModels.StaffSetupGetModels;

namespace Briletro.Tests;

public class StaffLoginRepositoryTests : IClassFixture<AppFixture>
{
    private readonly AppFixture app;
    public StaffLoginRepositoryTests(AppFixture app) => this.app = app;

    [Fact] // J13
    public async Task GetCountries_lists_in_sort_order_and_404_when_empty()
    {
        var empty = await app.With<IStaffLoginRepositories, CountryListViewModel>(r => r.GetCountries(new CountryListViewModel()));
        Assert.Equal((404, false), (empty.StatusCode, empty.FailureStatus));

        await app.Db(async db => db.Countrys.AddRange(
            new Country { CountryName = "Spain", SortOrder = "2" }, new Country { CountryName = "Italy", SortOrder = "1" }));
        var list = await app.With<IStaffLoginRepositories, CountryListViewModel>(r => r.GetCountries(new CountryListViewModel()));
        Assert.Equal(200, list.StatusCode);
        Assert.Equal(new[] { "Italy", "Spain" }, list.CountryList.Select(c => c.CountryName));
    }
}
