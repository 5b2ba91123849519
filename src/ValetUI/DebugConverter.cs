/*
 * A WPF value converter that breaks into an attached debugger each time a binding converts a
 * value, then returns that value unchanged; converting back throws NotSupportedException.
 */
using BoardClientLibrary.Properties;
using System;
using System.Windows;
using System.Windows.Data;

namespace ValetUI
{
    public class DebugConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Diagnostics.Debugger.Break();
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
