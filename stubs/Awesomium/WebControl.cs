// Stands in for the Awesomium browser view (Awesomium.Windows.Controls.WebControl). It keeps
// the address or markup it is given and reports loading as a browser would, but draws no page.
using System;
using System.Windows.Controls;
using Awesomium.Core;

namespace Awesomium.Windows.Controls
{
    public class WebControl : Control
    {
        private string _source;
        private string _title = string.Empty;

        /// <summary>
        /// Raised by a page asking to open a link outside the view; no page here asks.
        /// </summary>
#pragma warning disable 67
        public event OpenExternalLinkEventHandler OpenExternalLink;
#pragma warning restore 67
        public event BeginLoadingEventHandler BeginLoading;
        public event EventHandler LoadCompleted;

        /// <summary>
        /// The title of the loaded page: the address for a URL, the title element for markup.
        /// </summary>
        public string Title
        {
            get { return _title; }
        }

        public void LoadURL(string url)
        {
            Load(url, url);
        }

        public void LoadHTML(string html)
        {
            var start = html.IndexOf("<title>", StringComparison.OrdinalIgnoreCase);
            var end = html.IndexOf("</title>", StringComparison.OrdinalIgnoreCase);
            Load("local://base_request.html", start >= 0 && end > start ? html.Substring(start + 7, end - start - 7) : string.Empty);
        }

        public void Reload()
        {
            if (_source != null)
            {
                Load(_source, _title);
            }
        }

        public void Close()
        {
            _source = null;
        }

        private void Load(string source, string title)
        {
            _source = source;
            if (BeginLoading != null)
            {
                BeginLoading(this, new BeginLoadingEventArgs());
            }
            _title = title;
            if (LoadCompleted != null)
            {
                LoadCompleted(this, EventArgs.Empty);
            }
        }
    }
}
