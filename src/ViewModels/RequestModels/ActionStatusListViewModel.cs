/*
 * Returns action statuses as a list, each a numeric id paired with its status name.
 */
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.RequestModels
{
    public class ActionStatusListViewModel : CommonModel
    {
        public List<ActionStatus> StatusList { get; set; }
    }
    public class ActionStatus
    {
        public int StatusId { get; set; }
        public string StatusName { get; set; }
    }
}
