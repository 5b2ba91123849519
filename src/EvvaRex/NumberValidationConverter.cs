/*
 * Passes a bound value through unchanged in either binding direction when its text parses as a
 * double, and turns any non-numeric value into null.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace EvvaRex
{
    public class NumberValidationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d;
            // A null value skips the parse and is returned as null. Parsing uses the thread's
            // current culture, not the culture argument, so "12.5" comes back unchanged while
            // "abc" yields null.
            if (value != null && !double.TryParse(value.ToString(), out d))
            {
                return null;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d;
            if (value != null && !double.TryParse(value.ToString(), out d))
            {
                return null;
            }
            return value;
        }
    }
}
