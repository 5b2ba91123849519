/*
 * Decides whether one color-picker menu button is shown by combining the control's own Visibility
 * (the first bound value) with the corporate color configuration from ColorPickerControl's cached
 * parser. The converter parameter, a ColorPickerMenuItems value, selects which configuration flag
 * applies.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TelriVio
{
    public class ColorButtonVisibilityMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Without a corporate configuration the control's own visibility setting is returned.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (string.IsNullOrEmpty(BoardBaseClasses.BoardContext.Current.CorporateColors))
            {
                return value[0];
            }
            var ccConfig = ColorPickerControl.GetCorporateColorConfigurations(BoardBaseClasses.BoardContext.Current.CorporateColors);
            // Only value[0] is read, and it must be a boxed Visibility or the cast throws; Hidden
            // counts as not visible.
            bool realValue = ((Visibility)value[0]) == Visibility.Visible;
            bool output;
            switch ((ColorPickerMenuItems)parameter)
            {
                case ColorPickerMenuItems.Transparent:
                    output = ccConfig.AllowUseOfTransparent;
                    break;
                case ColorPickerMenuItems.MoreOptions:
                    output = ccConfig.AllowUseOfMoreOptions;
                    break;
                // The color text box follows the more-options flag, not a flag of its own.
                case ColorPickerMenuItems.ColorTextboxVisibility:
                    output = ccConfig.AllowUseOfMoreOptions;
                    break;
                // Under a corporate configuration the reset button is always collapsed.
                case ColorPickerMenuItems.ResetDefault:
                    output = false;
                    break;
                default:
                    // Any other item shows exactly when value[0] is Visible.
                    output = realValue;
                    break;
            }
            // Both must agree: Transparent allowed but TransparentButtonVisibility Collapsed gives
            // Collapsed.
            return output && realValue != false ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way conversion is supported; writing back throws.
            throw new NotImplementedException();
        }
    }
}
