/*
 * A one-way WPF converter that turns a double into Visibility: Visible when the value is positive,
 * Collapsed otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TelriVio
{
    public class BackScrollConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything other than a boxed double, including null or an int, gives Collapsed; 0.0
            // gives Collapsed and 12.5 gives Visible.
            if (value is double && (double)value > 0)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotImplementedException();
        }
    }
}
