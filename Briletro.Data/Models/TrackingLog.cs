/*
 * A plain record of a comment and creation time with a related table name and unsigned section,
 * status and StuffId values; every id here is unsigned.
 */
namespace Briletro.Data.Models
{
    public class TrackingLog
    {
        public string Comment { get; set; }
        public DateTime CreatedTime { get; set; }
        public uint Id { get; set; }
        public string RelatedTableName { get; set; }
        public uint SectionId { get; set; }
        public uint StatusValue { get; set; }
        public uint StuffId { get; set; }
    }
}
