/*
 * Named category; Service rows point to it through CategoryId.
 */
namespace Briletro.Data.Models
{
    public class Category
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
