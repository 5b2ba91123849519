/*
 * Turns a bound list of valet columns into grid columns, one for each valet column and in the same
 * order. Each grid column keeps its source column in ValetColumnData and binds to row data through
 * the source name.
 */
namespace ValetUI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Collections.ObjectModel;
    using System.Windows.Controls;
    using System.Windows.Resources;
    using BoardClientLibrary.Valet;

    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.Settings;
    using ValetSharedStructures.TYPES_VLT;

    public class ValetColumnListToGridColumnConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be an ObservableCollection of ValetColumn, and any other type fails
            // the cast. Because a new list is returned, changes to the collection reach the grid
            // only when the binding converts again.
            List<ValetColumn> tempList = ((ObservableCollection<ValetColumn>)value).ToList();
            List<ValetGridColumn> colList = new List<ValetGridColumn>();

            int counter = 0;

            foreach (ValetColumn vltCol in tempList)
            {
                ValetGridColumn col = new ValetGridColumn();
                col.ValetColumnData = vltCol;
                col.FieldName = vltCol.SourceName;
                // Numeric source columns get text edit settings aligned to the right, while other
                // columns keep the grid's default editor.
                if (vltCol.ServerColumn.ColIsNumeric)
                {
                    col.EditSettings = new TextEditSettings();
                    col.EditSettings.HorizontalContentAlignment = EditSettingsHorizontalAlignment.Right;
                }
                col.ReadOnly = false;
                col.AllowEditing = DevExpress.Utils.DefaultBoolean.Default;
                col.Visible = true;
                col.HasRightSibling = true;
                col.HasLeftSibling = true;
                col.Visible = true;
                col.AutoFilterValue = null;
                // Overrides the left pinning set in the ValetGridColumn constructor, so generated
                // columns are not fixed.
                col.Fixed = FixedStyle.None;
                col.MinWidth = 200;
                colList.Add(col);
                counter++;
            }

            return colList;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Don't need
            throw new NotImplementedException();
        }
    }
}
