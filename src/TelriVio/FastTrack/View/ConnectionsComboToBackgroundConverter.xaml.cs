/*
 * Highlights a combo box entry by returning a theme hover brush when the first two bound values
 * are equal, and a transparent brush otherwise; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Themes;
using ActiproSoftware.Windows.Themes;

namespace TelriVio.FastTrack.View
{
    public class ConnectionsComboToBackgroundConverter : IMultiValueConverter
    {
        /// <summary>
        /// The brush is read from the Ribbon theme dictionary once, on first use of the type.
        /// </summary>
        static readonly object Brush = ThemeManager.GetResourceDictionary(ThemeManager.CurrentTheme, "Ribbon")[RibbonCommonDictionary.CheckBoxOuterBackgroundHoverBrushKey];
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] != null && values[0].Equals(values[1]))
                return Brush;

            return Brushes.Transparent;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
