/*
 * Declares the staff setup operations: country, interest, language and profession lists, each
 * taking and returning its own list view model, and Setup for the setup model.
 */
using Briletro.Repo.ViewModels;
using Briletro.Repo.ViewModels.StaffSetupGetModels;

namespace Briletro.Repo.StaffLoginRepositories
{
    public interface IStaffLoginRepositories
    {
        Task<CountryListViewModel> GetCountries(CountryListViewModel objModel);
        Task<InterestListViewModel> GetInterests(InterestListViewModel objModel);
        Task<LanguageListViewModel> GetLanguages(LanguageListViewModel objModel);
        Task<StaffLoginSetupViewModel> Setup(StaffLoginSetupViewModel objModel);
        Task<ProfessionListViewModel> GetProfessions(ProfessionListViewModel objModel);
    }
}
