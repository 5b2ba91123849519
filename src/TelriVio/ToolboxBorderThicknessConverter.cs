/*
 * Maps a bool to a border thickness: true gives 1 on every side, while false, null or any non-bool
 * value gives none. It converts one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace TelriVio
{
    public class ToolboxBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool) || !(bool)value)
                return new Thickness(0, 0, 0, 0);
            return new Thickness(1, 1, 1, 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
