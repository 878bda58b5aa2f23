/*
 * Downloads an installer into the temp folder and starts it with /LANG= set to the language given
 * at construction.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Common.DravotoUpdateWindow
{
    /// <summary>
    /// Downloads the program's online installer and starts it in the user's language.
    /// </summary>
    public class OnlineInstallerRunner
    {
        private readonly string _language;

        public OnlineInstallerRunner(string language)
        {
            _language = language;
        }

        public void Run(string installerUrl)
        {
            // The name comes from the URL's path, so a query string stays out of it.
            string file = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(installerUrl).LocalPath));
            using (var client = new WebClient())
                client.DownloadFile(installerUrl, file);
            Process.Start(file, "/LANG=" + _language);
        }
    }
}
