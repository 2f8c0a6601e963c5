namespace Briletro.Data.Models
{
    /// <summary>
    /// Staff account with names, user name, role, status, type and brand fields. BrandId is a
    /// string here while Office.BrandId is an int, so matching them needs a conversion. IsDelete is
    /// text rather than bool, and the DbSet gives the table the name Staff.
    /// </summary>
    public class Staff
    {
        public string BrandId { get; set; }
        public string ClientBrand { get; set; }
        public string FirstName { get; set; }
        public int Id { get; set; }
        public string IsDelete { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Password { get; set; }
        public int Role { get; set; }
        public int Status { get; set; }
        public string Type { get; set; }
        public string User { get; set; }
    }
}
