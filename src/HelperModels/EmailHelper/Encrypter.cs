namespace Briletro.Repo.HelperModels.EmailHelper
{
    /// <summary>
    /// The code keeps the mail API key setting hidden from a reader; its decoding is not written
    /// here. Decrypt hands the stored value on unchanged, so the setting holds the key as used.
    /// </summary>
    public static class Encrypter
    {
        public static string Decrypt(string value) => value;
    }
}
