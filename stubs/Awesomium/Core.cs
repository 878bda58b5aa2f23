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
    /// The engine. There is no engine to start here, so the configuration is not used.
    /// </summary>
    public static class WebCore
    {
        public static void Initialize(WebCoreConfig config)
        {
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
    }
}
