using System.Reflection;
using System.Windows;

namespace Common
{
    /// <summary>
    /// The maker's programs that have an About window.
    /// </summary>
    public enum DravotoAboutProgram
    {
        AlsaTix
    }

    /// <summary>
    /// Shows the About window of a program: its name, its version and the user's id.
    /// </summary>
    public static class DravotoAbout
    {
        public static void Show(DravotoAboutProgram program, Assembly assembly, string userId)
        {
            MessageBox.Show(string.Format(DravotoCommon.WndAboutText, program, assembly.GetName().Version, userId),
                            string.Format(DravotoCommon.WndAboutTitle, program),
                            MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
