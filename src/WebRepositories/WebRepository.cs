/*
 * Serves office, staff and service data out of the shared database context dbcon and packs the
 * results into view models for the web API. GetServices and GetStaffHistory each open a
 * serializable transaction, run one query, and copy a status code, a message and the fetched rows
 * onto the returned model. On an exception they roll back and return status 500 with the exception
 * text instead. GetServicePriceList turns every active service into one Service per priced state,
 * using CreateService. CreateExcelFile writes such a list to a single-sheet workbook held in
 * memory.
 */
using System.Data;
using System.Linq.Expressions;
using Briletro.Data.Contexts;
using Briletro.Data.Models;
using Briletro.Repo.HelperModels.TokenHelper;
using Briletro.Repo.ViewModels.StaffHistoryModels;
using Briletro.Repo.ViewModels.WebAPIModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using OfficeOpenXml;

namespace Briletro.Repo.WebRepositories;

public partial class WebRepository : IWebRepository
{
    /// <summary>
    /// Fills the caller's model in place and returns that same instance, so any fields the caller
    /// set beforehand, such as OfficeId, are still there in the response.
    /// </summary>
    public async Task<OfficeLicenseServiceViewModel> GetServices(OfficeLicenseServiceViewModel objModel)
    {
        // The transaction is never committed on the success path. It only brackets the read, is
        // rolled back in the catch block and is disposed in the finally block.
        var Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable);
        try
        {
            // Only rows for this office whose IsServiceTaken flag equals the lowercase string "y"
            // are kept, ordered by CategoryId, so other casings or values are excluded.
            var listModel = await dbcon.LicenseeOfficeServices.Where(_ => _.OfficeId == objModel.OfficeId && _.IsServiceTaken == "y").OrderBy(_ => _.CategoryId).ToListAsync();


            // With no matching rows, ServiceList is left as the caller supplied it rather than
            // replaced by an empty list, while the status still reports success.
            if (listModel.Any())
            {
                objModel.ServiceList = listModel;
            }

            // A fresh token is issued only on the success path. When an exception is caught, Token
            // keeps whatever value the caller sent.
            objModel.Token = tokenmanage.CreateToken();
            objModel.FailureStatus = false;
            objModel.StatusCode = 200;
            objModel.Massage = "Services Fetched";
        }
        catch (Exception ex)
        {
            // Rolls back before the failure fields are set. If the rollback itself throws, that
            // exception leaves the method and the model is not returned.
            await Transaction.RollbackAsync();
            objModel.FailureStatus = true;
       
            objModel.Massage = ex.Message;
            objModel.StatusCode = 500;
        }
        finally
        {
            // Runs after both success and failure, so the transaction is released whichever path
            // was taken.
            if (Transaction != null) await Transaction.DisposeAsync();
        }

        return objModel;
    }

    /// <summary>
    /// Returns a new StaffHistoryListViewModel rather than the input model, holding one page of
    /// VStaffHistorys rows ordered by Id.
    /// </summary>
    public async Task<StaffHistoryListViewModel> GetStaffHistory(StaffHistoryInputModel objModel)
    {
        var Transaction = await dbcon.Database.BeginTransactionAsync(IsolationLevel.Serializable);
        // Created before the try block so the catch block can set its failure fields and the
        // method can return it from either path.
        var newList = new StaffHistoryListViewModel();
        try
        {
          
            // Missing paging values default to page 1 with 10 rows. The defaults are written back
            // onto the caller's input object.
            objModel.PageSize ??= 10;
            objModel.PageNumber ??= 1;
            // Skip is (PageNumber - 1) * PageSize. For example, PageNumber 3 and PageSize 10 skip
            // 20 rows and take the next 10, so it returns the 21st to 30th rows by Id.
            var listModel = await dbcon.VStaffHistorys.OrderBy(_ => _.Id).Skip((objModel.PageNumber.Value - 1) * objModel.PageSize.Value)
                .Take(objModel.PageSize.Value).ToListAsync();


            // When the requested page has no rows, none of the status fields are assigned, so
            // FailureStatus, StatusCode and Massage keep whatever values a new
            // StaffHistoryListViewModel starts with.
            if (listModel.Any())
            {
                newList.StaffHistoryList = listModel;
                newList.FailureStatus = false;
                newList.StatusCode = 200;
                newList.Massage = "Staff History Fetched";
               
            }

           
        }
        catch (Exception ex)
        {
            // Same failure handling as GetServices: roll back, then report 500 with the exception
            // message.
            await Transaction.RollbackAsync();
            newList.FailureStatus = true;
            newList.Massage = ex.Message;
            newList.StatusCode = 500;
        }
        finally
        {
            if (Transaction != null) await Transaction.DisposeAsync();
        }

        return newList;
    }
      /// <summary>
      /// Builds a flat price list with one entry per service and state pair. A service with no
      /// matching state rows adds nothing to the list. The method issues one extra query per active
      /// service, and it opens no transaction and handles no exceptions, so any database error
      /// reaches the caller.
      /// </summary>
      public async Task<List<Service>>  GetServicePriceList()
        {
            List<Service> newList = new List<Service>();

            // Only services whose IsActive equals the string "y" are priced.
            var servicesList = await dbcon.Services.Where(_ => _.IsActive == "y").ToListAsync();

            if (servicesList.Any())
            {
                foreach (var service in servicesList)
                {
                    // Service id 1 takes its per-state prices from NewCompanySetups rather than
                    // from the other two tables. Only setups with StateStatus 1 are used.
                    if (service.Id == 1)
                    {
                        var companySetupList = await dbcon.NewCompanySetups.Where(_ => _.StateStatus == 1)
                            .ToListAsync();

                        foreach (var companySetup in companySetupList)
                        {
                            var newService = CreateService(service, companySetup.RetailPrice, companySetup.StateName, companySetup.StateId); 
                            newList.Add(newService);
                         

                        }
                    }
                    else if(service.Id == 52 || service.Id == 167 || service.Id == 238 || service.Id == 239 || service.Id == 240 || service.Id == 241 || service.Id == 242)
                    {
                   
                            // This group of listed ids is priced from ServicePricingSetups,
                            // filtered both to this service and to StateStatus 1.
                            var servicePricingSetupList = await dbcon.ServicePricingSetups.Where(_ => _.StateStatus == 1 && _.ServiceId == service.Id)
                                .ToListAsync();
                            
                            foreach (var servicePricingSetup in servicePricingSetupList)
                            {
                                var newService = CreateService(service, servicePricingSetup.RetailPrice, servicePricingSetup.StateName, servicePricingSetup.StateId);
                                newList.Add(newService);
                          

                            }
                    }
                    else
                    {
                        // Every other service is priced from ServiceByStates. Unlike the other two
                        // branches, there is no StateStatus filter here, so every state row for
                        // the service is used.
                        var serviceByStatesList = await dbcon.ServiceByStates
                            .Where(_ => _.ServiceId == service.Id).ToListAsync();

                        foreach (var serviceByStates in serviceByStatesList)
                        {
                            
                            var newService = CreateService(service, serviceByStates.RetailPrice, serviceByStates.StateName, serviceByStates.StateId);
                            newList.Add(newService);
                        
                        }

                    }
                    

                }
            }

            // OrderBy is a stable sort, so entries with the same StateId keep the order in which
            // the services were fetched.
            return newList.OrderBy(c=>c.StateId).ToList();
 

           
                   
        }

    /// <summary>
    /// Returns a new Service, leaving the entity that was passed in unchanged. It assigns the three
    /// state fields from the arguments and copies each other listed property as is, so one source
    /// service can produce many state-specific entries.
    /// </summary>
    public Service CreateService(Service service, decimal stateRetailPrice, string stateName, int stateId)
    {
        return new Service()
        {
            StateRetailPrice = stateRetailPrice,
            StateId = stateId,
            StateName = stateName,
            CategoryId = service.CategoryId,
            Id = service.Id,
            Description = service.Description,
            Ideas = service.Ideas,
            Icon = service.Icon,
            Title = service.Title,
            Tutorials = service.Tutorials,
            FixedCost = service.FixedCost,
            RetailPrice = service.RetailPrice,
            PerAccountCost = service.PerAccountCost,
            TransactionCost100 = service.TransactionCost100,
            RoyaltyPercentage = service.RoyaltyPercentage,
            ServicePercentage = service.ServicePercentage,
            ServiceCost = service.ServiceCost,
            Dept = service.Dept,
            Status = service.Status,
            ResponsibleAssign = service.ResponsibleAssign,
            FranciseStaff = service.FranciseStaff,
            ClientTypeAssign = service.ClientTypeAssign,
            Note = service.Note,
            IsActive = service.IsActive,
            IsRecurring = service.IsRecurring,
            WillCreateProject = service.WillCreateProject,
            ServiceByState = service.ServiceByState,
            Pattern = service.Pattern,
            PaymentMethod = service.PaymentMethod,
            IsComplete = service.IsComplete,
            PaymentMethodMonthly = service.PaymentMethodMonthly,
            PaymentMethodQuarterly = service.PaymentMethodQuarterly,
            PaymentMethodYearly = service.PaymentMethodYearly,
            BillTimeService = service.BillTimeService,
            LeafcloudFolderAssociateId = service.LeafcloudFolderAssociateId,
            ProposalText = service.ProposalText,
            LeafcloudBusinessFolderAssociateId = service.LeafcloudBusinessFolderAssociateId,
            LeafcloudIndividualFolderAssociateId = service.LeafcloudIndividualFolderAssociateId
        };
    }
    /// <summary>
    /// Row 1 holds 38 headers. The service at list index i goes to worksheet row i + 2, so index 0
    /// lands on row 2. An empty list produces a sheet with only the header row.
    /// </summary>
    private MemoryStream CreateExcelFile(List<Service> services)
    {
        var stream = new MemoryStream();
        // The package is disposed when the using block ends, but the stream is created outside it
        // and stays open for the caller, who is responsible for disposing it.
        using (var package = new ExcelPackage())
        {
            // The worksheet name is fixed, so each call produces a workbook with exactly one sheet
            // of this name.
            var worksheet = package.Workbook.Worksheets.Add("ServicePriceList");

            // Add headers row
            worksheet.Cells[1, 1].Value = "Id";
            worksheet.Cells[1, 2].Value = "CategoryId";
            worksheet.Cells[1, 3].Value = "Description";
            worksheet.Cells[1, 4].Value = "Ideas";
            worksheet.Cells[1, 5].Value = "Icon";
            worksheet.Cells[1, 6].Value = "Title";
            worksheet.Cells[1, 7].Value = "Tutorials";
            worksheet.Cells[1, 8].Value = "FixedCost";
            worksheet.Cells[1, 9].Value = "RetailPrice";
            worksheet.Cells[1, 10].Value = "PerAccountCost";
            worksheet.Cells[1, 11].Value = "TransactionCost100";
            worksheet.Cells[1, 12].Value = "RoyaltyPercentage";
            worksheet.Cells[1, 13].Value = "ServicePercentage";
            worksheet.Cells[1, 14].Value = "ServiceCost";
            worksheet.Cells[1, 15].Value = "Dept";
            worksheet.Cells[1, 16].Value = "Status";
            worksheet.Cells[1, 17].Value = "ResponsibleAssign";
            worksheet.Cells[1, 18].Value = "FranciseStaff";
            worksheet.Cells[1, 19].Value = "ClientTypeAssign";
            worksheet.Cells[1, 20].Value = "Note";
            worksheet.Cells[1, 21].Value = "IsActive";
            worksheet.Cells[1, 22].Value = "IsRecurring";
            worksheet.Cells[1, 23].Value = "WillCreateProject";
            worksheet.Cells[1, 24].Value = "ServiceByState";
            worksheet.Cells[1, 25].Value = "Pattern";
            worksheet.Cells[1, 26].Value = "PaymentMethod";
            worksheet.Cells[1, 27].Value = "IsComplete";
            worksheet.Cells[1, 28].Value = "PaymentMethodMonthly";
            worksheet.Cells[1, 29].Value = "PaymentMethodQuarterly";
            worksheet.Cells[1, 30].Value = "PaymentMethodYearly";
            worksheet.Cells[1, 31].Value = "BillTimeService";
            worksheet.Cells[1, 32].Value = "LeafcloudFolderAssociateId";
            worksheet.Cells[1, 33].Value = "ProposalText";
            worksheet.Cells[1, 34].Value = "LeafcloudBusinessFolderAssociateId";
            worksheet.Cells[1, 35].Value = "LeafcloudIndividualFolderAssociateId";

            // Columns 36 to 38 hold the per-state values that CreateService adds. The header order
            // here must match the column numbers used in the data loop below.
            worksheet.Cells[1, 36].Value = "StateRetailPrice";
            worksheet.Cells[1, 37].Value = "StateName";
            worksheet.Cells[1, 38].Value = "StateId";
          

            // Add data rows
            for (int i = 0; i < services.Count; i++)
            {
                var service = services[i];
                // Worksheet cells are 1-based and row 1 is the header row, so the zero-based index
                // i is shifted by 2.
                worksheet.Cells[i + 2, 1].Value = service.Id;
                worksheet.Cells[i + 2, 2].Value = service.CategoryId;
                worksheet.Cells[i + 2, 3].Value = service.Description;
                worksheet.Cells[i + 2, 4].Value = service.Ideas;
                worksheet.Cells[i + 2, 5].Value = service.Icon;
                worksheet.Cells[i + 2, 6].Value = service.Title;
                worksheet.Cells[i + 2, 7].Value = service.Tutorials;
                worksheet.Cells[i + 2, 8].Value = service.FixedCost;
                worksheet.Cells[i + 2, 9].Value = service.RetailPrice;
                worksheet.Cells[i + 2, 10].Value = service.PerAccountCost;
                worksheet.Cells[i + 2, 11].Value = service.TransactionCost100;
                worksheet.Cells[i + 2, 12].Value = service.RoyaltyPercentage;
                worksheet.Cells[i + 2, 13].Value = service.ServicePercentage;
                worksheet.Cells[i + 2, 14].Value = service.ServiceCost;
                worksheet.Cells[i + 2, 15].Value = service.Dept;
                worksheet.Cells[i + 2, 16].Value = service.Status;
                worksheet.Cells[i + 2, 17].Value = service.ResponsibleAssign;
                worksheet.Cells[i + 2, 18].Value = service.FranciseStaff;
                worksheet.Cells[i + 2, 19].Value = service.ClientTypeAssign;
                worksheet.Cells[i + 2, 20].Value = service.Note;
                worksheet.Cells[i + 2, 21].Value = service.IsActive;
                worksheet.Cells[i + 2, 22].Value = service.IsRecurring;
                worksheet.Cells[i + 2, 23].Value = service.WillCreateProject;
                worksheet.Cells[i + 2, 24].Value = service.ServiceByState;
                worksheet.Cells[i + 2, 25].Value = service.Pattern;
                worksheet.Cells[i + 2, 26].Value = service.PaymentMethod;
                worksheet.Cells[i + 2, 27].Value = service.IsComplete;
                worksheet.Cells[i + 2, 28].Value = service.PaymentMethodMonthly;
                worksheet.Cells[i + 2, 29].Value = service.PaymentMethodQuarterly;
                worksheet.Cells[i + 2, 30].Value = service.PaymentMethodYearly;
                worksheet.Cells[i + 2, 31].Value = service.BillTimeService;
                worksheet.Cells[i + 2, 32].Value = service.LeafcloudFolderAssociateId;
                worksheet.Cells[i + 2, 33].Value = service.ProposalText;
                worksheet.Cells[i + 2, 34].Value = service.LeafcloudBusinessFolderAssociateId;
                worksheet.Cells[i + 2, 35].Value = service.LeafcloudIndividualFolderAssociateId;
                worksheet.Cells[i + 2, 36].Value = service.StateRetailPrice;
                worksheet.Cells[i + 2, 37].Value = service.StateName;
                worksheet.Cells[i + 2, 38].Value = service.StateId;
               
            }

            // Save to memory stream
            package.SaveAs(stream);
        }


        // SaveAs leaves the stream positioned at its end. Rewinding it lets the caller read the
        // workbook from the first byte.
        stream.Position = 0;
        return stream;
    }

}
