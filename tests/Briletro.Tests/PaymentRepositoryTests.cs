/*
 * Tests the payment repository against the shared AppFixture database. Each test seeds rows inside
 * an app.Db callback, calls one IPaymentRepository method through app.With, and checks the
 * returned view model's StatusCode and message. Where the call writes data, it then reads the
 * stored rows back. The Invoice helper builds a complete billable invoice, and Pay records a
 * payment against it, so the AddPayment tests chain the two before inspecting history, service,
 * collection, plan and action rows. Results are sorted before comparison wherever the repository's
 * row order is not what the test checks.
 */
using Briletro.Data.Models;
using Briletro.Repo.PaymentRepositories;
using Briletro.Repo.ViewModels.PaymentViewModels;
using Microsoft.EntityFrameworkCore;

namespace Briletro.Tests;

public class PaymentRepositoryTests : IClassFixture<AppFixture>
{
    /// <summary>
    /// Fixture instance handed in by xUnit and shared by every test in this class.
    /// </summary>
    private readonly AppFixture app;
    public PaymentRepositoryTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Saves the order first so its generated Id can key the invoice, then saves the invoice so its
    /// Id can key the collection and recurring plan. Each price string becomes one service request
    /// with ServicesId 20, 21, … by position; for example, Invoice(100, "n", 0, "40", "60") gives
    /// requests 20 at "40" and 21 at "60". The plan's TotalAmount is the same total as a decimal.
    /// </summary>
    private async Task<InvoiceInfo> Invoice(double total, string recurrence, int clientId, params string[] prices)
    {
        // Assigned inside the callback so the caller gets the saved entity carrying its generated
        // Id.
        InvoiceInfo invoice = null;
        await app.Db(async db =>
        {
            var order = new Order { CategoryId = 9 };
            db.Orders.Add(order);
            await db.SaveChangesAsync();
            invoice = new InvoiceInfo { OrderId = order.Id, TotalAmount = total, IsRecurrence = recurrence, ClientId = clientId };
            db.InvoiceInfos.Add(invoice);
            await db.SaveChangesAsync();
            // PriceCharged is stored as a string, and the AddPayment tests expect these values to
            // be summed into the invoice's actual total.
            db.ServiceRequests.AddRange(prices.Select((p, i) => new ServiceRequest { OrderId = order.Id, ServicesId = 20 + i, PriceCharged = p }));
            db.Collections.Add(new Collection { InvoiceId = invoice.Id });
            db.InvoiceRecurringPlans.Add(new InvoiceRecurringPlan { InvoiceId = invoice.Id, TotalAmount = (decimal)total });
        });
        return invoice;
    }

    /// <summary>
    /// Sends only a payment history row carrying the invoice id, a payment type (3 unless given)
    /// and an optional creator; the repository reads everything else from the seeded invoice.
    /// </summary>
    private Task<AddPaymentViewModel> Pay(int invoiceId, int type = 3, int? createdBy = null) =>
        app.With<IPaymentRepository, AddPaymentViewModel>(r => r.AddPayment(new AddPaymentViewModel
        { PaymentHistoryInfo = new PaymentHistory { InvoiceId = invoiceId, PaymentType = type, CreatedBy = createdBy } }));

    [Fact]
    public async Task GetPendingList_lists_signing_transactions_by_template_and_order()
    {
        await app.Db(async db => db.TaxReturnSigningTransactions.AddRange(
            new TaxReturnSigningTransaction { TaxTemplateId = 4, OrderId = 40 }, new TaxReturnSigningTransaction { TaxTemplateId = 5, OrderId = 50 }));
        var list = await app.With<IPaymentRepository, ClientDocumentsListViewModel>(r => r.GetPendingList(new ClientDocumentsListViewModel()));
        Assert.Equal(200, list.StatusCode);
        // OrderId comes back as a string although it was seeded as an int; sorting the tuples
        // makes the check independent of query order.
        Assert.Equal(new[] { (4, "40"), (5, "50") }, list.DocumentList.Select(d => (d.TemplateId, d.OrderId)).OrderBy(d => d));
    }

    [Fact]
    public async Task GetCompletedList_lists_completed_documents_by_template_and_order()
    {
        await app.Db(async db => db.TaxReturnCompletedDocuments.AddRange(
            new TaxReturnCompletedDocument { TaxTemplateId = 6, OrderId = 60 }, new TaxReturnCompletedDocument { TaxTemplateId = 7, OrderId = 70 }));
        var list = await app.With<IPaymentRepository, ClientDocumentsListViewModel>(r => r.GetCompletedList(new ClientDocumentsListViewModel()));
        Assert.Equal(200, list.StatusCode);
        Assert.Equal(new[] { (6, "60"), (7, "70") }, list.DocumentList.Select(d => (d.TemplateId, d.OrderId)).OrderBy(d => d));
    }

    [Fact]
    public async Task AddPayment_records_each_service_paid_and_tracks_paypal_and_404_without_invoice()
    {
        // A non-recurring invoice of 100 for client 0, with two services priced 40 and 60.
        var invoice = await Invoice(100, "n", 0, "40", "60");
        // Type 5 is the payment type whose history rows are expected to carry the reference
        // "Paypal".
        var paid = await Pay(invoice.Id, 5);
        Assert.Equal((200, "Payment Done"), (paid.StatusCode, paid.Massage));
        await app.Db(async db =>
        {
            var history = await db.PaymentHistorys.Where(h => h.InvoiceId == invoice.Id).OrderBy(h => h.Id).ToListAsync();
            // One history row per service request, in request order. InvoiceSubId is
            // "<invoiceId>-<position>" counting from 1, ServiceId comes from ServicesId, and
            // PayAmount is the price string.
            Assert.Equal(new[] { ($"{invoice.Id}-1", 20, "40", "Paypal"), ($"{invoice.Id}-2", 21, "60", "Paypal") },
                history.Select(h => (h.InvoiceSubId, h.ServiceId, h.PayAmount, h.ReferenceNo)));
            // Every service request of the paid order is expected to move to status 3.
            Assert.All(await db.ServiceRequests.Where(s => s.OrderId == invoice.OrderId).ToListAsync(), s => Assert.Equal(3, s.Status));
            // Exactly one tracking row is written, and its FormDetails embeds the invoice total as
            // "payment_amount : 100,".
            Assert.Contains("payment_amount : 100,", Assert.Single(await db.TempPaypalPaymentTracks.ToListAsync()).FormDetails);
        });

        // An id 100 past an existing invoice matches nothing, which must yield 404 rather than an
        // exception.
        var missing = await Pay(invoice.Id + 100);
        Assert.Equal((404, "No Invoice Found"), (missing.StatusCode, missing.Massage));
    }

    [Fact]
    public async Task AddPayment_sets_invoice_collection_and_recurring_plan_paid_in_full_or_partly()
    {
        // Both invoices' services sum to 100; only the stated total differs (100 versus 150).
        var full = await Invoice(100, "y", 0, "40", "60");
        var part = await Invoice(150, "y", 0, "40", "60");
        await Pay(full.Id);
        await Pay(part.Id);
        await app.Db(async db =>
        {
            // Expected outcomes per invoice: when the services cover the total, status 3 with
            // nothing due; when they don't, status 2 and PastDueAmount 150 − 100 = 50. In both
            // cases the collected and actual amounts are 100, the service sum, not the invoice
            // total.
            foreach (var (invoice, status, due) in new[] { (full, 3, 0m), (part, 2, 50m) })
            {
                var i = await db.InvoiceInfos.SingleAsync(x => x.Id == invoice.Id);
                var c = await db.Collections.SingleAsync(x => x.InvoiceId == invoice.Id);
                var p = await db.InvoiceRecurringPlans.SingleAsync(x => x.InvoiceId == invoice.Id);
                Assert.Equal((status, status, 100m), (i.PaymentStatus, i.Status, i.ActualTotalPrice));
                Assert.Equal((status, status, 100m, 100m), (c.PaymentStatus, c.Status, c.ActualTotalPrice, c.AmountCollected));
                Assert.Equal((status, 100m, due), (p.PaymentStatus, p.AmountCollected, p.PastDueAmount));
            }
        });
    }

    [Fact]
    public async Task AddPayment_adds_an_action_for_the_clients_office()
    {
        var staff = new Staff { FirstName = "Ann", LastName = "Lee" };
        await app.Db(async db => { db.Staff.Add(staff); await db.SaveChangesAsync(); });
        await app.Db(async db =>
        {
            // The client 76 row is a distractor; the assertions expect the action to carry "C-77",
            // the row matching the invoice's ClientId.
            db.GuestUserLists.Add(new GuestUserList { ClientId = 76, StaffId = staff.Id, Client = "C-76" });
            await db.SaveChangesAsync();
            db.GuestUserLists.Add(new GuestUserList { ClientId = 77, StaffId = staff.Id, Client = "C-77" });
            // This office link supplies CreatedOffice 4 on the action.
            db.OfficeStaffs.Add(new OfficeStaff { StaffId = staff.Id, OfficeId = 4 });
        });
        var invoice = await Invoice(100, "n", 77, "100");
        // Creator 12 becomes the assigned ActionStaffs entry, while AddedByUser comes from the
        // guest row's staff.
        Assert.Equal(200, (await Pay(invoice.Id, 3, 12)).StatusCode);
        await app.Db(async db =>
        {
            var action = await db.Actions.SingleAsync();
            // The message is built from the guest row's staff first and last name plus the invoice
            // id, and the action starts at status 2.
            Assert.Equal(("New Payment has been placed", $"Ann Lee has added a payment on invoice {invoice.Id}", 4, "C-77", (uint?)staff.Id, 2),
                (action.Subject, action.Message, action.CreatedOffice, action.ClientId, action.AddedByUser, action.Status));
            var client = await db.ActionClientLists.SingleAsync();
            // The client list entry links back to the action and stores the invoice's numeric
            // ClientId 77 alongside the text id "C-77".
            Assert.Equal(((int)action.Id, "C-77", (int?)77), (client.ActionId, client.ClientId, client.ClientListId));
            var assigned = await db.ActionStaffs.SingleAsync();
            Assert.Equal((action.Id, 12u), (assigned.ActionId, assigned.StaffId));
        });
    }

    [Fact]
    public async Task GetCoupons_lists_the_brand_and_offices_coupons_and_404_when_none_match()
    {
        // Exactly two coupons match brand B at office 1; the others differ in office or brand.
        await app.Db(async db => db.Coupons.AddRange(new Coupon { BrandName = "B", Office = "1", CouponCode = "A1" },
            new Coupon { BrandName = "B", Office = "1", CouponCode = "A2" }, new Coupon { BrandName = "B", Office = "2", CouponCode = "X" },
            new Coupon { BrandName = "C", Office = "1", CouponCode = "Y" }));
        // The filter travels as a single Coupon inside CouponListInfo, and the repository replaces
        // that list with the matches.
        Task<CouponListViewModel> Get(string brand, string office) => app.With<IPaymentRepository, CouponListViewModel>(r =>
            r.GetCoupons(new CouponListViewModel { CouponListInfo = new() { new Coupon { BrandName = brand, Office = office } } }));

        var list = await Get("B", "1");
        Assert.Equal(200, list.StatusCode);
        Assert.Equal(new[] { "A1", "A2" }, list.CouponListInfo.Select(c => c.CouponCode).Order());
        // Brand C exists only at office 1, so C/2 matches nothing and gives 404 with FailureStatus
        // false.
        var none = await Get("C", "2");
        Assert.Equal((404, false), (none.StatusCode, none.FailureStatus));
    }

    [Fact]
    public async Task GetPaymentType_lists_all_payment_types()
    {
        // Ids are set explicitly so the listed ids can be compared directly.
        await app.Db(async db => db.PaymentTypes.AddRange(new PaymentType { Id = 3 }, new PaymentType { Id = 5 }));
        var list = await app.With<IPaymentRepository, PaymentTypeListViewModel>(r => r.GetPaymentType(new PaymentTypeListViewModel()));
        Assert.Equal(200, list.StatusCode);
        Assert.Equal(new[] { 3, 5 }, list.PaymentTypeListInfo.Select(p => p.Id).Order());
    }
}
