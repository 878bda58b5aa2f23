using System;
using System.Globalization;
using System.Reflection;
using Common.Models;
using FmUpdater;
using GAnalytics.GAnalytics;

namespace Common.DravotoUpdateWindow
{
    /// <summary>
    /// Decides whether the update window is shown and carries out the update.
    /// </summary>
    public class UpdateWindowModel
    {
        private readonly string _startProductUpdate;

        private readonly RegistrySettings _settings;

        private readonly CurrentTimeProvider _timeProvider;

        private readonly OnlineInstallerUpdater _updater;

        private readonly NotificationAfterInstallationDetector _detector;

        private readonly ApplicationSettings _applicationSettings;

        /// <param name="startProductUpdate">The web setting "Start_Product_Update": "true" lets the window show.</param>
        /// <param name="analyticsCollector">The analytics collector of the window; it sends nothing, so no event is handed to it.</param>
        public UpdateWindowModel(string startProductUpdate, RegistrySettings settings, CurrentTimeProvider timeProvider,
                                 OnlineInstallerUpdater updater, NotificationAfterInstallationDetector detector,
                                 ApplicationSettings applicationSettings, GAnalyticsAsyncCollector analyticsCollector)
        {
            _startProductUpdate = startProductUpdate;
            _settings = settings;
            _timeProvider = timeProvider;
            _updater = updater;
            _detector = detector;
            _applicationSettings = applicationSettings;
        }

        /// <summary>
        /// The running version of the program.
        /// </summary>
        public Version CurrentVersion
        {
            get { return Assembly.GetEntryAssembly().GetName().Version; }
        }

        public ApplicationSettings ApplicationSettings
        {
            get { return _applicationSettings; }
        }

        /// <summary>
        /// True when the web setting allows the window, this is not the first start after an
        /// installation, the window was not shown today and the update service has a newer version.
        /// Asks the service, so it is called off the UI thread.
        /// </summary>
        public bool IsUpdateDue()
        {
            bool start;
            if (!bool.TryParse(_startProductUpdate, out start) || !start)
                return false;
            if (_detector.IsFirstStartAfterInstallation())
                return false;
            if (_settings.UpdateWindowShownTime.Date == _timeProvider.Now.Date)
                return false;
            var culture = new CultureInfo(_applicationSettings.Culture);
            return AppUpdater.CheckForUpdate(_applicationSettings.CurrentApplication, CurrentVersion, culture) == UpdateStatus.UpdateAvailable;
        }

        /// <summary>
        /// Starts the installer of the version found by IsUpdateDue and closes the program.
        /// </summary>
        public void Update()
        {
            _updater.Update(AppUpdater.UpdateInformation.DownloadURL);
        }
    }
}
