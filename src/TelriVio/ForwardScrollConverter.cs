/*
 * A multi-value converter that shows an element (Visible) only while the first bound double is
 * smaller than the second; any other combination gives Collapsed.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace TelriVio
{
    public class ForwardScrollConverter:IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {            
            // Needs at least two values, and both must be boxed doubles; for example, 40 and 100
            // give Visible, while 100 and 100 give Collapsed.
            if (values[1] != null && values[1] is double && values[0] != null && values[0] is double && (double)values[0] < (double)values[1])
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotImplementedException();
        }
    }
}
