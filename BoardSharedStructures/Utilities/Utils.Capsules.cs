using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BoardUtilities
{
    public static partial class Utils
    {
        /// <summary>A picture of the element as it is drawn now, at the given size (device-independent pixels) and resolution; with useAlpha false the transparent parts are white.</summary>
        public static BitmapSource GetBitmapImageSnapshot(FrameworkElement element, int width, int height, bool useAlpha = false, double dpiX = 96, double dpiY = 96)
        {
            var bitmap = new RenderTargetBitmap((int)System.Math.Max(width * dpiX / 96, 1), (int)System.Math.Max(height * dpiY / 96, 1), dpiX, dpiY, PixelFormats.Pbgra32);
            if (!useAlpha)
            {
                var background = new DrawingVisual();
                using (var dc = background.RenderOpen())
                    dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
                bitmap.Render(background);
            }
            bitmap.Render(element);
            return bitmap;
        }
    }
}
