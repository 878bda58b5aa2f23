using System.Windows;

namespace Common.DravotoDialogs
{
    public enum DravotoDialogButton
    {
        OK = MessageBoxButton.OK,
        YesNo = MessageBoxButton.YesNo
    }

    public enum DravotoDialogIcon
    {
        None = MessageBoxImage.None,
        Question = MessageBoxImage.Question,
        Warning = MessageBoxImage.Warning
    }

    /// <summary>
    /// The button the user chose.
    /// </summary>
    public enum DravotoDialogResult
    {
        OK = MessageBoxResult.OK,
        Yes = MessageBoxResult.Yes,
        No = MessageBoxResult.No
    }

    /// <summary>
    /// The maker's message box: a caption, a text, buttons and an icon, shown over the active window.
    /// </summary>
    public static class DravotoDialog
    {
        public static DravotoDialogResult Show(string caption, string text)
        {
            return Show(caption, text, DravotoDialogButton.OK, DravotoDialogIcon.None);
        }

        public static DravotoDialogResult Show(string caption, string text, DravotoDialogIcon icon)
        {
            return Show(caption, text, DravotoDialogButton.OK, icon);
        }

        public static DravotoDialogResult Show(string caption, string text, DravotoDialogButton buttons, DravotoDialogIcon icon)
        {
            return (DravotoDialogResult)MessageBox.Show(text, caption, (MessageBoxButton)buttons, (MessageBoxImage)icon);
        }
    }
}
