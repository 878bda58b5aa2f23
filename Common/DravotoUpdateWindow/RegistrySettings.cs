using System;
using Common.Tools;

namespace Common.DravotoUpdateWindow
{
    /// <summary>
    /// What the update window keeps about a program in the user's registry
    /// (HKCU\Software\Dravoto\&lt;program&gt;).
    /// </summary>
    public class RegistrySettings
    {
        private readonly Regedit _regedit;

        public RegistrySettings(string appRegistryName)
        {
            _regedit = new Regedit(Hive.CurrentUser, @"Software\Dravoto\" + appRegistryName);
        }

        /// <summary>
        /// When the update window was last shown; DateTime.MinValue when never.
        /// </summary>
        public DateTime UpdateWindowShownTime
        {
            get { return Get("UpdateWindowShownTime", DateTime.MinValue); }
            set { Set("UpdateWindowShownTime", value); }
        }

        /// <summary>
        /// Set when an update installation was started and not yet noticed by the next start.
        /// </summary>
        public bool IsInstallationStarted
        {
            get { return Get("IsInstallationStarted", false); }
            set { Set("IsInstallationStarted", value); }
        }

        private T Get<T>(string name, T defaultValue)
        {
            using (var session = _regedit.OpenSession())
                return session.GetValue(name, defaultValue);
        }

        private void Set<T>(string name, T value)
        {
            using (var session = _regedit.OpenSession())
                session.SetValue(name, value);
        }
    }
}
