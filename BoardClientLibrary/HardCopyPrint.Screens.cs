using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using BoardUtilities;

namespace BoardUtilities
{
    /// <summary>The image files a screen can be exported to.</summary>
    public enum ExportImageFormat
    {
        Jpeg,
        Bmp,
        Png
    }
}

namespace BoardClientLibrary
{
    /// <summary>Copies of what the client shows, on paper or in files.</summary>
    public partial class HardCopyPrint
    {
        /// <summary>Writes the element as it is drawn, on white, to an image file of the format.</summary>
        public void GenerateImage(UIElement element, ExportImageFormat format, string path)
        {
            var size = element.RenderSize;
            var bitmap = Utils.GetBitmapImageSnapshot((FrameworkElement)element, (int)System.Math.Ceiling(size.Width), (int)System.Math.Ceiling(size.Height), false);
            BitmapEncoder encoder = format == ExportImageFormat.Jpeg ? new JpegBitmapEncoder() : format == ExportImageFormat.Bmp ? (BitmapEncoder)new BmpBitmapEncoder() : new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(path))
                encoder.Save(stream);
        }
    }
}
