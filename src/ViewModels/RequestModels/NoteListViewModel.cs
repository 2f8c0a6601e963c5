/*
 * Returns a list of action notes together with the inherited CommonModel result fields.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;
using System.Collections.Generic;

namespace Briletro.Repo.ViewModels.RequestModels
{
    public class NoteListViewModel : CommonModel
    {
        public List<ActionNote> ActionNoteList { get; set; }
    }
}
