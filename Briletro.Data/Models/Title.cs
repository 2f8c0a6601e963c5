/*
 * A plain record of a status with an optional CompanyId and IndividualId, and no logic.
 */
namespace Briletro.Data.Models
{
    public class Title
    {
        public int? CompanyId { get; set; }
        public int Id { get; set; }
        public int? IndividualId { get; set; }
        public int Status { get; set; }
    }
}
