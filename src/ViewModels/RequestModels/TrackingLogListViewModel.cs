/*
 * Returns the status log for one client and action; each Actionlog entry has a status name and
 * creation time with unsigned ids, while the list's own ClinetId and ActionId are signed ints.
 */
using Briletro.Repo.HelperModels;
using System.Collections.Generic;

namespace Briletro.Repo.ViewModels.RequestModels
{
    public class TrackingLogListViewModel : CommonModel
    {
        public int ClinetId { get; set; }
        public int ActionId { get; set; }
        public List<Actionlog> logList { get; set; }
    }
    public class Actionlog
    {
        public uint Id { get; set; }
        public uint ClientId { get; set; }
        public string StatusName { get; set; }
        public uint ActionId { get; set; }
        public DateTime CreatedTime { get; set; }
    }
}
