using System;
using System.Windows;
using System.Windows.Data;

namespace TelriVio
{
    /// <summary>
    /// Implements Value Converter interface
    /// </summary>
    public class NegInfiniteConverter : IValueConverter
    {
        /// <summary>
        /// Convert item if it is or is not -1
        /// </summary>
        /// <param name="value">parameter</param>
        /// <param name="targetType">target type</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">language</param>
        /// <returns>parameter converted</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed int equal to -1 hides the target; null, other numbers and other types,
            // including -1 as long or double, stay visible.
            if ((value!=null) && (value as int? == -1))
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="value">parameter</param>
        /// <param name="targetType">target type</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">language</param>
        /// <returns>nothing, conversion back is not supported</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a two-way binding through this converter throws when the target
            // changes.
            throw new System.NotSupportedException();
        }
    }
}
