/*
 * Implements the helper's two template lookups. Each finds a signing template by its template id,
 * then takes the first transaction with the same id from the dbcon context, and merges their
 * fields into one result. Only the template decides the outcome: with no template the result is
 * null, while a missing transaction just leaves the transaction fields empty. The tax-return
 * lookup returns a string-keyed dictionary of boxed values, so callers must cast each entry; the
 * new-company lookup fills a typed SignatureInformation.
 */
using Briletro.Repo.ViewModels.PaymentViewModels;
using Microsoft.EntityFrameworkCore;

namespace Briletro.Repo.HelperModels.SignInHelpers
{
    public partial class SignInHelper : ISignInHelper
    {
        /// <summary>
        /// The tax-return template of that TaxTemplateId with its transaction, under the keys
        /// SignProjectDocuments reads; null when there is no template.
        /// </summary>
        public async Task<Dictionary<string, object>> FetchTaxReturnSigningInfoAsync(int templateId)
        {
            var template = await dbcon.TaxReturnSigningTemplates.FirstOrDefaultAsync(_ => _.TaxTemplateId == templateId);
            if (template == null)
            {
                return null;
            }
            // There is no ordering here, so if several transactions share the template id, the
            // database decides which one is returned.
            var transaction = await dbcon.TaxReturnSigningTransactions.FirstOrDefaultAsync(_ => _.TaxTemplateId == templateId);
            // The entries are boxed: tax_form_id and the three transaction entries may be null,
            // and transaction_id boxes as a plain int when a transaction exists.
            return new Dictionary<string, object>
            {
                { "brand_id", template.BrandId },
                { "tax_form_id", template.TaxFormId },
                { "attachment_id", template.AttachmentId },
                { "recipient", template.Recipient },
                { "signature_coordinate", template.SignatureCoordinate },
                { "transaction_id", transaction?.Id },
                { "recipient_doc_id2", transaction?.RecipientDocId2 },
                { "field_invite_id", transaction?.FieldInviteId }
            };
        }

        /// <summary>
        /// The government-document template of that GovtDocumentTemplateId with its transaction;
        /// null when there is no template.
        /// </summary>
        public async Task<SignatureInformation> FetchNewCompanySigningInfoAsync(int templateId)
        {
            var template = await dbcon.GovtDocumentSigningTemplates.FirstOrDefaultAsync(_ => _.GovtDocumentTemplateId == templateId);
            if (template == null)
            {
                return null;
            }
            var transaction = await dbcon.GovtSigningTransactions.FirstOrDefaultAsync(_ => _.GovtDocumentTemplateId == templateId);
            // TransactionId becomes 0 when no transaction row exists, so 0 means none there, while
            // RecipientDocId2 and FieldInviteId stay null.
            return new SignatureInformation
            {
                ReferenceId = template.ReferenceId,
                BrandId = template.BrandId,
                AttachmentId = template.AttachmentId,
                OrderId = template.OrderId,
                ServiceId = template.ServiceId,
                TaskIdService = template.TaskIdService,
                Recipient = template.Recipient,
                SignatureCoordinate = template.SignatureCoordinate,
                TransactionId = transaction?.TxId ?? 0,
                RecipientDocId2 = transaction?.RecipientDocId2,
                FieldInviteId = transaction?.FieldInviteId
            };
        }
    }
}
