/*
 * A WPF value converter that returns the bound value unchanged from source to target and throws
 * NotSupportedException whenever a binding tries to convert a value back.
 */
using BoardClientLibrary.Properties;
using System;
using System.Windows;
using System.Windows.Data;

namespace ValetUI
{
    public class GridSizeConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
