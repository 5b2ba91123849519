/*
 * Replaces a code with its description from a dictionary in a multi-binding, falling back to the
 * raw inputs when no lookup is possible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace TelriVio.FastTrack.View
{
    public class SampleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2)
            {
                return null;
            }

            var code2Desc = values[0] as IDictionary<string, string>;
            if (code2Desc == null)
            {
                return values[0];
            }

            var code = values[1] as string;
            // Blank codes and codes missing from the dictionary come back unchanged; e.g. with {A:
            // Alpha}, "A" gives "Alpha" and "B" gives "B".
            if (string.IsNullOrWhiteSpace(code) || !code2Desc.ContainsKey(code))
            {
                return values[1];
            }

            return code2Desc[code];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
