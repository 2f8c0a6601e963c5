/*
 * Checks the payment repository's SignNow signing flows and its PayPal order creation by reading
 * the JSON and PDF files recorded under si.State. Serve places a source document where the
 * repository fetches it, and Sign picks the project or the company signing method. Each signing
 * test seeds configuration, template and transaction rows, then signs once and inspects the stored
 * document, its fields and its invite. It then signs again to see the saved ids reused for the
 * link. Temps takes a snapshot of temporary files so the tests can show that signing leaves none
 * behind.
 */
using System.Text.Json.Nodes;
using Briletro.Data.Models;
using Briletro.Repo.PaymentRepositories;
using Briletro.Repo.ViewModels.PaymentViewModels;
using Microsoft.EntityFrameworkCore;

namespace Briletro.Tests;

[Collection("StandIns")]
public class OutsidePaymentTests : IClassFixture<AppFixture>
{
    private readonly AppFixture app;
    private readonly StandInFixture si;
    public OutsidePaymentTests(AppFixture app, StandInFixture si) => (this.app, this.si) = (app, si);

    private void Serve(string path, byte[] bytes)
    {
        // Files go under si.State/documents. The path sharepoint/return2023.pdf is built from the
        // file reference's name and type.
        string file = Path.Combine(si.State, "documents", path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, bytes);
    }

    /// <summary>
    /// Called before and after a signing call; any new .tmp file in the system temp folder fails
    /// the test.
    /// </summary>
    private static string[] Temps() => Directory.GetFiles(Path.GetTempPath(), "*.tmp");

    /// <summary>
    /// Parses a JSON file under si.State, for example Stored("signnow", "documents", id + ".json")
    /// for a created document.
    /// </summary>
    private JsonNode Stored(params string[] path) => JsonNode.Parse(File.ReadAllText(Path.Combine([si.State, .. path])));

    private Task<ClientDocumentsViewModel> Sign(bool company, int templateId) => app.With<IPaymentRepository, ClientDocumentsViewModel>(r =>
        company ? r.SignNewCompanyFormation(new ClientDocumentsViewModel { TemplateId = templateId }) : r.SignProjectDocuments(new ClientDocumentsViewModel { TemplateId = templateId }));

    [Fact]
    public async Task SignProjectDocuments_uploads_tax_form_with_fields_stores_ids_and_reuses_them()
    {
        Serve("sharepoint/return2023.pdf", "%PDF tax"u8.ToArray());
        await app.Db(async db =>
        {
            // Brand 1 on the template reads this PROD taxleaf configuration. Its refresh token r1
            // is replaced by a new one during the call.
            db.SignnowConfigurations.Add(new SignnowConfiguration { BrandName = "taxleaf", EnvType = "PROD", RefreshToken = "r1" });
            db.SharepointFileStructureLocalReferences.Add(new SharepointFileStructureLocalReference { Id = 31, FileName = "return2023", FileType = "pdf" });
            // AttachmentId 31 points at the file reference with Id 31, which supplies the document
            // name return2023 and the type pdf.
            db.TaxReturnSigningTemplates.Add(new TaxReturnSigningTemplate { TaxTemplateId = 7, BrandId = 1, TaxFormId = 5, AttachmentId = "31", Recipient = "ann@client.example",
                SignatureCoordinate = "[{\"posizioneX\":100,\"posizioneY\":200,\"page_number\":2,\"descrizione\":\"Sign\"},{\"posizioneX\":50,\"posizioneY\":60,\"page_number\":1}]" });
            // The created document id and the invite id are saved on this transaction row for
            // template 7.
            db.TaxReturnSigningTransactions.Add(new TaxReturnSigningTransaction { TaxTemplateId = 7, OrderId = 70 });
        });

        var temps = Temps();
        var first = await Sign(false, 7);
        Assert.Equal((200, "Successfully received signing link"), (first.StatusCode, first.Massage));
        // No temporary file remains after the document is uploaded.
        Assert.Empty(Temps().Except(temps));
        TaxReturnSigningTemplate template = null; TaxReturnSigningTransaction tx = null;
        await app.Db(async db => (template, tx) = (await db.TaxReturnSigningTemplates.SingleAsync(), await db.TaxReturnSigningTransactions.SingleAsync()));
        // The same SignNow document id is stored on both the template and the transaction.
        Assert.Equal(template.SignnowDocumentId2, tx.RecipientDocId2);
        var doc = Stored("signnow", "documents", tx.RecipientDocId2 + ".json");
        // The document name is the file name, the tax form id, then -for- and the recipient
        // address with its @ removed. Here return2023 and 5 give return2023-5-for- followed by
        // that address.
        Assert.Equal("return2023-5-for-annclient.example", (string)doc["document_name"]);
        Assert.Equal("%PDF tax"u8.ToArray(), File.ReadAllBytes(Path.Combine(si.State, "signnow", "documents", tx.RecipientDocId2 + ".pdf")));
        // Page numbers shift down by one, so 2 becomes 1 and 1 becomes 0. x and y come from
        // posizioneX and posizioneY, and the label is descrizione, or Enter your signature here
        // when that is absent.
        Assert.Equal(new[] { "100 200 1 Sign", "50 60 0 Enter your signature here" },
            doc["fields"].AsArray().Select(f => $"{f["x"]} {f["y"]} {f["page_number"]} {f["label"]}"));
        // The first invite's id is stored on the transaction, and its link is the one returned to
        // the caller.
        Assert.Equal(tx.FieldInviteId, (string)doc["invites"][0]["id"]);
        Assert.Equal(first.InviteLink, (string)doc["invites"][0]["link"]);

        // An unknown template id returns Template not found.
        Assert.Equal("Template not found", (await Sign(false, 99)).Massage);
        var again = await Sign(false, 7);
        Assert.Equal(200, again.StatusCode);
        // Signing again builds the link from the saved document id and invite id.
        Assert.StartsWith($"https://app.signnow.com/webapp/document/{tx.RecipientDocId2}/invite?invite_id={tx.FieldInviteId}&", again.InviteLink);
        // Each token issue appends a line to tokens.log with the refresh token as its second
        // field. The last line must match the refresh token saved for taxleaf, which shows the
        // rotated token is written back.
        var rotated = File.ReadLines(Path.Combine(si.State, "signnow", "tokens.log")).Last().Split(' ')[1];
        await app.Db(async db => Assert.Equal(rotated, (await db.SignnowConfigurations.SingleAsync(c => c.BrandName == "taxleaf")).RefreshToken));
    }

    [Fact]
    public async Task SignNewCompanyFormation_signs_company_template_stores_ids_reuses_them_and_reports_missing_template()
    {
        // Checked before any seeding: with no template 99 the call stops with Template not found.
        Assert.Equal("Template not found", (await Sign(true, 99)).Massage);
        // The template file name combines the practice id, order id and service task id, so PR9,
        // 80 and 6 give Template-PR9-80-6.pdf.
        Serve("digisign-files/new_company_templates/Template-PR9-80-6.pdf", "%PDF company"u8.ToArray());
        await app.Db(async db =>
        {
            // Brand 2 on the template reads this contador configuration, just as brand 1 reads
            // taxleaf in the project test.
            db.SignnowConfigurations.Add(new SignnowConfiguration { BrandName = "contador", EnvType = "PROD", RefreshToken = "r2" });
            db.Companys.Add(new Company { Id = 12 });
            // Links company 12, the template's ReferenceId, to practice id PR9.
            db.InternalDatums.Add(new InternalDatum { Reference = "company", ReferenceId = 12, PracticeId = "PR9" });
            db.GovtDocumentSigningTemplates.Add(new GovtDocumentSigningTemplate { GovtDocumentTemplateId = 9, BrandId = 2, ReferenceId = 12, OrderId = 80, ServiceId = 4, TaskIdService = 6, Recipient = "bob@co.example" });
            db.GovtSigningTransactions.Add(new GovtSigningTransaction { GovtDocumentTemplateId = 9, TxId = 44 });
            // Rows with the template's ServiceId 4 and TaskIdService 6 supply the fields, and each
            // coordinate becomes one field on its row's page.
            db.TaskIpForSigantureCoordinates.AddRange(
                new TaskIpForSigantureCoordinate { ServiceId = 4, TaskId = 6, PageNumber = 2, SigantureCoordinates = "[{\"posizioneX\":10,\"posizioneY\":20},{\"posizioneX\":30,\"posizioneY\":40}]" },
                new TaskIpForSigantureCoordinate { ServiceId = 4, TaskId = 6, PageNumber = 3, SigantureCoordinates = "[{\"posizioneX\":50,\"posizioneY\":60}]" });
        });

        var temps = Temps();
        var result = await Sign(true, 9);
        Assert.Equal((200, "Successfully received signing link"), (result.StatusCode, result.Massage));
        Assert.Empty(Temps().Except(temps));
        GovtDocumentSigningTemplate template = null; GovtSigningTransaction tx = null;
        await app.Db(async db => (template, tx) = (await db.GovtDocumentSigningTemplates.SingleAsync(), await db.GovtSigningTransactions.SingleAsync()));
        Assert.Equal(template.SignnowDocumentId2, tx.RecipientDocId2);
        var doc = Stored("signnow", "documents", tx.RecipientDocId2 + ".json");
        Assert.Equal("Template-PR9-80-6-for-bobco.example", (string)doc["document_name"]);
        Assert.Equal("%PDF company"u8.ToArray(), File.ReadAllBytes(Path.Combine(si.State, "signnow", "documents", tx.RecipientDocId2 + ".pdf")));
        // Pages 2 and 3 become page_number 1 and 2, so both coordinates from page 2 land on page
        // 1. Every field carries the role Signer- followed by the recipient address.
        Assert.Equal(new[] { "10 20 1 Signer-bob@co.example", "30 40 1 Signer-bob@co.example", "50 60 2 Signer-bob@co.example" },
            doc["fields"].AsArray().Select(f => $"{f["x"]} {f["y"]} {f["page_number"]} {f["role"]}"));
        Assert.Equal(tx.FieldInviteId, (string)doc["invites"][0]["id"]);
        Assert.Equal(result.InviteLink, (string)doc["invites"][0]["link"]);
        // The second signing reuses the saved ids to build the link.
        Assert.StartsWith($"https://app.signnow.com/webapp/document/{tx.RecipientDocId2}/invite?invite_id={tx.FieldInviteId}&", (await Sign(true, 9)).InviteLink);
    }

    [Fact]
    public async Task PaymentStatus_creates_unpaid_order_and_returns_its_approve_link()
    {
        // Seeds office 3 with staff id 5, the same value passed as ClientId below.
        await app.Db(async db => { db.Offices.Add(new Office { Id = 3, Name = "Main" }); db.OfficeStaffs.Add(new OfficeStaff { OfficeId = 3, StaffId = 5 }); });
        var result = await app.With<IPaymentRepository, ClientPaymentStatusViewModel>(r => r.PaymentStatus(new ClientPaymentStatusViewModel { ClientId = 5, InvoiceId = 321, PaymentAmount = 49.5 }));

        // The order is CREATED and the view model reports no failure.
        Assert.Equal((200, false, "CREATED"), (result.StatusCode, result.FailureStatus, result.PaymentLinks.Status));
        // The approve link is the sandbox checkout URL, with the order id as its token.
        Assert.Equal($"https://www.sandbox.paypal.com/checkoutnow?token={result.PaymentLinks.Id}", result.PaymentLinks.Links.Single(l => l.Rel == "approve").Href);
        var order = Stored("paypal", "orders", result.PaymentLinks.Id + ".json");
        var unit = order["purchase_units"][0];
        Assert.Equal(("CREATED", "CAPTURE", "Briletro"), ((string)order["status"], (string)order["intent"], (string)order["application_context"]["brand_name"]));
        // The amount 49.5 is written as the two-decimal string 49.50 in USD, and invoice id 321
        // becomes the unit's reference_id.
        Assert.Equal(("USD", "49.50", "321"), ((string)unit["amount"]["currency_code"], (string)unit["amount"]["value"], (string)unit["reference_id"]));
    }
}
