/*
 * Two WPF converters for the database manager views. One turns an Entity into tooltip text showing
 * its member count against capacity and its saturation, with an optional extra closing line. The
 * other chooses between an active and an inactive row-format icon by checking whether a database's
 * data dictionary holds any row formats for a given entity index. Both are one-way, and their
 * ConvertBack methods throw.
 */
using System;
using System.Windows.Data;
using BoardSharedStructures;
using System.Text;
using BoardUtilities.Globalization;
using System.Collections.Generic;
using BoardBaseClasses;
using System.Windows.Media.Imaging;
using BoardUtilities;

namespace EvvaRex.DB_Manager
{
    public class GraphicalToolTipConverter : IValueConverter
    {
        /// <summary>
        /// Optional text set from XAML. When it is non-empty it is localized and appended after a
        /// blank line; otherwise the tooltip ends at the saturation line.
        /// </summary>
        public string LastRowString { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not an Entity, including null, yields an empty tooltip rather than
            // an error.
            Entity entity = value as Entity;
            if (entity == null)
            {
                return string.Empty;
            }

            // Example: ItemNumber 12, MaxItemNumber 100 and Saturation 40 give "Members: 12/100"
            // on one line and "Saturation: 40%" on the next, with only the labels passed through
            // Localize.Me.
            StringBuilder builder = new StringBuilder(Localize.Me("Members: "));
            builder.Append(entity.CoreEntity.ItemNumber.ToString());
            builder.Append("/");
            builder.AppendLine(entity.CoreEntity.MaxItemNumber.ToString());
            builder.Append(Localize.Me("Saturation:"));
            builder.Append(" ");
            builder.Append(entity.CoreEntity.Saturation.ToString());
            builder.Append("%");
            if (!string.IsNullOrEmpty(LastRowString))
            {
                // Two line breaks: the first ends the saturation line and the second leaves a
                // blank line before the extra text.
                builder.AppendLine();
                builder.AppendLine();
                builder.Append(Localize.Me(LastRowString));
            }

            return builder.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    public class RowFormatImageConverter : IMultiValueConverter
    {

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string InactiveIconPath = @"pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/RowFormatInactive.png";
            string ActiveIconPath = @"pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/RowFormatActive.png";
            // values[0] must be the database name as a string and values[1] the entity index as a
            // boxed int. A missing, null or wrongly typed value falls back to the inactive icon
            // instead of throwing.
            if (values == null || values.Length < 2 || values[1] == null || !(values[1] is int) || values[0] == null || !(values[0] is string))
            {
                return new BitmapImage(new Uri(InactiveIconPath));
            }

            string dbName = (string)values[0];
            DataDictionary dictionary = BoardContext.Current.GetDataDictionary(dbName);
            // The icon is active only when the entity index maps to a row-format list that is
            // non-null and holds at least one entry. A key mapped to an empty list still shows as
            // inactive.
            if (dictionary.EntityRowFormats.ContainsKey((int)values[1]))
            {
                List<string> rowFormats = dictionary.EntityRowFormats[(int)values[1]];
                if (rowFormats != null && rowFormats.Count > 0)
                {
                    return new BitmapImage(new Uri(ActiveIconPath));
                }
            }

            return new BitmapImage(new Uri(InactiveIconPath));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
