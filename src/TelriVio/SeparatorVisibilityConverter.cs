/*
 * Shows the menu separator when there is no corporate configuration, or when the configuration
 * allows the transparent or more-options buttons; it collapses only when both are disallowed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TelriVio
{
    public class SeparatorVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (string.IsNullOrEmpty(BoardBaseClasses.BoardContext.Current.CorporateColors))
            {
                return Visibility.Visible;
            }
            // Reads the shared cached parse without forcing a reload, so it sees the configuration
            // that ColorPickerControl last loaded.
            var ccConfig = ColorPickerControl.GetCorporateColorConfigurations(BoardBaseClasses.BoardContext.Current.CorporateColors);
            return ccConfig.AllowUseOfTransparent || ccConfig.AllowUseOfMoreOptions ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
