/*
 * Declares the asynchronous payment and client-document operations, each taking its view model and
 * returning the same or a related one. They cover pending and completed document lists, signing of
 * project documents and of a new-company formation, adding a payment, coupon and payment-type
 * lists, and payment status.
 */
using Briletro.Repo.ViewModels.PaymentViewModels;

namespace Briletro.Repo.PaymentRepositories
{
    public interface IPaymentRepository
    {
        Task<ClientDocumentsListViewModel> GetPendingList(ClientDocumentsListViewModel objModel);
        Task<ClientDocumentsListViewModel> GetCompletedList(ClientDocumentsListViewModel objModel);
        Task<ClientDocumentsViewModel> SignProjectDocuments(ClientDocumentsViewModel objModel);
        Task<ClientDocumentsViewModel> SignNewCompanyFormation(ClientDocumentsViewModel objModel);
        Task<AddPaymentViewModel> AddPayment(AddPaymentViewModel objModel);
        Task<CouponListViewModel> GetCoupons(CouponListViewModel objModel);
        Task<PaymentTypeListViewModel> GetPaymentType(PaymentTypeListViewModel objModel);
        Task<ClientPaymentStatusViewModel> PaymentStatus(ClientPaymentStatusViewModel objModel);
    }
}
