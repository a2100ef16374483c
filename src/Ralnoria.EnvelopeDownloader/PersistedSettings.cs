/*
 * Settings kept encrypted on disk: the account email, the download folder and the API key.
 */
namespace Ralnoria.EnvelopeDownloader
{
    public class PersistedSettings
    {
        public string Email { get; set; }
        public string Path { get; set; }

        public string Key { get; set; }
    
    }
}
