/*
 * Picks the font weight for a menu item in a multi-binding. It returns bold when the selected
 * Screen's Guid equals the tree item's ID, and otherwise passes the first bound value through
 * unchanged.
 */
namespace TelriVio
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using BoardSharedStructures;

    public class FontWeightMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[1] is Screen
                && values[2] is TreeAccordionMenuItemViewModel)
            {
                var selectedScreen = (Screen)values[1];
                var iTreAccordionItem = (TreeAccordionMenuItemViewModel)values[2];

                if (selectedScreen.Guid == iTreAccordionItem.ID)
                {
                    return System.Windows.FontWeights.Bold;
                }
            }

            // Reached when either value has the wrong type, including null, since the is checks
            // fail, or when the IDs differ.
            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
