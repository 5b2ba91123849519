using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace EvvaRex
{
    /// <summary>
    /// Helper for getting mouse position
    /// </summary>
    public class MouseUtilities
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public int X;
            public int Y;
        };

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(System.IntPtr hwnd, ref Win32Point pt);

        /// <summary>
        /// Gets the mouse position relative to the specified object.
        /// </summary>
        /// <param name="relativeTo">The object that we need to find the mouse position relative to.</param>
        /// <returns>Mouse position.</returns>
        public static Point GetMousePosition(Visual relativeTo)
        {
            Win32Point mouse;
            mouse = new Win32Point();
            GetCursorPos(ref mouse);

            return relativeTo.PointFromScreen(new Point(mouse.X, mouse.Y));
        }
    }
}
