using System.Windows;

namespace Common.DravotoUpdateWindow
{
    /// <summary>
    /// Closes the program so that the installer can replace its files.
    /// </summary>
    public class QuickMusicFinderShutdown
    {
        private readonly Application _application;

        public QuickMusicFinderShutdown(Application application)
        {
            _application = application;
        }

        public void Shutdown()
        {
            _application.Dispatcher.BeginInvoke((System.Action)(() => _application.Shutdown()));
        }
    }
}
