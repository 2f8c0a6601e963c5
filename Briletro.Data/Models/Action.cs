/*
 * Task row in the Actions table: subject, message, optional file data and type, start, due and
 * completion dates, priority, status, and assignment fields such as AssignTo, AssignWhom and
 * AssignToClientType. ActionNote and ActionStaff refer to it through a uint ActionId that matches
 * this uint Id, while ActionClientList uses an int ActionId.
 */
namespace Briletro.Data.Models
{
    public class Action
    {
        public uint? AddedByUser { get; set; }
        public int AssignTo { get; set; }
        public int? AssignToClientOffice { get; set; }
        public int? AssignToClientType { get; set; }
        public string AssignWhom { get; set; }
        public string Category { get; set; }
        public string ClearedByClient { get; set; }
        public string ClientId { get; set; }
        public string ClientIdForGuest { get; set; }
        public DateOnly CompleteDate { get; set; }
        public int CreatedDepartment { get; set; }
        public int CreatedOffice { get; set; }
        /// <summary>
        /// If this is left at DateTime.MinValue, the database default fills it on insert.
        /// </summary>
        public DateTime CreationDate { get; set; }
        public uint Department { get; set; }
        public DateOnly DueDate { get; set; }
        public string FileData { get; set; }
        public string FileType { get; set; }
        public uint Id { get; set; }
        public sbyte IsAll { get; set; }
        public string IsCreatedFromAction { get; set; }
        public bool IsNotificationRead { get; set; }
        public string Message { get; set; }
        public sbyte MyTask { get; set; }
        public int Office { get; set; }
        public int? OfficeId { get; set; }
        public int Priority { get; set; }
        public DateOnly StartDate { get; set; }
        public int Status { get; set; }
        public string Subject { get; set; }
    }
}
