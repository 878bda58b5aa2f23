// Stands in for the Awesomium browser engine (Awesomium.Core): the engine start-up and the
// event argument types the program uses. It renders nothing.
using System;

namespace Awesomium.Core
{
    /// <summary>
    /// Settings given to WebCore when the engine starts.
    /// </summary>
    public class WebCoreConfig
    {
        public bool SaveCacheAndCookies { get; set; }

        public string UserDataPath { get; set; }
    }

    /// <summary>
    /// The engine. Only the configuration of the first start is kept; later starts are ignored.
    /// </summary>
    public static class WebCore
    {
        private static WebCoreConfig _config;

        public static void Initialize(WebCoreConfig config)
        {
            if (_config == null)
            {
                _config = config;
            }
        }
    }

    public delegate void OpenExternalLinkEventHandler(object sender, OpenExternalLinkEventArgs e);

    /// <summary>
    /// A page asked to open a link outside the view.
    /// </summary>
    public class OpenExternalLinkEventArgs : EventArgs
    {
        private readonly string _url;

        public OpenExternalLinkEventArgs(string url)
        {
            _url = url;
        }

        public string Url
        {
            get { return _url; }
        }
    }

    public delegate void BeginLoadingEventHandler(object sender, BeginLoadingEventArgs e);

    /// <summary>
    /// A page starts loading.
    /// </summary>
    public class BeginLoadingEventArgs : EventArgs
    {
        private readonly string _url;

        public BeginLoadingEventArgs(string url)
        {
            _url = url;
        }

        public string Url
        {
            get { return _url; }
        }
    }
}

namespace Awesomium.Core.Data
{
    /// <summary>
    /// A page's data source, known by its name.
    /// </summary>
    public class DataSource
    {
        public string Name { get; set; }
    }
}
