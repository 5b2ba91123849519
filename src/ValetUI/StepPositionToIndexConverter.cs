using System;
using System.Windows.Data;

namespace ValetUI
{
    /// <summary>A wizard step's Position (from 1) as the index of its tab (from 0).</summary>
    public class StepPositionToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)value - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)value + 1;
        }
    }
}
