/*
 * Updates the lead whose Phone1 matches the incoming model, turning names sent by an API caller
 * into ids by looking them up in offices, lead types, categories, services, staff, states,
 * countries and languages. All reads and the write run in one ReadCommitted transaction. The
 * stored lead is merged field by field, and a null or zero incoming value keeps what is already
 * stored. The outcome goes back on the same view model as a message, a failure flag and an HTTP
 * status code; when no lead matches, nothing is written and NotFound is reported.
 */
using Briletro.Data.Contexts;
using Briletro.Data.Models;
using Briletro.Repo.ViewModels.WebAPIModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Briletro.Repo.WebRepositories
{
    public partial class WebRepository: IWebRepository
    {
        /// <summary>
        /// objModel.LeadManagementModel must be set, because every lookup reads from it. Errors are
        /// not thrown to the caller; they come back as a 500 status with the exception message.
        /// </summary>
        public async Task<LeadManagementViewModel> AddLeadByWebAPI(LeadManagementViewModel objModel)
        {
            // The using declaration disposes the transaction on every exit, so work that was never
            // committed is not kept.
            using var dbTransaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.ReadCommitted);
            try
            {
                // Ordering by Id descending means that when several leads share a phone number,
                // the one with the highest Id is updated.
                var Existslead = await dbcon.LeadManagements.OrderByDescending(_ => _.Id).FirstOrDefaultAsync(_ => _.Phone1 == objModel.LeadManagementModel.Phone1);
                if (Existslead != null)
                {
                    // When City is given, Brand, Office and City are all taken from the office
                    // with that exact name. A name with no match sets fixed defaults instead of
                    // keeping the stored values.
                    if (objModel.LeadManagementModel.City != null)
                    {
                        var office = await dbcon.Offices.FirstOrDefaultAsync(_ => _.Name == objModel.LeadManagementModel.City);
                        if (office != null)
                        {
                            Existslead.BrandId = office.BrandId;
                            Existslead.Office = office.Id.ToString();
                            Existslead.City = office.Name;
                        }
                        else
                        {
                            Existslead.BrandId = 2;
                            Existslead.Office = "1";
                            Existslead.City = "Sample Office";
                        }
                    }
                    // A lead type name that is given but not found sets Type to 1, not to the
                    // stored value.
                    if (objModel.LeadTypeName != null)
                    {
                        var leadType = await dbcon.LeadTypes.FirstOrDefaultAsync(_ => _.Type == objModel.LeadTypeName);
                        if (leadType != null)
                        {
                            Existslead.Type = leadType.Id;
                        }
                        else
                        {
                            Existslead.Type = 1;
                        }
                    }


                    // Casting the selected Id to int? makes FirstOrDefaultAsync return null rather
                    // than 0 when no row matches, so ?? keeps the stored value. For example, an
                    // unknown category name leaves CategoryId unchanged, while a missing
                    // CategoryName skips the query entirely.
                    Existslead.CategoryId = objModel.LeadManagementModel.CategoryName != null ? (sbyte?)await dbcon.Categorys.Where(_ => _.Name == objModel.LeadManagementModel.CategoryName).Select(_ => (int?)_.Id).FirstOrDefaultAsync() ?? Existslead.CategoryId : Existslead.CategoryId;
                    Existslead.ServiceId = objModel.ServiceName != null ? await dbcon.Services.Where(_ => _.Description == objModel.ServiceName).Select(_ => (int?)_.Id).FirstOrDefaultAsync() ?? Existslead.ServiceId : Existslead.ServiceId;

                    if (objModel.PartnerName != null)
                    {
                        // Only the first two space-separated words are used. "Ann Marie Lee"
                        // searches for first name "Ann" and last name "Marie". A single word "Ann"
                        // searches for an empty last name.
                        string[] fullNameString = objModel.PartnerName.Split(' ');
                        string partnerfirstName = fullNameString.Length > 0 ? fullNameString[0] : "";
                        string partnerlastName = fullNameString.Length > 1 ? fullNameString[1] : "";
                        // A staff lookup with no match leaves PartnerManager as it was.
                        Existslead.PartnerManager = await dbcon.Staff.Where(_ => _.FirstName == partnerfirstName && _.LastName == partnerlastName).Select(_ => (int?)_.Id).FirstOrDefaultAsync() ?? Existslead.PartnerManager;
                    }

                    if (objModel.ManagerName != null)
                    {
                        string[] fullNameString = objModel.ManagerName.Split(' ');
                        string managerfirstName = fullNameString.Length > 0 ? fullNameString[0] : "";
                        string managerlastName = fullNameString.Length > 1 ? fullNameString[1] : "";
                        // LeadManager is stored as a string. ?.ToString() turns a missed lookup
                        // into null, and ?? then keeps the stored value.
                        Existslead.LeadManager = (await dbcon.Staff.Where(_ => _.FirstName == managerfirstName && _.LastName == managerlastName).Select(_ => (int?)_.Id).FirstOrDefaultAsync())?.ToString() ?? Existslead.LeadManager;
                    }

                    // A TypeOfContact of 0 counts as not supplied.
                    Existslead.TypeOfContact = objModel.LeadManagementModel.TypeOfContact == 0 ? Existslead.TypeOfContact : objModel.LeadManagementModel.TypeOfContact;
                    // State is stored as an int id and Country as a string id. Both follow the
                    // same pattern: look up by name, and keep the stored value if the name is
                    // missing or unknown.
                    Existslead.State = objModel.StateName != null ? await dbcon.States.Where(_ => _.StateName == objModel.StateName).Select(_ => (int?)_.Id).FirstOrDefaultAsync() ?? Existslead.State : Existslead.State;
                    Existslead.Country = objModel.CountryName != null ? (await dbcon.Countrys.Where(_ => _.CountryName == objModel.CountryName).Select(_ => (int?)_.Id).FirstOrDefaultAsync())?.ToString() ?? Existslead.Country : Existslead.Country;


                    // Like the office and lead-type branches, an unrecognised language name resets
                    // the lead to a fixed default language instead of keeping the stored one.
                    if (objModel.LeadManagementModel.LanguageName != null)
                    {
                        var checkLanguage = await dbcon.Languages.FirstOrDefaultAsync(_ => _.Language1 == objModel.LeadManagementModel.LanguageName);
                        if (checkLanguage != null)
                        {
                            Existslead.Language = checkLanguage.Id.ToString();
                            Existslead.LanguageName = checkLanguage.Language1;
                        }
                        else
                        {
                            Existslead.Language = "1";
                            Existslead.LanguageName = "English";
                        }
                    }

                    // From here on, null counts as not supplied for reference or nullable fields
                    // and 0 counts as not supplied for numeric ids, so a caller cannot use these
                    // paths to clear a field or set it to zero.
                    Existslead.Phone2 = objModel.LeadManagementModel.Phone2 == null ? Existslead.Phone2 : objModel.LeadManagementModel.Phone2;
                    Existslead.EventId = objModel.LeadManagementModel.EventId == 0 ? Existslead.EventId : objModel.LeadManagementModel.EventId;
                    Existslead.LeadStaff = objModel.LeadManagementModel.LeadStaff == 0 ? Existslead.LeadStaff : objModel.LeadManagementModel.LeadStaff;
                    Existslead.LeadAgent = objModel.LeadManagementModel.LeadAgent == null ? Existslead.LeadAgent : objModel.LeadManagementModel.LeadAgent;
                    // Resolved with the same two-word name split as the partner and manager.
                    if (objModel.StaffName != null)
                    {
                        string[] fullNameString = objModel.StaffName.Split(' ');
                        string stafffirstName = fullNameString.Length > 0 ? fullNameString[0] : "";
                        string stafflastName = fullNameString.Length > 1 ? fullNameString[1] : "";
                        Existslead.StaffRequestedBy = await dbcon.Staff.Where(_ => _.FirstName == stafffirstName && _.LastName == stafflastName).Select(_ => (int?)_.Id).FirstOrDefaultAsync() ?? Existslead.StaffRequestedBy;
                    }

                    Existslead.AssignedStatus = objModel.LeadManagementModel.AssignedStatus == null ? Existslead.AssignedStatus : objModel.LeadManagementModel.AssignedStatus;
                    Existslead.ReferredStatus = objModel.LeadManagementModel.ReferredStatus == null ? Existslead.ReferredStatus : objModel.LeadManagementModel.ReferredStatus;
                    Existslead.ClientReference = objModel.LeadManagementModel.ClientReference == null ? Existslead.ClientReference : objModel.LeadManagementModel.ClientReference;
                    Existslead.ClientId = objModel.LeadManagementModel.ClientId == 0 ? Existslead.ClientId : objModel.LeadManagementModel.ClientId;
                    Existslead.ChatId = objModel.LeadManagementModel.ChatId == null ? Existslead.ChatId : objModel.LeadManagementModel.ChatId;
                    Existslead.LeadFor = objModel.LeadManagementModel.LeadFor == null ? Existslead.LeadFor : objModel.LeadManagementModel.LeadFor;
                    Existslead.AssignStaff = objModel.LeadManagementModel.AssignStaff == null ? Existslead.AssignStaff : objModel.LeadManagementModel.AssignStaff;
                    Existslead.AssignStaffId = objModel.LeadManagementModel.AssignStaffId == 0 ? Existslead.AssignStaffId : objModel.LeadManagementModel.AssignStaffId;
                    Existslead.CovertOfficeId = objModel.LeadManagementModel.CovertOfficeId == 0 ? Existslead.CovertOfficeId : objModel.LeadManagementModel.CovertOfficeId;
                    Existslead.SalesAgentId = objModel.LeadManagementModel.SalesAgentId == 0 ? Existslead.SalesAgentId : objModel.LeadManagementModel.SalesAgentId;
                    Existslead.LeadCallId = objModel.LeadManagementModel.LeadCallId == 0 ? Existslead.LeadCallId : objModel.LeadManagementModel.LeadCallId;

                    Existslead.FirstName = objModel.LeadManagementModel.FirstName == null ? Existslead.FirstName : objModel.LeadManagementModel.FirstName;
                    Existslead.LastName = objModel.LeadManagementModel.LastName == null ? Existslead.LastName : objModel.LeadManagementModel.LastName;
                    Existslead.CompanyName = objModel.LeadManagementModel.CompanyName == null ? Existslead.CompanyName : objModel.LeadManagementModel.CompanyName;
                    Existslead.Website = objModel.LeadManagementModel.Website == null ? Existslead.Website : objModel.LeadManagementModel.Website;
                    Existslead.Address = objModel.LeadManagementModel.Address == null ? Existslead.Address : objModel.LeadManagementModel.Address;
                    Existslead.CityName = objModel.LeadManagementModel.CityName == null ? Existslead.CityName : objModel.LeadManagementModel.CityName;
                    Existslead.Zip = objModel.LeadManagementModel.Zip == null ? Existslead.Zip : objModel.LeadManagementModel.Zip;
                    Existslead.CategoryName = objModel.LeadManagementModel.CategoryName == null ? Existslead.CategoryName : objModel.LeadManagementModel.CategoryName;
                    Existslead.Message = objModel.LeadManagementModel.Message == null ? Existslead.Message : objModel.LeadManagementModel.Message;
                    Existslead.Phone1 = objModel.LeadManagementModel.Phone1 == null ? Existslead.Phone1 : objModel.LeadManagementModel.Phone1;
                    // The condition is written the other way round, but the rule is the same: a
                    // supplied AppointmentTime wins.
                    Existslead.AppointmentTime = objModel.LeadManagementModel.AppointmentTime != null ? objModel.LeadManagementModel.AppointmentTime : Existslead.AppointmentTime;
                    Existslead.Timezone = objModel.LeadManagementModel.Timezone == null ? Existslead.Timezone : objModel.LeadManagementModel.Timezone;
                    // Built from the merged names, so a stored first name is reused when only the
                    // last name is sent. If both are null, string concatenation gives a single
                    // space.
                    Existslead.LeadName = Existslead.FirstName + " " + Existslead.LastName;
                    // Update marks every property as modified, so all columns are written, not
                    // only the ones that changed.
                    dbcon.LeadManagements.Update(Existslead);
                    await dbcon.SaveChangesAsync();
                    // The response carries the updated entity, including any ids and defaults
                    // resolved above.
                    objModel.LeadManagementModel = Existslead;
                    objModel.Massage = "Lead Successfully Updated";
                    objModel.FailureStatus = false;
                    objModel.StatusCode = (int)HttpStatusCode.OK;
                }
                else
                {
                    objModel.Massage = "Lead Not Found";
                    objModel.FailureStatus = true;
                    objModel.StatusCode = (int)HttpStatusCode.NotFound;
                }
                // The commit runs on both paths; on the not-found path it only ends a transaction
                // that made no writes.
                await dbTransaction.CommitAsync();
            }

            catch (Exception ex)
            {
                // The rollback undoes anything SaveChangesAsync wrote before the failure. The raw
                // exception message is passed back to the caller in Massage.
                await dbTransaction.RollbackAsync();
                objModel.FailureStatus = true;
                objModel.Massage = ex.Message;
                objModel.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            // The same objModel instance that came in is returned, carrying the status fields set
            // on whichever path ran.
            return objModel;
        }
    }
}
