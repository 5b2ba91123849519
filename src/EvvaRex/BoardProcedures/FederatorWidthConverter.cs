/*
 * Turns an available width into a display width: it subtracts 20 and caps the result at 1024, and
 * it only converts in one direction.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EvvaRex.BoardProcedures {

    public class FederatorWidthConverter : IValueConverter {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            // The value must be a boxed Double. For example, 800 gives 780, and 2000 gives 1980,
            // which is capped to 1024; 1044 gives exactly 1024.
            Double innerDisplayWidth = ((Double)value) - 20;
            if (innerDisplayWidth < 1024)
                return innerDisplayWidth;
            else
                return 1024.0;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
