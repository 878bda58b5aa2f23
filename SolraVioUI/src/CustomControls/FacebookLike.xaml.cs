/*
 * Hosts a Facebook Like button inside an Awesomium web view by loading an HTML page whose iframe
 * points at the like plugin. Links that the page opens externally are shown in a
 * PopupFacebookLogin window. When that window closes, the web view reloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SolraVio.UI;
using SolraVio.UI.Conditions;
using System.Windows.Controls.Primitives;
using Common;
using System.Windows.Threading;
using SolraVio.PlaylistParser;
using SolraVio.Interface;
using Awesomium.Core;
using Awesomium.Windows.Controls;

namespace SolraVio.UI.CustomControls
{
    public partial class FacebookLike : UserControl
    {
        private string _likeUrl = "http://www.facebook.com/Dravoto";
        public string likeUrl
        {
            get { return _likeUrl; }
            set { _likeUrl = value; }
        }

        private bool _showFaces;
        public bool ShowFaces
        {
            get { return _showFaces; }
            set { _showFaces = value; }
        }

        private FacebookLikeButtonLayoutStyle _layoutStyle = FacebookLikeButtonLayoutStyle.button_count;
        public FacebookLikeButtonLayoutStyle LayoutStyle
        {
            get { return _layoutStyle; }
            set { _layoutStyle = value; }
        }

        public FacebookLike()
        {
            InitializeComponent();
            webViewer.OpenExternalLink += new OpenExternalLinkEventHandler(OpenPopup);
            // The HTML is built once, here, from the field values at this moment, so changing
            // likeUrl, ShowFaces or LayoutStyle after construction does not alter the loaded page.
            // The layout enum is written by name, for example button_count, and ShowFaces as True
            // or False.
            webViewer.LoadHTML("<html><body>" +
                string.Format("<iframe src=\"http://www.facebook.com/plugins/like.php?href={0}&amp;", _likeUrl) +
                "send=false&amp;" +
                string.Format("layout={0}&amp;", _layoutStyle) +
                "width=450&amp;" +
                string.Format("show_faces={0}&amp;", _showFaces) +
                "action=like&amp;colorscheme=light&amp;font&amp;height=21\"scrolling=\"no\" frameborder=\"0\"" +
                "style=\"border:none; width:450px; height:80px\"></iframe></body></html>");
        }

        private void OpenPopup(object sender, OpenExternalLinkEventArgs e)
        {
            string url = e.Url;
            // Links from the locally loaded HTML carry the local base-request prefix. That prefix
            // is replaced with the Facebook host before the popup loads the address.
            url = url.Replace("local://base_request.html", "http://www.facebook.com");
            PopupFacebookLogin window =new PopupFacebookLogin().UrlToOpen(url);
            window.Show();
            window.Closed += popup_Closed;
        }

        private void popup_Closed(object sender, EventArgs e)
        {
            // This runs after every popup close, whatever page the popup ended on.
            webViewer.Reload();
        }
    }
}
