/*
 * Reads the cursor position through Win32 calls and turns it into coordinates relative to a given
 * WPF visual.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System;

namespace TelriVio.TreeListView
{
    public class MouseUtilities
    {
        /// <summary>
        /// Sequential layout of two 32-bit integers matches the POINT structure that the user32
        /// calls fill in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        };

        [DllImport("user32.dll")]
        static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);

        public static Point GetMousePosition(System.Windows.Media.Visual relativeTo)
        {
            Win32Point mouse = new Win32Point();
            GetCursorPos(ref mouse);

            HwndSource presentationSource = (HwndSource)PresentationSource.FromVisual(relativeTo);
            ScreenToClient(presentationSource.Handle, ref mouse);
            // The visual's origin within the window's root visual is subtracted, so a cursor at
            // client (120,80) over a visual whose origin is at (20,30) gives (100,50).
            GeneralTransform transform = relativeTo.TransformToAncestor(presentationSource.RootVisual);
            Point offset = transform.Transform(new Point(0, 0));
            return new Point(mouse.X - offset.X, mouse.Y - offset.Y);
        }
    }
}
