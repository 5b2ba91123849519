/*
 * A multi-value converter that computes a right margin from three doubles. It takes the first
 * value minus the second, floors the result at zero, and caps it at the third value minus 26. It
 * returns a zero Thickness when there are fewer than three values, or exactly three that are not
 * all doubles. ConvertBack is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Linq;
using System.Globalization;

namespace TelriVio
{
    public class MouseOverButtonMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Count() < 3 || (values.Count() == 3 && (!(values[0] is double) || !(values[1] is double) || !(values[2] is double))))
                return new Thickness(0);
            double LastElementOffset = ((double)values[0] - (double)values[1]);
            LastElementOffset = LastElementOffset > 0 ? LastElementOffset : 0;
            var pointerOffset = (double)values[2];
            //-26 - approximate width of textbox + button
            var offset = LastElementOffset > pointerOffset - 26 ? pointerOffset - 26 : LastElementOffset;
            return new Thickness(0, 0, offset, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
