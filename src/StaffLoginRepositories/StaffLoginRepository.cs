/*
 * Reads reference lists (countries, client interests, languages and professions) and records staff
 * login confirmations through an Entity Framework Core DataContext. Each method opens a
 * serializable transaction, fills the view model it was given with data, a message and a status
 * code, and returns that same model instead of throwing. Status 200 means rows were found or
 * saved, 404 means an empty list or no matching guest user, and 500 means an exception whose
 * message is copied into the model. FailureStatus is true only in the 500 case. Setup is the only
 * method that writes and the only one that commits.
 */
using Briletro.Data.Contexts;
using Briletro.Data.Models;
using Briletro.Repo.ViewModels;
using Briletro.Repo.ViewModels.StaffSetupGetModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briletro.Repo.StaffLoginRepositories
{
    /// <summary>
    /// Every public method follows the same pattern: it takes a view model, sets its result fields
    /// and returns the same instance.
    /// </summary>
    public class StaffLoginRepository : IStaffLoginRepositories
    {
        /// <summary>
        /// A single context injected at construction and shared by all methods, so calls on one
        /// repository instance run against the same connection and change tracker.
        /// </summary>
        private readonly DataContext dbcon;
        public StaffLoginRepository(DataContext dbcon)
        {
            this.dbcon = dbcon;
        }


        public async Task<CountryListViewModel> GetCountries(CountryListViewModel objModel)
        {
            // The transaction is disposed when the method ends because of the using declaration.
            // The catch block rolls it back explicitly before reporting the error.
            using var Transaction = await this.dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                // Sorted ascending by SortOrder, so callers receive countries in the configured
                // display order rather than insertion order.
                var CountryList = await this.dbcon.Countrys.OrderBy(_=>_.SortOrder).ToListAsync();
                // An empty table takes the 404 branch, and CountryList keeps whatever value the
                // caller passed in.
                if (CountryList.Any())
                {
                    objModel.CountryList = CountryList;
                    objModel.Massage = "Country List Data Fetched";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = 200;
                }
                else
                {
                    objModel.FailureStatus = false;
                    objModel.Massage = "Data Not Found";
                    objModel.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                // Rolls back before the exception details are written into the model. The message
                // text is returned to the caller as Massage.
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }
            return objModel;


        }

        public async Task<InterestListViewModel> GetInterests(InterestListViewModel objModel)
        {
            using var Transaction = await this.dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                // No filter is applied, so every client interest row is returned in database
                // order.
                var interestList = await this.dbcon.ClientInterestedAreas.ToListAsync();
                if (interestList.Any())
                {
                    objModel.clientInterestedAreaList = interestList;
                    objModel.Massage = "Client Interests Data Fetched";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = 200;
                }
                else
                {
                    objModel.FailureStatus = false;
                    objModel.Massage = "Data Not Found";
                    objModel.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }
            return objModel;


        }

        public async Task<LanguageListViewModel> GetLanguages(LanguageListViewModel objModel)
        {
            using var Transaction = await this.dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                // Only rows whose integer Status equals 1 are returned. A table containing only
                // other statuses gives 404.
                var languagesList = await this.dbcon.Languages.Where(_=>_.Status == 1).ToListAsync();
                if (languagesList.Any())
                {
                    objModel.Languages = languagesList;
                    objModel.Massage = "Language List Fetched";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = 200;
                }
                else
                {
                    objModel.FailureStatus = false;
                    objModel.Massage = "Data Not Found";
                    objModel.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }
            return objModel;


        }


        public async Task<StaffLoginSetupViewModel> Setup(StaffLoginSetupViewModel objModel)
        {
            using var Transaction = await this.dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                if (objModel.StaffData != null)
                {
                    // A guest user matches only when StaffId, ClientType and ClientId all equal
                    // the incoming StaffData. A partial match counts as not found.
                    var guestUser = await this.dbcon.GuestUserLists.
                        FirstOrDefaultAsync(_ => _.StaffId == objModel.StaffData.StaffId && _.ClientType == objModel.StaffData.ClientType && _.ClientId == objModel.StaffData.ClientId);
                    if(guestUser != null)
                    {
                        // The new confirmation record and the guest user's status change are saved
                        // together by the single SaveChangesAsync call. Inside the serializable
                        // transaction, they either commit together or are rolled back together.
                        this.dbcon.GuestClientConfirmationDatums.Add(objModel.StaffData);
                        guestUser.VerificationStatus = "1";
                        this.dbcon.GuestUserLists.Update(guestUser);
                        await this.dbcon.SaveChangesAsync();
                        // Looked up after saving, but inside the same transaction. If no Staff row
                        // has this id, BrandName becomes null while the status is still 200.
                        objModel.BrandName = await this.dbcon.Staff.Where(_=>_.Id == objModel.StaffData.StaffId).Select(_=>_.ClientBrand).FirstOrDefaultAsync();
                        objModel.Massage = "Staff Login Data Saved";
                        objModel.FailureStatus = false;
                        objModel.StatusCode = 200;
                    }
                    else
                    {
                        // No row is written on this path. The commit below therefore persists
                        // nothing, and FailureStatus stays false.
                        objModel.FailureStatus = false;
                        objModel.Massage = "Staff Data Adding Failed";
                        objModel.StatusCode = 404;
                    }

                    // Reached on both the found and not-found paths. When StaffData is null,
                    // neither this commit nor any status assignment runs, and the model is
                    // returned unchanged.
                    await Transaction.CommitAsync();
                }
            }
            catch (Exception ex)
            {
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }
            return objModel;


        }

        public async Task<ProfessionListViewModel> GetProfessions(ProfessionListViewModel objModel)
        {
            using var Transaction = await this.dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
            try
            {
                // Here Status is compared with the string "0", unlike the integer comparison used
                // for languages. Only those profession rows are returned.
                var ProfessionList = await this.dbcon.ProfessionLists.Where(_=>_.Status == "0").ToListAsync();
                if (ProfessionList.Any())
                {
                        objModel.ProfessionListView = ProfessionList;
                        objModel.Massage = "Profession List Data Fetched";
                        objModel.FailureStatus = false;
                        objModel.StatusCode = 200;
                }
                else
                {
                    objModel.FailureStatus = false;
                    objModel.Massage = "Data Not Found";
                    objModel.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                await Transaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = 500;
            }
            return objModel;


        }

    }
}
