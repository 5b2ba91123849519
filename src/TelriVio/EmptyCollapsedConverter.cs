using System.Collections;
using System.Windows.Data;
using System.Windows;
using System;

namespace TelriVio
{
    /// <summary>
    /// An EmptyCollapsed Converter 
    /// </summary>
    public class EmptyCollapsedConverter : IValueConverter
    {
        /// <summary>
        /// converts the values to according values
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only IList values count; any other enumerable, or null, collapses.
            if (value != null && value is IList)
            {
                // if the number of elements in the list is greater than 0 then we can set the visibility to visible
                if ((value as IList).Count > 0)
                    return Visibility.Visible;
            }
            // otherwise there is no need for a visibility
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a two-way binding through this converter throws.
            throw new NotImplementedException();
        }
    }
}
