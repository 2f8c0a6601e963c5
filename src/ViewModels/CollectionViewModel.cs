/*
 * Wraps one Collection entity that every object initializer must supply because it is required.
 */
using Briletro.Repo.HelperModels;
using Briletro.Data.Models;
namespace Briletro.Repo.ViewModels
{
    public class CollectionViewModel : CommonModel
    {
        public required Collection collectionView { get; set; }

    }
}
