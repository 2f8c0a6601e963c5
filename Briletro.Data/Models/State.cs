namespace Briletro.Data.Models
{
    /// <summary>
    /// State id and name lookup.
    /// </summary>
    public class State
    {
        public int Id { get; set; }
        public string StateName { get; set; }
    }
}
