/*
 * Catalogue service with description, costs, payment methods, assignment and staff fields, folder
 * association ids, tutorials and status. Most prices, costs and percentages are strings, so any
 * calculation with them starts by parsing.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Briletro.Data.Models
{
    public class Service
    {
        public string BillTimeService { get; set; }
        /// <summary>
        /// EF pairs this navigation with CategoryId by name, so CategoryId becomes a foreign key to
        /// Category and stays null for a service without one. The object is filled only when a
        /// query asks for it, for example with Include.
        /// </summary>
        public Category Category { get; set; }
        public int? CategoryId { get; set; }
        public string ClientTypeAssign { get; set; }
        public string Dept { get; set; }
        public string Description { get; set; }
        public string FixedCost { get; set; }
        public string FranciseStaff { get; set; }
        public string Icon { get; set; }
        public int Id { get; set; }
        public string Ideas { get; set; }
        /// <summary>
        /// IsActive is text, while IsComplete and IsRecurring are bool.
        /// </summary>
        public string IsActive { get; set; }
        public bool IsComplete { get; set; }
        public bool IsRecurring { get; set; }
        public int? LeafcloudBusinessFolderAssociateId { get; set; }
        public int? LeafcloudFolderAssociateId { get; set; }
        public int? LeafcloudIndividualFolderAssociateId { get; set; }
        public string Note { get; set; }
        public string Pattern { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentMethodMonthly { get; set; }
        public string PaymentMethodQuarterly { get; set; }
        public string PaymentMethodYearly { get; set; }
        public string PerAccountCost { get; set; }
        public string ProposalText { get; set; }
        public string ResponsibleAssign { get; set; }
        /// <summary>
        /// Text here, while ServiceByState and ServicePricingSetup keep RetailPrice as decimal.
        /// </summary>
        public string RetailPrice { get; set; }
        public string RoyaltyPercentage { get; set; }
        /// <summary>
        /// A plain string, so EF does not relate it to the ServiceByState entity of the same name.
        /// </summary>
        public string ServiceByState { get; set; }
        public string ServiceCost { get; set; }
        public string ServicePercentage { get; set; }
        /// <summary>
        /// These three fields are not mapped: EF neither stores nor loads them. After a query they
        /// hold 0, null and 0 until code sets them.
        /// </summary>
        [NotMapped]
        public int StateId { get; set; }
        [NotMapped]
        public string StateName { get; set; }
        [NotMapped]
        public decimal StateRetailPrice { get; set; }
        public int Status { get; set; }
        public string Title { get; set; }
        public string TransactionCost100 { get; set; }
        public string Tutorials { get; set; }
        public string WillCreateProject { get; set; }
    }
}
