using System.Configuration;

namespace SolraVio.Misc
{
    /// <summary>
    /// Base URLs of the web services, read from the program's app.config.
    /// </summary>
    public static class ServiceUrls
    {
        public static string MusicInfo = ConfigurationManager.AppSettings["MusicInfoServiceUrl"];

        public static string VideoSite = ConfigurationManager.AppSettings["VideoSiteUrl"];

        public static string VideoSuggest = ConfigurationManager.AppSettings["VideoSuggestServiceUrl"];

        public static string PlaylistSync = ConfigurationManager.AppSettings["PlaylistSyncServiceUrl"];
    }
}
