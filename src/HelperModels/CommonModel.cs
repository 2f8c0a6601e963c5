/*
 * Plain data carrier for an operation's outcome: failure flag, message, status code, token and
 * time.
 */
namespace Briletro.Repo.HelperModels
{
    public class CommonModel
    {
        public bool? FailureStatus { get; set; }
        public string Massage { get; set; }
        public int? StatusCode { get; set; }
        public string Token { get; set; }
        public DateTime? ActionTime { get; set; }
    }
}
