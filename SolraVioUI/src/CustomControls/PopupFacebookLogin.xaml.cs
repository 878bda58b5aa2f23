/*
 * A window that loads a given address in an Awesomium web view and copies the page title into its
 * own title bar. When a load completes with a page title of exactly "Facebook", the window closes
 * itself.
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
    public partial class PopupFacebookLogin : Window
    {
        public PopupFacebookLogin()
        {
            InitializeComponent();
            webViewer.LoadCompleted += new EventHandler(webViewer_LoadCompleted);
            webViewer.BeginLoading += new BeginLoadingEventHandler(webViewer_BeginLoading);
        }

        private void webViewer_BeginLoading(object sender, BeginLoadingEventArgs e)
        {
            WebControl webControl = sender as WebControl;
            // While a page is loading, its title is copied unless it is exactly "Facebook".
            if (webControl.Title != "Facebook")
            {
                this.Title = webControl.Title;
            }
        }

        void webViewer_LoadCompleted(object sender, EventArgs e)
        {
            WebControl webControl = sender as WebControl;
            if (webControl.Title == "Facebook")
            {
                this.Close();
            }
            else
            {
                this.Title = webControl.Title;
            }
        }

        /// <summary>
        /// Returns the same window so that creation, loading and Show can be chained. Loading
        /// starts before the window is shown.
        /// </summary>
        internal PopupFacebookLogin UrlToOpen(string urlToOpen)
        {
            webViewer.LoadURL(urlToOpen);
            return this;
        }
    }
}
