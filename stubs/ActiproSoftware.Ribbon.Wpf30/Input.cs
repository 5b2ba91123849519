// Stand-in for the Actipro ribbon input types (vendor library not served by any registry): RibbonCommand, a RoutedUICommand with label and images, and the value parameters ribbon controls pass to commands.
using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ActiproSoftware.Windows.Controls.Ribbon.Input
{
    public class RibbonCommand : RoutedUICommand
    {
        private readonly string imageSourceSmallPath;
        private readonly string imageSourceLargePath;
        private ImageSource imageSourceSmall;
        private ImageSource imageSourceLarge;

        public RibbonCommand(string name, Type ownerType)
            : this(name, ownerType, name)
        {
        }

        public RibbonCommand(string name, Type ownerType, string label)
            : base(label ?? name, name, ownerType)
        {
            Label = label;
        }

        public RibbonCommand(string name, Type ownerType, string label, string imageSourceSmallPath, string imageSourceLargePath)
            : this(name, ownerType, label, imageSourceSmallPath, imageSourceLargePath, null)
        {
        }

        public RibbonCommand(string name, Type ownerType, string label, string imageSourceSmallPath, string imageSourceLargePath, string screenTipDescription)
            : this(name, ownerType, label)
        {
            this.imageSourceSmallPath = imageSourceSmallPath;
            this.imageSourceLargePath = imageSourceLargePath;
            ScreenTipDescription = screenTipDescription;
        }

        public RibbonCommand(string name, Type ownerType, string label, ImageSource imageSourceSmall, ImageSource imageSourceLarge, object screenTipDescription)
            : this(name, ownerType, label)
        {
            this.imageSourceSmall = imageSourceSmall;
            this.imageSourceLarge = imageSourceLarge;
            ScreenTipDescription = screenTipDescription;
        }

        public string Label { get; private set; }

        public object ScreenTipDescription { get; private set; }

        public ImageSource ImageSourceSmall
        {
            get { return imageSourceSmall ?? (imageSourceSmall = LoadImage(imageSourceSmallPath)); }
        }

        public ImageSource ImageSourceLarge
        {
            get { return imageSourceLarge ?? (imageSourceLarge = LoadImage(imageSourceLargePath)); }
        }

        private static ImageSource LoadImage(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            try
            {
                return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
            }
            catch (IOException)
            {
                // An image resource that is not deployed leaves the command without an image.
                return null;
            }
        }
    }

    public interface ICheckableCommandParameter
    {
        bool Handled { get; set; }
        bool? IsChecked { get; set; }
        object Tag { get; }
    }

    public interface IValueCommandParameter
    {
        object Value { get; }
    }

    public class CheckableCommandParameter : ICheckableCommandParameter
    {
        public bool Handled { get; set; }
        public bool? IsChecked { get; set; }
        public object Tag { get; set; }
    }

    public class ValueCommandParameter<T> : IValueCommandParameter
    {
        public bool Handled { get; set; }
        public T Value { get; set; }
        public T UpdatedValue { get; set; }

        object IValueCommandParameter.Value
        {
            get { return Value; }
        }
    }

    public class ObjectValueCommandParameter : ValueCommandParameter<object>
    {
    }

    public class StringValueCommandParameter : ValueCommandParameter<string>
    {
    }

    public class BrushValueCommandParameter : ValueCommandParameter<Brush>
    {
    }

    public class DoubleValueCommandParameter : ValueCommandParameter<double>
    {
    }

    public class FontFamilyValueCommandParameter : ValueCommandParameter<FontFamily>
    {
    }
}
