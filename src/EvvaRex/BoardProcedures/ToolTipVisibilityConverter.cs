/*
 * Collapses a tooltip unless the bound TextBlock's text is non-empty and wider than its parent; a
 * parent 100 wide holding text 150 wide gives Visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvvaRex.BoardProcedures
{
    public class ToolTipVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            // A non-null value must be a TextBlock whose parent is a FrameworkElement, or the cast
            // throws.
            TextBlock textBlock = (TextBlock)value;
            FrameworkElement parent = (FrameworkElement)textBlock.Parent;
            return (parent.ActualWidth < textBlock.ActualWidth && !string.IsNullOrEmpty(textBlock.Text)) ? Visibility.Visible : Visibility.Collapsed;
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
