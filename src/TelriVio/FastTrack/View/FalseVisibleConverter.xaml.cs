/*
 * Maps a boolean false to Visible and everything else, including true, null or a non-boolean
 * value, to Collapsed, for one-way bindings only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TelriVio.FastTrack.View
{
    public class FalseVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value is bool && !(bool)value ? Visibility.Visible : System.Windows.Visibility.Collapsed; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
