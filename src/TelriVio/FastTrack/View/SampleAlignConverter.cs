/*
 * Aligns a text sample by its content: numbers right, dates centered, blank or other text left.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TelriVio.FastTrack.View
{
    public class SampleAlignConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as string;
            if (string.IsNullOrWhiteSpace(s))
            {
                return HorizontalAlignment.Left;
            }

            var number = 0.0d;
            // Parsing uses the current culture, not the culture argument; numbers are tried before
            // dates, so text that reads as both is right-aligned, and e.g. "12.5" goes right.
            if (double.TryParse(s, out number))
            {
                return HorizontalAlignment.Right;
            }

            var date = DateTime.MinValue;
            if (DateTime.TryParse(s, out date))
            {
                return HorizontalAlignment.Center;
            }

            return HorizontalAlignment.Left;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
