/*
 * Shows per-user statistics fetched from the server in a sortable list. InitializeData empties
 * Users and refills it from GetUserStats, both on initialization and on each Refresh click.
 * Clicking a column header sorts by that column's field, and a repeated click on the same header
 * flips the direction. The two sort fields are shared between the initial Username sort and the
 * header clicks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using BoardBaseClasses;
using BoardUtilities;
using BoardServerInterface;
using BoardSharedStructures.Security;
using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using System.Windows.Controls.Primitives; 


namespace TelriVio
{
    /// <summary>
    /// Interaction logic for StatsPanel.xaml
    /// </summary>
    public partial class StatsPanel : BoardBindableUserControl
    {
        #region Properties
        private ObservableCollection<UserStat> _users;
        public ObservableCollection<UserStat> Users
        {
            // Created on first read, so callers never get null unless the setter assigns null.
            get
            {
                if (_users == null)
                {
                    _users = new ObservableCollection<UserStat>();
                }

                return _users;
            }

            set
            {
                _users = value;
                NotifyPropertyChanged("Users");
            }
        }

        #endregion

        #region Constructor
        public StatsPanel()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Starts as Ascending (the enum default) and index 0, which matches the initial Username
        /// sort, so a first click on the Username header switches to Descending.
        /// </summary>
        private ListSortDirection _lastDirection;
        private int _lastHeaderClicked;

        private void ThisDlg_Initialized(object sender, EventArgs e)
        {
            InitializeData();
            StatsListView.Items.SortDescriptions.Clear();
            // Sorts by Username in the direction kept in _lastDirection.
            StatsListView.Items.SortDescriptions.Add(new SortDescription("Username", _lastDirection));
            StatsListView.Items.Refresh();
        }

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            InitializeData();
        }

        #endregion

        #region Public Methods
        public void InitializeData()
        {
            GenericSerializableHashtable<string, UserStat> allUserStats = BoardServerInterface.BoardServerInterface.GetUserStats();
            // Cleared first, so a refresh replaces the rows instead of appending to them.
            Users.Clear();
            // A null result from the server leaves the list empty.
            if (allUserStats != null)
            {
                foreach (UserStat stat in allUserStats.Values)
                {
                    Users.Add(stat);
                }
            }

            // Re-sorts the view with the current sort description.
            StatsListView.Items.Refresh();
        }

        #endregion

        #region Event Handlers
        private void GridviewHeader_Click(object sender, RoutedEventArgs e)
        {
            // Entries match the column positions in the GridView; an empty entry marks a column
            // that cannot be sorted.
            string[] fields = { "Username", "IsLoggedIn", "LastLoginTime", "LastLogoutTime", "LastOperationTime", "" }; // the last column is not sortable 

            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;

            if (header == null)
            {
                return;
            }

            int index = FindColumnIndex(header, StatsListView);

            // Index -1 (no column or no GridView), an index past the array, and the unsortable
            // last column all leave the sort unchanged.
            if (index >= fields.Length || index < 0 || string.IsNullOrEmpty(fields[index]))
            {
                return;
            }

            // A new column always starts ascending, and the same column toggles: clicking
            // LastLoginTime (2) after Username gives Ascending, and clicking it again gives
            // Descending.
            if (_lastHeaderClicked != index)
            {
                _lastDirection = ListSortDirection.Ascending;
            }
            else
            {
                _lastDirection = _lastDirection == ListSortDirection.Descending ? ListSortDirection.Ascending : ListSortDirection.Descending;
            }

            _lastHeaderClicked = index;

            // Cleared so that only one sort key is active at a time.
            StatsListView.Items.SortDescriptions.Clear();
            StatsListView.Items.SortDescriptions.Add(new SortDescription(fields[index], _lastDirection));
            StatsListView.Items.Refresh();
        }

        /// <summary>
        /// Returns the header's position in the GridView's columns, or -1 when the header has no
        /// column, the view is not a GridView, or the column is not found.
        /// </summary>
        private int FindColumnIndex(GridViewColumnHeader header, ListView lstView)
        {
            if (header.Column == null)
            {
                return -1;
            }

            GridView g = lstView.View as GridView;
            if (g == null)
            {
                return -1;
            }
            int col = g.Columns.IndexOf(header.Column);
            return col;
        }

        #endregion
    }
}
