/*
 * Shows database table names as checkable RDBWrapper rows, narrowed by the comma-separated prefix
 * filter stored on an ODBCDataReadProtocol. Init stores the protocol and the full table list, and
 * FilterRDBList rebuilds the shown rows from that cache whenever Init or the Filter setter runs.
 * Ticking a row raises ItemAdded or ItemRemoved. Dropping a row on the delete panel asks for
 * confirmation and then raises RemoveTable. AddItem, RemoveItem and SetUsed let the owner change
 * the shown rows afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using BoardSharedStructures;
using TelriVio;


namespace EvvaRex.DB_Manager
{
    public partial class RDBListView : UserControl, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Set by Init. While it is null, Filter reads as empty, setting Filter does nothing, and
        /// FilterRDBList returns without touching the list.
        /// </summary>
        private ODBCDataReadProtocol m_Protocol;
        /// <summary>
        /// Full, unfiltered table list kept from Init, so each filter change rebuilds from it
        /// rather than from the already narrowed rows.
        /// </summary>
        private List<string> m_CachedTables;

        #endregion

        #region Events
        public delegate void ItemChangedHandler(RDBWrapper item);
        public event ItemChangedHandler ItemAdded;
        public event ItemChangedHandler ItemRemoved;
        public event ItemChangedHandler RemoveTable;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructor

        public RDBListView()
        {
            // Set before InitializeComponent so that XAML bindings resolve against this control's
            // own properties, such as Filter.
            this.DataContext = this;
            InitializeComponent();
            var simulFunc = new SimulatedDragDrop<ListViewItem, ListView, StackPanel, StackPanel>(Data_ListViewRDB, DeleteTablePanel);
            simulFunc.OnDrop +=
                new DragDropEventHandler((sender, e) =>
                {
                    //
                    // DROP AREA HERE
                    //
                    var item = (RDBWrapper)e.DragDropData;
                    if (item != null)
                    {
                        if (MessageBoxResult.Yes.Equals(BoardUtilities.BoardMessageBox.Show(
                                    String.Format(BoardUtilities.Globalization.Localize.Me("Are you sure you want to remove table '{0}'?"), item.FieldName),
                                    BoardUtilities.Globalization.Localize.Me("Remove Table"),
                                    MessageBoxButton.YesNo, MessageBoxImage.Warning, false)))
                        {
                            // The list itself is not changed here; a RemoveTable handler can call
                            // RemoveItem to take the row out.
                            this.OnRemoveTable(item);
                        }
                    }            
                });
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The items source is a plain List that raises no change notices, so Refresh is needed for
        /// the view to show the removal.
        /// </summary>
        public void RemoveItem(RDBWrapper item) {
            ((List<RDBWrapper>)Data_ListViewRDB.ItemsSource).Remove(item);
            Data_ListViewRDB.Items.Refresh();
        }

        /// <summary>
        /// Keeps the rows in FieldName order after adding, using culture-sensitive comparison. For
        /// example, adding "b" to "a","c" gives "a","b","c". Refresh is needed because the List
        /// sends no notices.
        /// </summary>
        public void AddItem(RDBWrapper item) {
            ((List<RDBWrapper>)Data_ListViewRDB.ItemsSource).Add(item);
            ((List<RDBWrapper>)Data_ListViewRDB.ItemsSource).Sort((a, b) => string.Compare(a.FieldName, b.FieldName));
            Data_ListViewRDB.Items.Refresh();
        }
        #endregion

        #region Properties
        public ListView ListView {
            get { return Data_ListViewRDB; }
        }

        public System.Collections.IEnumerable Items {
            get {
                return Data_ListViewRDB.ItemsSource;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sets IsUsed on the first row whose FieldName matches exactly and case-sensitively; with
        /// no match, nothing changes. FilterRDBList builds new wrappers, so marks set here are lost
        /// when the rows are rebuilt.
        /// </summary>
        public void SetUsed(string tableName, bool value)
        {
            var listItems = (List<RDBWrapper>)Data_ListViewRDB.ItemsSource;
            foreach (var item in listItems)
            {
                if (item.FieldName.Equals(tableName))
                {
                    item.IsUsed = value;
                    break;
                }
            }
        }

        public string Filter
        {
            get
            {
                if (m_Protocol == null)
                    return string.Empty;
                return m_Protocol.TablesFilter;
            }
            // Writes the filter into the protocol, rebuilds the rows and then notifies bindings.
            // With no protocol, the value is dropped.
            set
            {
                if(m_Protocol != null)
                {
                    m_Protocol.TablesFilter = value;
                    FilterRDBList();
                    NotifyPropertyChanged("Filter");
                }
            }
        }

        /// <summary>
        /// The protocol and the cache must both be set before FilterRDBList runs, since it returns
        /// early without a protocol. The Filter notice lets bound controls show the protocol's
        /// stored filter.
        /// </summary>
        public void Init(List<string> tables, ODBCDataReadProtocol protocol)
        {
            m_Protocol = protocol;
            NotifyPropertyChanged("Filter");
            m_CachedTables = tables;
            FilterRDBList();
        }

        public void FilterRDBList()
        {
            if (m_Protocol is null) return;
            // RemoveEmptyEntries drops blanks, so "ab,,cd," gives the prefixes "ab" and "cd", and
            // an empty filter gives none and takes the unfiltered branch. Spaces are kept, so "
            // cd" only matches names that start with a space.
            List<string> allowedPrefixes = new List<string>(m_Protocol.TablesFilter.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            List<RDBWrapper> list = new List<RDBWrapper>();

            // 1. Filtering, or up to 1000 tables for list view
            if (allowedPrefixes.Count > 0)
            {
                foreach (string table in m_CachedTables)
                {
                    if (!table.Equals(string.Empty))
                    {
                        bool found = false;
                        foreach (string prefix in allowedPrefixes)
                        {
                            // A table is kept when it starts with any of the prefixes, ignoring
                            // case under the current culture. With the prefix "ord", for example,
                            // "Orders" passes.
                            if (table.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            list.Add(new RDBWrapper(table));
                        }
                    }
                }
            }
            else
            {
                // without max tables constraint problem hapened
                int length = m_CachedTables.Count > 1000 ? 1000 : m_CachedTables.Count;
                // With no prefixes, at most the first 1000 cached tables are shown. With 1500
                // cached tables, length is 1000 and the last 500 stay out.
                for (int i = 0; i < length; ++i)
                {
                    string table = m_CachedTables[i];
                    if (!table.Equals(string.Empty))
                    {
                        list.Add(new RDBWrapper(table));
                    }
                }
            }

            // 2. Cached items
            Data_ListViewRDB.ItemsSource = list;
            Data_ListViewRDB.Items.Refresh();
            // After the source is replaced, the view scrolls back to the first row.
            if( Data_ListViewRDB.Items.Count > 0) {
                Data_ListViewRDB.ScrollIntoView(Data_ListViewRDB.Items[0]);

            }
        }
        #endregion

        #region UI events

        /// <summary>
        /// Undoes any selection at once. The resulting SelectionChanged has no added items, so the
        /// Count check ends the repeat.
        /// </summary>
        private void RDBSelected(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                Data_ListViewRDB.SelectedIndex = -1;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The Tag holds the row's RDBWrapper. Checked raises ItemAdded, and unchecked or
        /// undetermined raises ItemRemoved.
        /// </summary>
        private void RDBItemCheckBoxClick(object sender, RoutedEventArgs e)
        {
            var item = (RDBWrapper)(((CheckBox)sender).Tag);
            var status = ((CheckBox)sender).IsChecked;
            if (status.GetValueOrDefault() && status.HasValue)
                OnItemAdded(item);
            else OnItemRemoved(item);
            e.Handled = true;
        }

        protected void OnRemoveTable(RDBWrapper item)
        {
            if (this.RemoveTable != null)
                this.RemoveTable(item);
        }

        protected void OnItemAdded(RDBWrapper item)
        {
            if (this.ItemAdded != null)
                this.ItemAdded(item);
        }

        protected void OnItemRemoved(RDBWrapper item)
        {
            if (this.ItemRemoved != null)
                this.ItemRemoved(item);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Scrolls to the first shown row whose FieldName starts with the typed text, ignoring
        /// case. It does nothing before a source is set.
        /// </summary>
        private void Find(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var items = (List<RDBWrapper>)Data_ListViewRDB.ItemsSource;
            if (items != null)
            {
                var item = items.Find(i => i.FieldName.StartsWith(this.FindBox.Text, StringComparison.OrdinalIgnoreCase));
                Data_ListViewRDB.ScrollIntoView(item);
            }
        }
        #endregion

        #region Used_IsReadOnly
        protected void NotifyPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }

    /// <summary>
    /// One table row. IsUsed raises PropertyChanged on every set, so bound controls update without
    /// a list Refresh.
    /// </summary>
    public class RDBWrapper : INotifyPropertyChanged
    {
        public string FieldName { get; set; }

        #region Used_IsReadOnly
        public RDBWrapper() { }
        public RDBWrapper(string name) {
            FieldName = name;
        }

        private bool m_IsUsed;
        public bool IsUsed {
            get { return m_IsUsed; }
            set {
                m_IsUsed = value;
                NotifyPropertyChanged("IsUsed");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string name) {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
