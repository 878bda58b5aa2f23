namespace Common.DravotoUpdateWindow
{
    /// <summary>
    /// Notes that an update installation is started and tells the next start that it is the
    /// first one after that installation.
    /// </summary>
    public class NotificationAfterInstallationDetector
    {
        private readonly RegistrySettings _settings;

        public NotificationAfterInstallationDetector(RegistrySettings settings)
        {
            _settings = settings;
        }

        public void InstallationStarted()
        {
            _settings.IsInstallationStarted = true;
        }

        /// <summary>
        /// True once after an installation was started; the note is then cleared.
        /// </summary>
        public bool IsFirstStartAfterInstallation()
        {
            if (!_settings.IsInstallationStarted)
                return false;
            _settings.IsInstallationStarted = false;
            return true;
        }
    }
}
