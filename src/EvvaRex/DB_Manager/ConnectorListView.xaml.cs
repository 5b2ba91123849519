/*
 * Shows connector queries grouped by adapter name, lets the user pick one with a radio button,
 * filter by name, and open an editor dialog for a new or existing query. The picked query is kept
 * in each item's IsUsed flag, not in the list's own selection, which is cleared on every change.
 * Picking raises QuerySelected, and SelectedQuery reads the flag back. Closing the editor sends
 * refresh messages through the MVVM Light messenger, and browsing uses the button's tagged query
 * or the protocol's query name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BoardSharedStructures;
using BoardServerInterface;
using TelriVio;
using TelriVio.Adapters;
using BoardUtilities.Globalization;
using BoardUtilities;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using GalaSoft.MvvmLight.Messaging;

namespace EvvaRex.DB_Manager
{
    public partial class ConnectorListView : UserControl
    {
        public delegate void QueryChangedHandler(BoardConnectorQuery query);

        private readonly string _dbName;
        private readonly AsciiDataReadProtocol _protocol;
        private readonly List<IMDBItem> _tmpFields;
        private BoardConnectorView _boardConnectorView;
        /// <summary>
        /// Handed to every editor view this control opens; it is null when the three-argument
        /// constructor is used.
        /// </summary>
        private Action OnRefreshAction;
        public event QueryChangedHandler QuerySelected;

        public ConnectorListView(string dbName, AsciiDataReadProtocol protocol, 
                                 List<IMDBItem> tmpFields) : this(dbName, protocol, tmpFields, null)
        {
        }

        public ConnectorListView(string dbName, AsciiDataReadProtocol protocol, 
                                 List<IMDBItem> tmpFields, Action onRefreshAction)
        {
            _dbName = dbName;
            _protocol = protocol;
            _tmpFields = tmpFields;
            OnRefreshAction = onRefreshAction;
            InitializeComponent();
        }

        public void Init(List<BoardConnectorQuery> queries)
        {
            DataListViewConnector.ItemsSource = queries;
            // The cast assumes the default view of the list is a ListCollectionView, which WPF
            // uses for List sources.
            var listCollectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(DataListViewConnector.ItemsSource);
            if (listCollectionView == null || listCollectionView.GroupDescriptions == null) 
                return;
            // The grouping is added only if it is missing, so calling Init again on a view that
            // already groups does not nest a second AdapterName level.
            if (listCollectionView.GroupDescriptions.OfType<PropertyGroupDescription>().Count(x => x.PropertyName == "AdapterName") == 0)
            {
                listCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("AdapterName"));
            }
            DataListViewConnector.Items.Refresh();
        }

        private void ConnectorSelected(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count <= 0) 
                return;
            // Clears the row selection so rows never look selected, since the pick lives in
            // IsUsed. Setting -1 raises SelectionChanged again with nothing added, which the guard
            // above ignores.
            DataListViewConnector.SelectedIndex = -1;
            e.Handled = true;
        }

        private void Entity_CheckBoxClick(object sender, RoutedEventArgs e)
        {
            var query = (BoardConnectorQuery)((RadioButton)sender).Tag;
            // A null IsChecked counts as unchecked, so only a checked button changes the pick.
            if (((RadioButton) sender).IsChecked.GetValueOrDefault() && ((RadioButton)sender).IsChecked != null)
            {
                // Keeps a single pick: the clicked query gets IsUsed true and every other item is
                // cleared.
                foreach (BoardConnectorQuery item in Items)
                    item.IsUsed = query == item;

                OnQuerySelected(query);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Returns the statement of the first used query, or null when nothing is picked or the
        /// list is empty.
        /// </summary>
        public string SelectedQuery()
        {
            return (from BoardConnectorQuery query
                        in Items
                    where query.IsUsed 
                    select query.Statement).FirstOrDefault();
        }

        private System.Collections.IEnumerable Items
        {
            get { return DataListViewConnector.ItemsSource; }
        }

        private void Find(object sender, KeyEventArgs e)
        {
            // Assumes the source was set by Init as a List; before Init it is null and typing does
            // nothing.
            var list = (List<BoardConnectorQuery>)DataListViewConnector.ItemsSource;
            if (list != null)
            {
                var listCollectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(DataListViewConnector.ItemsSource);
                // Each key event replaces the filter. Matching is a case-insensitive substring
                // test, so "sal" keeps "Sales_2" and an empty box keeps every row.
                listCollectionView.Filter = x => ((BoardConnectorQuery)x).Name.ToLower().Contains(FindBox.Text.ToLower());
            }
        }

        protected void OnQuerySelected(BoardConnectorQuery query)
        {
            if (QuerySelected != null)
                QuerySelected(query);
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedQuery = Items.Cast<BoardConnectorQuery>().FirstOrDefault(q => q.IsUsed);
            if (selectedQuery == null)
            {
                BoardMessageBox.Show(Localize.Me("Please select an Extract to edit"), Localize.Me("Error"),
                                     MessageBoxButton.OK, MessageBoxImage.Exclamation, false);
                return;
            }

            // Reloads the query by name from the server so the editor gets the stored version. If
            // no name matches, Find returns null and the editor opens as for a new query.
            var query = BoardServerInterface.BoardServerInterface.BoardConnector_GetQueries(_dbName).Find(x => x.Name == selectedQuery.Name);
            
            ShowBoardConnectorView(query);
        }

        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            ShowBoardConnectorView();
        }

        private void ShowBoardConnectorView(BoardConnectorQuery query = null)
        {
            // A fresh editor view is built for each dialog; the field only holds the latest one.
            _boardConnectorView = new BoardConnectorView(OnRefreshAction);
            _boardConnectorView.Init(_dbName, query, new ResultViewer());

            var dlg = new BoardModalWindow(_boardConnectorView,
                                        new[] { _boardConnectorView.CloseButton }) { Title = Localize.Me("Extract Manager") };
            // Subscribed before ShowDialog so the close is seen.
            dlg.WindowClosed += dlg_WindowClosed;
            dlg.ShowDialog(false);
        }

        private void dlg_WindowClosed(object sender, DialogCloseEventArgs e)
        {
            // Sent on every close, whatever the dialog result, so listening views reload.
            Messenger.Default.Send(new RefreshConnectorListViewMessage());
            Messenger.Default.Send(new ValetUI.ValetRefreshConnectorListViewMessage());
        }

        private void BrowseResult_OnClick(object sender, ExecuteRoutedEventArgs e)
        {
            if (sender == null) 
                return;

            ActiproSoftware.Windows.Controls.Ribbon.Controls.Button button = sender as ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;
            if (button == null) 
                return;

            string name = string.Empty;
            // An untagged button falls back to the query named by the protocol.
            if (button.Tag != null)
            {
                name = ((BoardConnectorQuery) button.Tag).Name;
            }
            else
            {
                name = _protocol.BoardConnectorQueryName;
            }

            // Any failure while browsing is shown as one generic error message instead of being
            // thrown.
            try
            {
                ConnectorUtils.BrowseData(false, _dbName, name, _tmpFields);
            }
            catch
            {
                BoardMessageBox.Show(Localize.Me("Unable to browse data"), Localize.Me("Error"),
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, false);
            }
        }
    }
}
