/*
 * Email settings for one named section, held as a single string, with an optional staff id.
 */
namespace Briletro.Data.Models
{
    public class BriletroNotificationSetting
    {
        public string EmailSettings { get; set; }
        public int Id { get; set; }
        public string Section { get; set; }
        public int? StaffId { get; set; }
    }
}
