// Stand-in for the DevExpress data and utility types (vendor library not served by any registry): three-state flags, sort orders, and the flag and auto-filter rules the grid column applies.
using System;
using System.ComponentModel;
using System.Globalization;
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        Default,
        True,
        False
    }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder
    {
        None,
        Ascending,
        Descending
    }
}

namespace DevExpress.Xpf.Core
{
    internal static class DefaultBooleanExtensions
    {
        /// <summary>
        /// True or False as they are; Default as the given default.
        /// </summary>
        internal static bool ToBoolean(this DefaultBoolean value, bool defaultValue)
        {
            return value == DefaultBoolean.Default ? defaultValue : value == DefaultBoolean.True;
        }
    }
}

namespace DevExpress.Data.Filtering
{
    internal static class AutoFilter
    {
        /// <summary>
        /// Whether a row passes the column's auto filter: always when the column has no filter value or does not
        /// allow filtering; by display text, when the field's text starts with the filter's (ignoring case);
        /// otherwise when the field's value equals the filter value.
        /// </summary>
        internal static bool Accepts(GridColumn column, object row)
        {
            if (column.AutoFilterValue == null || column.FieldName == null || !column.AllowColumnFiltering.ToBoolean(true))
            {
                return true;
            }

            var value = TypeDescriptor.GetProperties(row).Find(column.FieldName, false)?.GetValue(row);
            if (column.ColumnFilterMode == ColumnFilterMode.DisplayText)
            {
                return Convert.ToString(value, CultureInfo.CurrentCulture)
                    .StartsWith(Convert.ToString(column.AutoFilterValue, CultureInfo.CurrentCulture), StringComparison.CurrentCultureIgnoreCase);
            }

            return Equals(value, column.AutoFilterValue);
        }
    }
}
