/*
 * Lets the user fill a SQL text box from a list of tables: double-clicking a table, or dragging it
 * onto the text box, replaces the whole statement with SELECT * FROM that table, whose name is
 * built by RDBMS.CreateStatement for the connection's database kind.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoardDBConnection;
using TelriVio.FastTrack.ViewModel;

namespace TelriVio.FastTrack.View
{
    /// <summary>
    /// Interaction logic for TextualQueryView.xaml
    /// </summary>
    public partial class TextualQueryView
    {
        #region Constructor

        public TextualQueryView()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Double click
        private void TableDoubleClicked(object sender, MouseEventArgs e)
        {     
            var tableName = GetTableName(sender);
            ReplaceQuery(tableName);                             
        }

        private void TableMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var tableName = GetTableName(sender);
                var lbi = (ListBoxItem)(sender);
                // DoDragDrop blocks until the drop ends, so the field is set only during this
                // view's own drags and is cleared in finally even if the drag throws.
                _draggedTableName = tableName;
                try
                {
                    DragDrop.DoDragDrop(lbi, tableName, DragDropEffects.Copy);
                }
                finally
                {
                    _draggedTableName = null;
                }
            }
        }

        private string _draggedTableName;

        /// <summary>
        /// Only a table dragged from the list is taken; a dropped table replaces the whole query rather than being
        /// inserted at the caret.
        /// </summary>
        private void TextBox_PreviewDrop(object sender, DragEventArgs e)
        {
            if (_draggedTableName != null && e.Data.GetDataPresent(typeof(string)))
            {
                var tableName = (e.Data.GetData(typeof(string))) as string;
                ReplaceQuery(tableName);
                // Marking the event handled stops the text box from also inserting the dragged
                // text at the drop point.
                e.Handled = true;
            }
        }

        private string GetTableName(object visualContainer)
        {
            var container = visualContainer as ListBoxItem;
            if (container == null)
            {
                // Non-list senders and blank items yield null, which ReplaceQuery ignores.
                return null;
            }

            var proxy = (container.DataContext as string);
            if (string.IsNullOrWhiteSpace(proxy))
            {
                return null;
            }
            var vm = DataContext as TextualQueryViewModel;

            // "dbo.Orders" gives schema "dbo" and table "Orders"; "Orders" gives an empty schema
            // and "Orders". Both go with the connection's ConRDBMSEnum to RDBMS.CreateStatement,
            // whose result becomes the name used in the query.
            var parts = proxy.Split('.');
            var schemaName = parts.Count() == 1 ? string.Empty : parts[0];
            var tableName = parts.Count() == 2 ? parts[1] : parts[0];

            return RDBMS.CreateStatement(schemaName, tableName, vm.Query.Connection.ConRDBMSEnum);
        }

        private void ReplaceQuery(string tableName)
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return;
            }

            var vm = DataContext as TextualQueryViewModel;
            if (vm == null)
            {
                return;
            }

            // The statement is overwritten, not appended: "SELECT * FROM " followed by the name
            // built from the list item.
            vm.SqlStatement = "SELECT * FROM " + tableName;
        }

        #endregion Double Click

        private void RDBComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a connection type moves keyboard focus to the connect button.
            Keyboard.Focus(_ConnectButton);
        }

    }
}
