using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BoardUtilities
{
    public static partial class Utils
    {
        /// <summary>A picture of the element as it is drawn now, at the given size; with useAlpha false the transparent parts are white.</summary>
        public static BitmapSource GetBitmapImageSnapshot(FrameworkElement element, int width, int height, bool useAlpha)
        {
            var bitmap = new RenderTargetBitmap(System.Math.Max(width, 1), System.Math.Max(height, 1), 96, 96, PixelFormats.Pbgra32);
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
