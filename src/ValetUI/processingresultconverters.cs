/*
 * Provides converters for the processing result XAML: one decides whether the encoding picker is
 * shown, and the other turns a selected summary option into the control to display. SummaryOption
 * pairs a label and a count with that control.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ValetUI
{
    /// <summary>
    /// Detect if user should enter an encoding or not
    /// </summary>
    public class SelectEncodingVisibilityConverter : IMultiValueConverter
    {

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects two booleans in binding order, encoding-valid first and local-file second;
            // any other value type throws on the cast.
            bool isValidEncoding = (bool)values[0];
            bool isFileLocal = (bool)values[1];

            // Shows the picker only for a local file with an invalid encoding. For example, local
            // true and valid false gives Visible, while any non-local file gives Collapsed.
            return (isFileLocal && !isValidEncoding) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class SummaryItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // A non-null value must be a SummaryOption; its UserControl becomes the displayed
                // content.
                return ((SummaryOption)value).UserControl;
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class SummaryOption
    {
        public string Label { get; set; }
        public FrameworkElement UserControl { get; set; }
        public int Count { get; set; }
    }
}
