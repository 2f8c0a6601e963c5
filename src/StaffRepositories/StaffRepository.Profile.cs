/*
 * Handles staff login, staff lookup by id and a client summary. Each reports its outcome on the
 * model it was given instead of throwing: FailureStatus, Massage and StatusCode carry success
 * (200), not found (401 at login, else 404) or a caught exception (500 with its message).
 * LoginStaff and GetStaffById share FillProfile to load the profile, and only a successful login
 * also gets a JWT from the token manager.
 */
using System.Security.Cryptography;
using System.Text;
using Briletro.Repo.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Briletro.Repo.StaffRepositories
{
    public partial class StaffRepository : IStaffRepository
    {
        public async Task<StaffViewModel> LoginStaff(StaffViewModel model)
        {
            try
            {
                // Both reads are null-conditional, so a request without staffview falls through to
                // the 401 reply rather than throwing.
                var user = model.staffview?.User;
                var password = model.staffview?.Password;
                // Passwords are stored as the lower-case hex of their MD5 hash.
                var hash = string.IsNullOrEmpty(password) ? null : Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(password))).ToLowerInvariant();
                // An empty user or password skips the query. The compared hash is 32 hex
                // characters (16 MD5 bytes), and only rows with Status 1 and IsDelete "n" match,
                // so an unknown user, a wrong password and an inactive or deleted account all get
                // the same 401.
                var staff = string.IsNullOrEmpty(user) || hash == null ? null
                    : await dbcon.Staff.FirstOrDefaultAsync(_ => _.User == user && _.Password == hash && _.Status == 1 && _.IsDelete == "n");
                if (staff == null)
                {
                    model.FailureStatus = true;
                    model.Massage = "Invalid User Or Password";
                    model.StatusCode = 401;
                    return model;
                }
                // FillProfile sets the 200 status, and the token is made after it, so if loading
                // the profile throws, the reply is 500 with no token.
                await FillProfile(model, staff);
                model.Token = tokenmanage.CreateJWTToken(staff);
                model.Massage = "Login Successful";
            }
            catch (Exception ex)
            {
                model.FailureStatus = true;
                model.Massage = ex.Message;
                model.StatusCode = 500;
            }
            return model;
        }

        public async Task<StaffViewModel> GetStaffById(StaffViewModel model)
        {
            try
            {
                var staff = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == model.staffview.Id);
                if (staff == null)
                {
                    // Not found is not flagged as a failure here: FailureStatus stays false and
                    // only the 404 tells the caller. A missing staffview makes the query fail,
                    // which gives 500 instead.
                    model.FailureStatus = false;
                    model.Massage = "Data Not Found";
                    model.StatusCode = 404;
                    return model;
                }
                await FillProfile(model, staff);
                model.Massage = "Staff Data Fetched";
            }
            catch (Exception ex)
            {
                model.FailureStatus = true;
                model.Massage = ex.Message;
                model.StatusCode = 500;
            }
            return model;
        }

        // The staff row with its guest-user row, setup status (what Setup sets), brand and office.
        private async Task FillProfile(StaffViewModel model, Briletro.Data.Models.Staff staff)
        {
            // The caller's staffview is replaced by the stored row, so input fields sent with the
            // request are not kept.
            model.staffview = staff;
            model.guestInfo = await dbcon.GuestUserLists.FirstOrDefaultAsync(_ => _.StaffId == staff.Id);
            // Setup counts as done only when a guest row exists and its VerificationStatus is the
            // string "1"; with no guest row this is false.
            model.ClientSetupStatus = model.guestInfo?.VerificationStatus == "1";
            model.BrandName = staff.ClientBrand;
            // Only the first office link the database returns is used, so a staff member linked to
            // several offices gets one of them.
            var officeId = await dbcon.OfficeStaffs.Where(_ => _.StaffId == staff.Id).Select(_ => _.OfficeId).FirstOrDefaultAsync();
            model.officeInfo = await dbcon.Offices.FirstOrDefaultAsync(_ => _.Id == officeId);
            model.FailureStatus = false;
            model.StatusCode = 200;
        }

        public async Task<IndividualCompanyViewModel> IndividualClientInfo(IndividualCompanyViewModel model)
        {
            try
            {
                var clientId = model.GuestInfo.ClientId;
                // invoiceType is both the found flag and the InvoiceInfos Type filter. It is 1 for
                // a company and 2 for an individual. It stays 0, giving the 404 below, when
                // ClientType is neither string exactly (the comparison is case-sensitive) or no
                // row matched.
                int invoiceType = 0;
                if (model.GuestInfo.ClientType == "company")
                {
                    model.companyInfo = await dbcon.Companys.FirstOrDefaultAsync(_ => _.Id == clientId);
                    if (model.companyInfo != null)
                    {
                        invoiceType = 1;
                        model.companyTypeInfo = await dbcon.CompanyTypes.FirstOrDefaultAsync(_ => _.Id == model.companyInfo.Type);
                        model.stateInfo = await dbcon.States.FirstOrDefaultAsync(_ => _.Id == model.companyInfo.State);
                    }
                }
                else if (model.GuestInfo.ClientType == "individual")
                {
                    model.individualInfo = await dbcon.Individuals.FirstOrDefaultAsync(_ => _.Id == clientId);
                    if (model.individualInfo != null)
                    {
                        invoiceType = 2;
                        model.languageInfo = await dbcon.Languages.FirstOrDefaultAsync(_ => _.Id == model.individualInfo.Language);
                        model.residenseInfo = await dbcon.Countrys.FirstOrDefaultAsync(_ => _.Id == model.individualInfo.CountryResidence);
                        model.CitizenInfo = await dbcon.Countrys.FirstOrDefaultAsync(_ => _.Id == model.individualInfo.CountryCitizenship);
                    }
                }
                if (invoiceType == 0)
                {
                    model.FailureStatus = false;
                    model.Massage = "Data Not Found";
                    model.StatusCode = 404;
                    return model;
                }
                // Billed is what the invoices total; pending is that less what AddPayment recorded as collected.
                var invoices = await dbcon.InvoiceInfos.Where(_ => _.Type == invoiceType && _.ClientId == clientId).ToListAsync();
                // A TotalAmount that Convert.ToDecimal can't convert throws and is reported as
                // 500. For example, totals 100 and 50 with ActualTotalPrice 60 and 50 give
                // BilledAmount 150, PendingAmount 40 and TotalOrders 2. No invoices give 0, 0 and
                // 0.
                var billed = invoices.Sum(_ => Convert.ToDecimal(_.TotalAmount));
                model.PaymentDetails = new PaymentInfo
                {
                    BilledAmount = billed,
                    PendingAmount = billed - invoices.Sum(_ => _.ActualTotalPrice),
                    TotalOrders = invoices.Count
                };
                model.Massage = "Client Data Fetched";
                model.FailureStatus = false;
                model.StatusCode = 200;
            }
            catch (Exception ex)
            {
                model.FailureStatus = true;
                model.Massage = ex.Message;
                model.StatusCode = 500;
            }
            return model;
        }
    }
}
