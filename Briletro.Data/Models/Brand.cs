/*
 * Brand row with a name, a logo string and a boolean status.
 */
namespace Briletro.Data.Models
{
    public class Brand
    {
        public int Id { get; set; }
        public string Logo { get; set; }
        public string Name { get; set; }
        public bool Status { get; set; }
    }
}
