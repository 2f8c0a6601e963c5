/*
 * Entity with only its key, so EF maps just the Id column.
 */
namespace Briletro.Data.Models
{
    public class ClientInterestedArea
    {
        public int Id { get; set; }
    }
}
