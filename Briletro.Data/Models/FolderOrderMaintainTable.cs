namespace Briletro.Data.Models
{
    /// <summary>
    /// Gives a folder, through the nullable FolderId, an integer SerialOrder position.
    /// </summary>
    public class FolderOrderMaintainTable
    {
        public int? FolderId { get; set; }
        public int Id { get; set; }
        public int SerialOrder { get; set; }
    }
}
