/*
 * Company row holding only int State and Type values.
 */
namespace Briletro.Data.Models
{
    public class Company
    {
        public int Id { get; set; }
        public int State { get; set; }
        public int Type { get; set; }
    }
}
