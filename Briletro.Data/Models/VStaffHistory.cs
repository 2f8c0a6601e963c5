/*
 * Holds only an integer Id, with no other data or behaviour.
 */
namespace Briletro.Data.Models
{
    public class VStaffHistory
    {
        public int Id { get; set; }
    }
}
