/*
 * Gathers the identifiers for a document signature: reference, brand, order, task, transaction and
 * service ids, the attachment and recipient document ids, the recipient and the field invite id.
 * SignaturePosition pairs a coordinates string with a page number, and FileAttachmentInfo names
 * one attachment by id, file name and type.
 */
namespace Briletro.Repo.ViewModels.PaymentViewModels
{
    public class SignatureInformation
    {
        public int ReferenceId { get; set; }
        public int BrandId { get; set; }
        public string AttachmentId { get; set; }
        public int OrderId { get; set; }
        public int TaskIdService { get; set; }
        public string Recipient { get; set; }
        public string SignatureCoordinate { get; set; }
        public int TransactionId { get; set; }
        public string RecipientDocId2 { get; set; }
        public string FieldInviteId { get; set; }
        public string RecipientDocName { get; set; }
        public int ServiceId { get; set; }
    }
    public class SignaturePosition
    {
        public string SignatureCoordinates { get; set; }
        public int PageNumber { get; set; }
    }
    public class FileAttachmentInfo
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
    }
}
