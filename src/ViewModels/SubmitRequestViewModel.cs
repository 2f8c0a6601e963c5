/*
 * Returns a guest record with one RequetViewModel per request, each carrying its notes, files and
 * SOS notifications.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;
using Briletro.Repo.ViewModels.FileCabinetModels;

namespace Briletro.Repo.ViewModels
{
    public class SubmitRequestViewModel : CommonModel
    {
        public GuestUserList GuestInfo { get; set; }
        public List<RequetViewModel> RequestInfoListModel { get; set; }
    }
}
