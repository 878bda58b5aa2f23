/*
 * Updating runs three steps in order: note in the registry that an installation started, download
 * and start the installer, then ask the application to shut down. The factory captures the three
 * parts once and builds a new updater from them on each call.
 */
using System;

namespace Common.DravotoUpdateWindow
{
    /// <summary>
    /// Updates the program: notes the installation, starts the online installer and closes the program.
    /// </summary>
    public class OnlineInstallerUpdater
    {
        private readonly NotificationAfterInstallationDetector _detector;

        private readonly OnlineInstallerRunner _runner;

        private readonly QuickMusicFinderShutdown _shutdown;

        public OnlineInstallerUpdater(NotificationAfterInstallationDetector detector, OnlineInstallerRunner runner,
                                      QuickMusicFinderShutdown shutdown)
        {
            _detector = detector;
            _runner = runner;
            _shutdown = shutdown;
        }

        public void Update(string installerUrl)
        {
            // The note is written first so the next start sees it; if the download throws,
            // shutdown is not reached and the note stays set.
            _detector.InstallationStarted();
            _runner.Run(installerUrl);
            _shutdown.Shutdown();
        }
    }

    /// <summary>
    /// Makes the updater of the update window from its parts.
    /// </summary>
    public class OnlineInstallerUpdaterFactory
    {
        private readonly Func<OnlineInstallerUpdater> _create;

        public OnlineInstallerUpdaterFactory(NotificationAfterInstallationDetector detector, OnlineInstallerRunner runner,
                                             QuickMusicFinderShutdown shutdown)
        {
            _create = () => new OnlineInstallerUpdater(detector, runner, shutdown);
        }

        public OnlineInstallerUpdater CreateInstance()
        {
            return _create();
        }
    }
}
