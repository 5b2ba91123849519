/*
 * Maps true to a margin of 10 on every side and anything else, null or non-bool included, to no
 * margin.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EvvaRex.BoardProcedures
{
    public class WindowMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is bool && (bool)value)
            {
                return new Thickness(10);
            }
            return new Thickness(0);

        }

        /// <summary>
        /// One-way only; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
