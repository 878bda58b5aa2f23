using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace SolraVio.UI.DragDrop
{
    /// <summary>
    /// Reads the mouse position from the system cursor, because WPF does not update
    /// Mouse.GetPosition while a drag and drop is running.
    /// </summary>
    public static class MouseUtilities
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(ref Win32Point pt);

        /// <summary>
        /// Returns the cursor position relative to the given visual.
        /// </summary>
        public static Point GetMousePosition(Visual relativeTo)
        {
            var mouse = new Win32Point();
            GetCursorPos(ref mouse);
            return relativeTo.PointFromScreen(new Point(mouse.X, mouse.Y));
        }
    }
}
