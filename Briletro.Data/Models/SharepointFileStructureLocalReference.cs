namespace Briletro.Data.Models
{
    /// <summary>
    /// Local record of one uploaded file: its name, type and target folder, the client, office and
    /// brand it belongs to, its document classification, and who uploaded it, when and from where.
    /// Nearly every field is a string, including ids, counts and the year, so filters and sorts on
    /// them compare text.
    /// </summary>
    public class SharepointFileStructureLocalReference
    {
        /// <summary>
        /// Many facts come as a value and a Text twin, such as BankName and BankNameText,
        /// Frequency, GovernmentAgency, Period, Priority, State and Year. Both are stored, and
        /// nothing here derives one from the other.
        /// </summary>
        public string AccountLast4 { get; set; }
        public string ArrivalDate { get; set; }
        public string BankName { get; set; }
        public string BankNameText { get; set; }
        public string Brand { get; set; }
        public string ClientId { get; set; }
        public string ClientType { get; set; }
        public string Description { get; set; }
        public string DocumentType { get; set; }
        /// <summary>
        /// One of only two int fields besides Id, next to many string fields.
        /// </summary>
        public int FileAcceptanceStatus { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public string Frequency { get; set; }
        public string FrequencyText { get; set; }
        public string GovernmentAgency { get; set; }
        public string GovernmentAgencyText { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Text, so ordering by it compares characters: "10" comes before "9".
        /// </summary>
        public string LastFileCount { get; set; }
        public string LastOfficeId { get; set; }
        public string OfficeId { get; set; }
        public string Period { get; set; }
        public string PeriodText { get; set; }
        public string Priority { get; set; }
        public string PriorityText { get; set; }
        public string Reference { get; set; }
        public string ReferenceSubType { get; set; }
        public string ReferenceSubTypeId { get; set; }
        /// <summary>
        /// RestoreOldFileTime and UploadedDateTime are nullable DateTime, while ArrivalDate is
        /// text.
        /// </summary>
        public DateTime? RestoreOldFileTime { get; set; }
        public string Section { get; set; }
        public string SectionId { get; set; }
        public string SharepointFolderName { get; set; }
        public string State { get; set; }
        public string StateText { get; set; }
        public string Status { get; set; }
        public string SubDocumentType { get; set; }
        public string UploadedBy { get; set; }
        public string UploadedByName { get; set; }
        public DateTime? UploadedDateTime { get; set; }
        public string UploadedFile { get; set; }
        public string UploadedFrom { get; set; }
        public string Variables { get; set; }
        public string Year { get; set; }
        public string YearText { get; set; }
    }
}
