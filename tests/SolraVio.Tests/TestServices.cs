using SolraVio.Misc;
using WebServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolraVio.Tests
{
    /// <summary>
    /// Starts the stand-in web services once, on a free port, and points the program's URLs at them.
    /// </summary>
    public static class TestServices
    {
        private static Server _server;

        public static Server Start()
        {
            lock (typeof(TestServices))
            {
                if (_server == null)
                {
                    _server = Server.StartOnFreePort();
                    ServiceUrls.MusicInfo = _server.BaseUrl + "musicinfo/";
                    ServiceUrls.VideoSite = _server.BaseUrl + "video/";
                    ServiceUrls.VideoSuggest = _server.BaseUrl + "video/";
                    ServiceUrls.PlaylistSync = _server.BaseUrl + "sync/";
                }
                return _server;
            }
        }
    }
}
