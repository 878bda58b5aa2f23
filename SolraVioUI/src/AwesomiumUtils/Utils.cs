using System;
using Microsoft.Win32;

namespace SolraVio.AwesomiumUtils
{
    /// <summary>
    /// Helpers for the web view that plays videos.
    /// </summary>
    public static class Utils
    {
        private static readonly Lazy<bool> _flashPlayerAvailable = new Lazy<bool>(FindFlashPlayer);

        /// <summary>
        /// Whether the Flash plugin the web view plays videos with is installed. Read once from
        /// the registry.
        /// </summary>
        public static bool FlashPlayerAvailable
        {
            get { return _flashPlayerAvailable.Value; }
        }

        private static bool FindFlashPlayer()
        {
            try
            {
                foreach (var path in new[] { @"SOFTWARE\Macromedia\FlashPlayerPlugin", @"SOFTWARE\Wow6432Node\Macromedia\FlashPlayerPlugin" })
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(path))
                    {
                        if (key != null && key.GetValue("Version") != null)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A registry that cannot be read is taken as no plugin.
            }
            return false;
        }
    }
}
