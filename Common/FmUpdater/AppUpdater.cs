using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using NLog;

namespace FmUpdater
{
    /// <summary>
    /// Asks the update service for the latest release of a program and compares it with the
    /// running version.
    /// </summary>
    public static class AppUpdater
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Base URL of the update service, from the app.config key UpdateServiceUrl.
        /// </summary>
        public static string ServiceUrl = ConfigurationManager.AppSettings["UpdateServiceUrl"];

        /// <summary>
        /// The latest release found by the last successful check; null before one.
        /// </summary>
        public static UpdateInformation UpdateInformation { get; private set; }

        /// <summary>
        /// Asks for the latest release of the program in the language of the culture. Any failure
        /// (no service, bad answer) gives Error.
        /// </summary>
        public static UpdateStatus CheckForUpdate(AppType app, Version currentVersion, CultureInfo culture)
        {
            try
            {
                string url = ServiceUrl + "latest?app=" + app + "&lang=" + culture.TwoLetterISOLanguageName;
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 10000;
                UpdateInformation information;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    information = JsonConvert.DeserializeObject<UpdateInformation>(reader.ReadToEnd());

                var latest = Version.Parse(information.AppVersion);
                UpdateInformation = information;
                return latest > currentVersion ? UpdateStatus.UpdateAvailable : UpdateStatus.NoUpdateAvailable;
            }
            catch (Exception e)
            {
                _logger.Warn("Update check failed: " + e.Message);
                return UpdateStatus.Error;
            }
        }
    }
}
