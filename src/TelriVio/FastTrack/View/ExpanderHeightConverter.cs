/*
 * Maps a bound value to its number minus 30, never less than 150, for a one-way binding
 * (ConvertBack throws).
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TelriVio.FastTrack.View
{
    public class ExpanderHeightConverter : BaseConverter<ExpanderHeightConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var oldValue = 0.0d;

            if (Double.TryParse(value.ToString(), out oldValue))
            {
                oldValue = oldValue - 30;
            }

            // Text that fails to parse leaves 0 and so gives 150; e.g. 400 gives 370, while 160
            // gives 130 and is raised to 150.
            return Math.Max(oldValue, 150);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
