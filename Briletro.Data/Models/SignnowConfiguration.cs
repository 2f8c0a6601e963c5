namespace Briletro.Data.Models
{
    /// <summary>
    /// Refresh token kept per brand name and environment type.
    /// </summary>
    public class SignnowConfiguration
    {
        public string BrandName { get; set; }
        public string EnvType { get; set; }
        public int Id { get; set; }
        public string RefreshToken { get; set; }
    }
}
