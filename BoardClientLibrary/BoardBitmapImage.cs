/*
 * Supplies image sources that read their picture only when first asked for its size, format or
 * pixels, and keep it until a source property changes. The base class passes every BitmapSource
 * query to the kept picture, and each derived class says where to read from: the current capsule's
 * media written to a cache directory, or an absolute address. A static helper reports a file's
 * type, size, dimensions and last write time.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BoardBaseClasses;
using BoardCapsuleManager;

namespace BoardClientLibrary
{
    /// <summary>A picture read when first drawn, from where the derived class says; an empty pixel when it cannot be read.</summary>
    public abstract class BoardBitmapSourceBase : BitmapSource
    {
        /// <summary>
        /// Null until first needed and again after Reset; it also keeps the fallback pixel, so a
        /// failed read is not tried again until a property changes.
        /// </summary>
        private BitmapSource _image;

        private BitmapSource Image
        {
            // The fallback is a single 1x1 Bgra32 pixel of four zero bytes, so its alpha is zero
            // and it is transparent, with a stride of 4 (one pixel of four bytes).
            get { return _image ?? (_image = Read() ?? Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4)); }
        }

        protected abstract BitmapSource Read();

        /// <summary>The picture is read again when next drawn.</summary>
        protected static void Reset(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BoardBitmapSourceBase)d)._image = null;
        }

        protected static BitmapSource ReadFile(Uri uri)
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole file during EndInit, so the file is not kept open, and
                // Freeze lets the image be used from other threads; the listed read errors give
                // null, which Image turns into the fallback pixel.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = uri;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception ex) when (ex is IOException || ex is NotSupportedException || ex is System.Net.WebException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// Each of these overrides goes through Image, so any of them can start the read.
        /// </summary>
        public override int PixelWidth { get { return Image.PixelWidth; } }

        public override int PixelHeight { get { return Image.PixelHeight; } }

        public override double DpiX { get { return Image.DpiX; } }

        public override double DpiY { get { return Image.DpiY; } }

        public override PixelFormat Format { get { return Image.Format; } }

        public override BitmapPalette Palette { get { return Image.Palette; } }

        public override void CopyPixels(Int32Rect sourceRect, Array pixels, int stride, int offset)
        {
            Image.CopyPixels(sourceRect, pixels, stride, offset);
        }

        public override void CopyPixels(Array pixels, int stride, int offset)
        {
            Image.CopyPixels(pixels, stride, offset);
        }

        public override void CopyPixels(Int32Rect sourceRect, IntPtr buffer, int bufferSize, int stride)
        {
            Image.CopyPixels(sourceRect, buffer, bufferSize, stride);
        }
    }

    /// <summary>An image of the current capsule's media, by its Guid; drawn from the media cache.</summary>
    public class BoardBitmapImage : BoardBitmapSourceBase
    {
        /// <summary>
        /// With Reset as the change callback, the kept picture is dropped whenever the Guid
        /// changes.
        /// </summary>
        public static readonly DependencyProperty ImageIDProperty = DependencyProperty.Register("ImageID", typeof(Guid), typeof(BoardBitmapImage), new PropertyMetadata(Guid.Empty, Reset));

        public BoardBitmapImage()
        {
        }

        public BoardBitmapImage(Guid imageID)
        {
            ImageID = imageID;
        }

        public Guid ImageID
        {
            get { return (Guid)GetValue(ImageIDProperty); }
            set { SetValue(ImageIDProperty, value); }
        }

        protected override BitmapSource Read()
        {
            // When the capsule has no such medium, null is returned and the fallback pixel shows;
            // otherwise the file is read from the media directory path followed by the Guid's
            // text.
            return LoadImageToCache(ImageID) ? ReadFile(new Uri(BoardCapsuleManager.BoardCapsuleManager.TMP_MEDIA_DIRECTORY + ImageID)) : null;
        }

        /// <summary>Writes the current capsule's medium to the media cache if it is not there; false when there is no such medium.</summary>
        public static bool LoadImageToCache(Guid imageID)
        {
            return MediaMetaDataManager.WriteToCache(BoardContext.Current.CurrentCapsule, imageID);
        }

        /// <summary>
        /// Freezable needs this to create an instance of the same type when it clones.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BoardBitmapImage();
        }
    }

    /// <summary>An image read from an address (a file or a web address).</summary>
    public class BoardRemoteBitmapImage : BoardBitmapSourceBase
    {
        public static readonly DependencyProperty ImagePathProperty = DependencyProperty.Register("ImagePath", typeof(string), typeof(BoardRemoteBitmapImage), new PropertyMetadata(null, Reset));

        public BoardRemoteBitmapImage()
        {
        }

        public BoardRemoteBitmapImage(string imagePath)
        {
            ImagePath = imagePath;
        }

        public string ImagePath
        {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        protected override BitmapSource Read()
        {
            Uri uri;
            // Only absolute addresses are read; a null or relative path gives null, so the
            // fallback pixel shows.
            return Uri.TryCreate(ImagePath, UriKind.Absolute, out uri) ? ReadFile(uri) : null;
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BoardRemoteBitmapImage();
        }
    }

    /// <summary>What the background window tells of an image file.</summary>
    public static class ImageFileInfo
    {
        public static string GetFileType(string fileName)
        {
            // For photo.png the extension .png becomes PNG and the result is "Type : PNG"; a name
            // without an extension, or null, gives an empty string.
            string extension = Path.GetExtension(fileName ?? "").TrimStart('.').ToUpperInvariant();
            return string.IsNullOrEmpty(extension) ? string.Empty : "Type : " + extension;
        }

        /// <summary>Width and height in pixels.</summary>
        public static int[] GetFileWidthAndHeight(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                // Only the first frame is measured; DelayCreation postpones building its pixels,
                // and the stream is closed when the using block ends.
                var frame = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Frames[0];
                return new[] { frame.PixelWidth, frame.PixelHeight };
            }
        }

        public static long GetFileSize(string path)
        {
            return new FileInfo(path).Length;
        }

        public static string GetLastModified(string path)
        {
            // The g format gives the short date and short time in the current culture.
            return File.GetLastWriteTime(path).ToString("g");
        }
    }
}
