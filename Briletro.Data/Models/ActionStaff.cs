/*
 * Links one staff id to one action id, both uint.
 */
namespace Briletro.Data.Models
{
    public class ActionStaff
    {
        public uint ActionId { get; set; }
        public int Id { get; set; }
        public uint StaffId { get; set; }
    }
}
