/*
 * Turns a nullable checkbox state into a plain bool for binding, treating an indeterminate or
 * missing value as false. In the other direction it passes the value through unchanged.
 */
using System;
using System.Windows.Data;

namespace BoardSelectionConfigurator
{
    /// <summary>
    /// Boolean Converter
    /// </summary>
    public class IsCheckedToBoolConverter : IValueConverter
    {
        public object Convert(object value,
                                        Type targetType,
                                            object parameter,
                             System.Globalization.CultureInfo culture)
        {
            if (value is bool?)
            {
                // A boxed bool also matches bool?, so only a true value returns true. Null, false
                // and non-bool inputs all give false.
                if ((bool?)value == true) { return true; }
            }

            return false;
        }
        public object ConvertBack(object value,
                                     Type targetType,
                                         object parameter,
                                System.Globalization.CultureInfo culture)
        {
            // No conversion is made, so the target receives whatever value the control produced,
            // including null.
            return value;
        }
    }
}
