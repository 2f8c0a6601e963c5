namespace Briletro.Data.Models
{
    /// <summary>
    /// Language row. The name sits in Language1 because a member cannot share its class's name.
    /// </summary>
    public class Language
    {
        public int Id { get; set; }
        public string Language1 { get; set; }
        public int Status { get; set; }
    }
}
