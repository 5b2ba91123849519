using System.Windows;

namespace BoardClientLibrary
{
    public static partial class BoardClientUtils
    {
        /// <summary>The size of the primary screen in device pixels (WPF's own sizes are in units of 1/96 inch).</summary>
        public static Size GetScreenSizeInRealPixels()
        {
            var window = Application.Current == null ? null : Application.Current.MainWindow;
            var source = window == null ? null : PresentationSource.FromVisual(window);
            var toDevice = source == null ? System.Windows.Media.Matrix.Identity : source.CompositionTarget.TransformToDevice;
            return new Size(SystemParameters.PrimaryScreenWidth * toDevice.M11, SystemParameters.PrimaryScreenHeight * toDevice.M22);
        }
    }
}
