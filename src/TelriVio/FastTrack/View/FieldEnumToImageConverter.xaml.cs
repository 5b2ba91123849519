/*
 * Picks an icon for a field's role by mapping each FieldTypeWrapper value to an image resource
 * packed in the application assembly, for one-way bindings only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using TelriVio.FastTrack.ViewModel;

namespace TelriVio.FastTrack.View
{
    public class FieldEnumToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed FieldTypeWrapper; the unboxing cast throws on null or on
            // any other type.
            switch ((FieldTypeWrapper) value)
            {
                case FieldTypeWrapper.Code:
                    return new BitmapImage(new Uri("pack://application:,,,/TelriVio;component/SQLFederator/View/Icons/code.png"));
                case FieldTypeWrapper.Desc:
                    return new BitmapImage(new Uri("pack://application:,,,/TelriVio;component/SQLFederator/View/Icons/desc.png"));
                case FieldTypeWrapper.Cube:
                    return new BitmapImage(new Uri("pack://application:,,,/TelriVio;component/SQLFederator/View/Icons/molap.png"));
                case FieldTypeWrapper.CubeROLAP:
                    return new BitmapImage(new Uri("pack://application:,,,/TelriVio;component/SQLFederator/View/Icons/rolap.png"));
                // Ignore gets an empty image with no source, so no icon is shown.
                case FieldTypeWrapper.Ignore:
                    return new BitmapImage();
                // Any other enum value falls back to the same icon as Code.
                default:
                    return new BitmapImage(new Uri("pack://application:,,,/TelriVio;component/SQLFederator/View/Icons/code.png"));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
