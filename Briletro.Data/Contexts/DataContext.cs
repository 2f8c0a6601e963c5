/*
 * EF Core context exposing one DbSet per entity. Program registers it with a MariaDB connection
 * and calls EnsureCreated on it before serving requests. Links between rows, such as
 * ActionNote.ActionId, are plain properties, so EF creates no foreign keys for them and nothing in
 * the database enforces them.
 */
using Briletro.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace Briletro.Data.Contexts
{
    /// <summary>
    /// By convention, table names follow the DbSet property names. So Categorys, Companys and Staff
    /// are the names EnsureCreated gives those tables, and renaming a property changes the table EF
    /// expects to find.
    /// </summary>
    public class DataContext : DbContext
    {
        /// <summary>
        /// The options carry the provider and connection string set by AddDbContext in Program, and
        /// they take effect only by being passed to the base constructor.
        /// </summary>
        public DataContext(DbContextOptions<DataContext> options) : base(options) { }

        /// <summary>
        /// By convention, each entity's Id is its primary key, even where another id property
        /// exists (ActionClientList.ActionId). Integer keys are generated by the database on
        /// insert, so a new row leaves Id at 0.
        /// </summary>
        public DbSet<ActionClientList> ActionClientLists { get; set; }
        public DbSet<ActionNote> ActionNotes { get; set; }
        public DbSet<ActionStaff> ActionStaffs { get; set; }
        /// <summary>
        /// Written as Models.Action so the name cannot resolve to the System.Action delegate.
        /// </summary>
        public DbSet<Models.Action> Actions { get; set; }
        public DbSet<AzureFolderStatusForClient> AzureFolderStatusForClients { get; set; }
        public DbSet<AzureRenameFolderName> AzureRenameFolderNames { get; set; }
        public DbSet<Brand> Brands { get; set; }
        public DbSet<BriletroNotificationSetting> BriletroNotificationSettings { get; set; }
        public DbSet<Category> Categorys { get; set; }
        public DbSet<ClientInterestedArea> ClientInterestedAreas { get; set; }
        public DbSet<ClientNotification> ClientNotifications { get; set; }
        public DbSet<Collection> Collections { get; set; }
        public DbSet<Company> Companys { get; set; }
        public DbSet<CompanyType> CompanyTypes { get; set; }
        public DbSet<ConnectProjectWithInvoice> ConnectProjectWithInvoices { get; set; }
        public DbSet<ContactInfoType> ContactInfoTypes { get; set; }
        public DbSet<ContactInfo> ContactInfos { get; set; }
        public DbSet<Country> Countrys { get; set; }
        public DbSet<Coupon> Coupons { get; set; }
        public DbSet<FolderOrderMaintainTable> FolderOrderMaintainTables { get; set; }
        public DbSet<GeneralNotification> GeneralNotifications { get; set; }
        public DbSet<GovtDocumentSigningTemplate> GovtDocumentSigningTemplates { get; set; }
        public DbSet<GovtSigningTransaction> GovtSigningTransactions { get; set; }
        public DbSet<GuestClientConfirmationDatum> GuestClientConfirmationDatums { get; set; }
        public DbSet<GuestUserList> GuestUserLists { get; set; }
        public DbSet<Individual> Individuals { get; set; }
        public DbSet<InternalDatum> InternalDatums { get; set; }
        public DbSet<InvoiceInfo> InvoiceInfos { get; set; }
        public DbSet<InvoiceRecurringPlan> InvoiceRecurringPlans { get; set; }
        public DbSet<Language> Languages { get; set; }
        public DbSet<LeadInteraction> LeadInteractions { get; set; }
        public DbSet<LeadManagement> LeadManagements { get; set; }
        public DbSet<LeadType> LeadTypes { get; set; }
        public DbSet<LicenseeOfficeService> LicenseeOfficeServices { get; set; }
        public DbSet<ManageDocumentType> ManageDocumentTypes { get; set; }
        public DbSet<NewCompanySetup> NewCompanySetups { get; set; }
        public DbSet<NewsAndUpdate> NewsAndUpdates { get; set; }
        public DbSet<Note> Notes { get; set; }
        public DbSet<OfficeStaff> OfficeStaffs { get; set; }
        public DbSet<Office> Offices { get; set; }
        public DbSet<Order> Orders { get; set; }
        public DbSet<PaymentHistory> PaymentHistorys { get; set; }
        public DbSet<PaymentType> PaymentTypes { get; set; }
        public DbSet<ProfessionList> ProfessionLists { get; set; }
        public DbSet<ReferredBySource> ReferredBySources { get; set; }
        public DbSet<ServiceByState> ServiceByStates { get; set; }
        public DbSet<ServicePricingSetup> ServicePricingSetups { get; set; }
        public DbSet<ServiceRequest> ServiceRequests { get; set; }
        public DbSet<Service> Services { get; set; }
        public DbSet<SetupLeafcloudForClient> SetupLeafcloudForClients { get; set; }
        public DbSet<SharepointFileStructureLocalReference> SharepointFileStructureLocalReferences { get; set; }
        public DbSet<SignnowConfiguration> SignnowConfigurations { get; set; }
        public DbSet<SosNotificationStaff> SosNotificationStaffs { get; set; }
        public DbSet<SosNotification> SosNotifications { get; set; }
        public DbSet<Staff> Staff { get; set; }
        public DbSet<State> States { get; set; }
        public DbSet<TaskIpForSigantureCoordinate> TaskIpForSigantureCoordinates { get; set; }
        public DbSet<TaxReturnCompletedDocument> TaxReturnCompletedDocuments { get; set; }
        public DbSet<TaxReturnSigningTemplate> TaxReturnSigningTemplates { get; set; }
        public DbSet<TaxReturnSigningTransaction> TaxReturnSigningTransactions { get; set; }
        public DbSet<TempEmailResponse> TempEmailResponses { get; set; }
        public DbSet<TempPaypalPaymentTrack> TempPaypalPaymentTracks { get; set; }
        public DbSet<Title> Titles { get; set; }
        public DbSet<TrackingLog> TrackingLogs { get; set; }
        public DbSet<VStaffHistory> VStaffHistorys { get; set; }
        public DbSet<WebMember> WebMembers { get; set; }

        // Times the code leaves to the database when it inserts these rows.
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Each default becomes part of the column definition when EnsureCreated creates the
            // table, with microsecond precision. On insert, EF omits a property that still holds
            // its CLR default, and the column fills it instead. For example, a new Action with
            // CreationDate left at DateTime.MinValue gets the server's current time, while one set
            // to a real date keeps that date. For the nullable ActionNote.AddedAt, the trigger is
            // null.
            modelBuilder.Entity<Models.Action>().Property(_ => _.CreationDate).HasDefaultValueSql("CURRENT_TIMESTAMP(6)");
            modelBuilder.Entity<TrackingLog>().Property(_ => _.CreatedTime).HasDefaultValueSql("CURRENT_TIMESTAMP(6)");
            modelBuilder.Entity<ActionNote>().Property(_ => _.AddedAt).HasDefaultValueSql("CURRENT_TIMESTAMP(6)");
        }
    }
}
