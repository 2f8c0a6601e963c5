/*
 * Note on an action, found through ActionId. A null AddedAt is filled by the database clock on
 * insert.
 */
namespace Briletro.Data.Models
{
    public class ActionNote
    {
        public uint ActionId { get; set; }
        public DateTime? AddedAt { get; set; }
        public uint? AddedByUser { get; set; }
        public int Id { get; set; }
        public string Note { get; set; }
        public int ReadStatus { get; set; }
    }
}
