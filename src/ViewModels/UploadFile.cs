/*
 * Describes one uploaded file: its bytes, name and type, routing fields such as brand, office,
 * client, SharePoint folder, document type, period and year, and IsSuccess with ResponseMassage
 * for the outcome. Most ids are strings, while RequestId is a nullable unsigned int and SOSId and
 * UserId are nullable ints.
 */
namespace Briletro.Repo.ViewModels
{
    public class UploadFile
    {
        public byte[] FileData { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public bool IsSuccess { get; set; }
        public string ResponseMassage { get; set; }
        public string Brand { get; set; }
        public string OfficeId { get; set; }
        public string ClientType { get; set; }
        public string ClientId { get; set; }
        public string SharepointFolderName { get; set; }
        public string DocumentType { get; set; }
        public string Period { get; set; }
        public string PeriodText { get; set; }
        public string Year { get; set; }
        public string Description { get; set; }
        public uint? RequestId { get; set; }
        public int? SOSId { get; set; }
        public int? UserId { get; set; }
    }
}
