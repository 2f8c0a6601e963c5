/*
 * Flattens one notification into fields for its source table, creating office, assignee,
 * department, client, reference, subject, message, priority, status, read state, section and
 * tracking status. ClientId and ClientIdForGuest are strings while the office and assignee ids are
 * ints, Department is unsigned, and AssignToClientType, AssignToClientOffice and SectionId are
 * nullable.
 */
namespace Briletro.Repo.ViewModels.RequestModels
{
    public class NotificationCustomViewModel
    {
        public int Id { get; set; }
        public string TableFrom { get; set; }
        public int CreatedOffice { get; set; }
        public int AssignTo { get; set; }
        public uint Department { get; set; }
        public string ClientId { get; set; }
        public string Reference { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public DateTime CreationDate { get; set; }
        public int Priority { get; set; }
        public int Status { get; set; }
        public string ClientIdForGuest { get; set; }
        public string AssignWhom { get; set; }
        public int? AssignToClientType { get; set; }
        public int? AssignToClientOffice { get; set; }
        public string ClearedByClient { get; set; }
        public bool IsNotificationRead { get; set; }
        public string Section { get; set; }
        public int? SectionId { get; set; }
        public string Action { get; set; }
        public string TrackingStatus { get; set; }

    }
}
