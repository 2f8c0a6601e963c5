/*
 * Plain bag of strings that locates a file by brand, office, client type, client id, folder name
 * and file name.
 */
namespace Briletro.Repo.ViewModels.FileCabinetModels
{
    public class SharepointParameter
    {
        public string Brand { get; set; }

        public string OfficeId { get; set; }

        public string ClientType { get; set; }

        public string ClientId { get; set; }

        public string SharepointFolderName { get; set; }

        public string FileName { get; set; }

    }

}
