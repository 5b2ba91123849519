// Stand-in for the DevExpress grid column (vendor library not served by any registry): a WPF DataGrid text column bound to its FieldName, applying the DevExpress sorting, editing, pinning and auto-filter settings.
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    public enum ColumnFilterMode
    {
        Value,
        DisplayText
    }

    /// <summary>
    /// This stub has only None and Left, whereas DevExpress FixedStyle also has Right, which pins a
    /// column to the right edge of the grid.
    /// </summary>
    public enum FixedStyle
    {
        None,
        Left
    }

    /// <summary>
    /// Settings that act on the whole grid (sort order, pinning, auto filter) take effect on the DataGrid
    /// holding the column when they are set.
    /// </summary>
    public class GridColumn : DataGridTextColumn
    {
        private string fieldName;
        private HorizontalAlignment horizontalHeaderContentAlignment;
        private DefaultBoolean allowSorting;
        private DefaultBoolean allowEditing;
        private DefaultBoolean allowColumnFiltering;
        private ColumnFilterMode columnFilterMode;
        private ColumnSortOrder sortOrder;
        private FixedStyle fixedStyle;
        private bool readOnly;
        private object autoFilterValue;

        /// <summary>
        /// The row property the cells show, edit and sort by.
        /// </summary>
        public string FieldName
        {
            get { return fieldName; }
            set
            {
                fieldName = value;
                Binding = new Binding(value);
                SortMemberPath = value;
            }
        }

        public HorizontalAlignment HorizontalHeaderContentAlignment
        {
            get { return horizontalHeaderContentAlignment; }
            set
            {
                horizontalHeaderContentAlignment = value;
                HeaderStyle = new Style(typeof(DataGridColumnHeader)) { Setters = { new Setter(Control.HorizontalContentAlignmentProperty, value) } };
            }
        }

        public DefaultBoolean AllowSorting
        {
            get { return allowSorting; }
            set
            {
                allowSorting = value;
                CanUserSort = value.ToBoolean(true);
            }
        }

        public DefaultBoolean AllowEditing
        {
            get { return allowEditing; }
            set
            {
                allowEditing = value;
                IsReadOnly = readOnly || !allowEditing.ToBoolean(true);
            }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
            set
            {
                readOnly = value;
                IsReadOnly = readOnly || !allowEditing.ToBoolean(true);
            }
        }

        public bool Visible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// In this stub HasLeftSibling and HasRightSibling are plain settable flags that are never
        /// worked out; in DevExpress the grid reports them from the column's neighbours.
        /// </summary>
        public bool HasLeftSibling { get; set; }

        public bool HasRightSibling { get; set; }

        /// <summary>
        /// Aligns the text of the cells; null keeps the default alignment.
        /// </summary>
        public TextEditSettings EditSettings { get; set; }

        public ColumnSortOrder SortOrder
        {
            get { return sortOrder; }
            set
            {
                sortOrder = value;
                SortDirection = value == ColumnSortOrder.None ? (ListSortDirection?)null
                    : value == ColumnSortOrder.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
                var grid = DataGridOwner;
                if (grid == null || fieldName == null || !grid.Items.CanSort)
                {
                    return;
                }

                var sorts = grid.Items.SortDescriptions;
                for (int i = sorts.Count - 1; i >= 0; i--)
                {
                    if (sorts[i].PropertyName == fieldName)
                    {
                        sorts.RemoveAt(i);
                    }
                }

                if (SortDirection != null)
                {
                    sorts.Add(new SortDescription(fieldName, SortDirection.Value));
                }
            }
        }

        /// <summary>
        /// Left pins the column: the grid freezes its leading run of left-pinned columns.
        /// </summary>
        public FixedStyle Fixed
        {
            get { return fixedStyle; }
            set
            {
                fixedStyle = value;
                var grid = DataGridOwner;
                if (grid != null)
                {
                    grid.FrozenColumnCount = grid.Columns.TakeWhile(column => (column as GridColumn)?.Fixed == FixedStyle.Left).Count();
                }
            }
        }

        public DefaultBoolean AllowColumnFiltering
        {
            get { return allowColumnFiltering; }
            set
            {
                allowColumnFiltering = value;
                ApplyFilter();
            }
        }

        public ColumnFilterMode ColumnFilterMode
        {
            get { return columnFilterMode; }
            set
            {
                columnFilterMode = value;
                ApplyFilter();
            }
        }

        /// <summary>
        /// When not null, the grid shows only the rows whose field matches it (see AutoFilter).
        /// </summary>
        public object AutoFilterValue
        {
            get { return autoFilterValue; }
            set
            {
                autoFilterValue = value;
                ApplyFilter();
            }
        }

        /// <summary>
        /// Here EditSettings only sets the text alignment of the stock text cell. In DevExpress,
        /// EditSettings takes any editor settings (BaseEditSettings) and picks the cell editor.
        /// </summary>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var text = (TextBlock)base.GenerateElement(cell, dataItem);
            if (EditSettings != null)
            {
                text.TextAlignment = EditSettings.TextAlignment;
            }

            return text;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var box = (TextBox)base.GenerateEditingElement(cell, dataItem);
            if (EditSettings != null)
            {
                box.TextAlignment = EditSettings.TextAlignment;
            }

            return box;
        }

        private void ApplyFilter()
        {
            var grid = DataGridOwner;
            if (grid != null && grid.Items.CanFilter)
            {
                grid.Items.Filter = row => grid.Columns.OfType<GridColumn>().All(column => AutoFilter.Accepts(column, row));
            }
        }
    }
}
