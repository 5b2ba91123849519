/*
 * Turns a string into a BitmapImage loaded from the TelriVio assembly's CapsuleDialogs/Imgs
 * folder, with .png added, through a pack URI. ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace TelriVio
{
    public class PreviewConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path = value as string;
            string urlPath = "pack://application:,,,/TelriVio;component/CapsuleDialogs/Imgs/" + path + ".png";
            return new BitmapImage(new Uri(urlPath));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
