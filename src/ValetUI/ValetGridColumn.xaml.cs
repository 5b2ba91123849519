/*
 * Grid column that carries its valet column and starts with set defaults: an empty centered
 * header, no sorting or filtering, and pinned to the left.
 */
namespace ValetUI
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Resources;
    using BoardClientLibrary.Valet;

    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Editors;
    using ValetSharedStructures.TYPES_VLT;

    public class ValetGridColumn : GridColumn
    {
        private ValetColumn m_ValetColumnData;
        public ValetColumn ValetColumnData
        {
            get 
            {
                // Creates an empty ValetColumn on first read so that readers never get null. The
                // instance is kept, so later reads return the same object until the setter
                // replaces it.
                if (m_ValetColumnData == null)
                {
                    m_ValetColumnData = new ValetColumn(null);
                }

                return m_ValetColumnData;
            }
            set
            {
                m_ValetColumnData = value;
            }
        }

        public ValetGridColumn()
            : base()
        {
            this.Header = string.Empty;
            this.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
            this.AllowSorting = DevExpress.Utils.DefaultBoolean.False;
            this.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
            this.ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText;
            this.SortOrder = DevExpress.Data.ColumnSortOrder.None;
            this.Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
        }

    }
}
