/*
 * A plain settable record of an id, an error string and four response strings, with no logic or
 * validation.
 */
namespace Briletro.Data.Models
{
    public class TempEmailResponse
    {
        public string EmailError { get; set; }
        public string EmailResponse { get; set; }
        public string EmailResponse2 { get; set; }
        public string EmailResponse3 { get; set; }
        public string EmailResponse4 { get; set; }
        public int Id { get; set; }
    }
}
