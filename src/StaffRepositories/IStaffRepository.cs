/*
 * Declares the asynchronous contract for staff-side data access, in which most operations take a
 * view model and return a task of that same view model type, so callers fill in the input fields
 * and read results from the returned model.
 */
using Briletro.Repo.ViewModels;

namespace Briletro.Repo.StaffRepositories
{
    public interface IStaffRepository
    {
        Task<StaffViewModel> GetStaffById(StaffViewModel model);
        Task<AssociateListViewModel> GetAssociateList(AssociateListViewModel model);
        Task<ManagerViewModel> GetManagerInfo(ManagerViewModel model);
        Task<StaffViewModel> LoginStaff(StaffViewModel model);
        Task<PaymentListViewModel> PaymentInfo(PaymentListViewModel model);
        /// <summary>
        /// Unlike the other members, this takes a CollectionViewModel but returns a
        /// PaymentListViewModel.
        /// </summary>
        Task<PaymentListViewModel> IndividualOrderInfo(CollectionViewModel objModel);
        Task<RequetViewModel> SubmitRequest(RequetViewModel model);
        Task<UploadFile> UploadRequestFile(UploadFile objModel);
        Task<RequetViewModel> GetRequestById(RequetViewModel model);
        Task<SubmitRequestViewModel> GetAllRequest(SubmitRequestViewModel model);
        Task<IndividualCompanyViewModel> IndividualClientInfo(IndividualCompanyViewModel model);
        Task<DashboardViewModel> DashboardInfo(DashboardViewModel objModel);
    }
}
