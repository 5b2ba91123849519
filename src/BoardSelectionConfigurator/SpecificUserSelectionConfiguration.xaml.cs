/*
 * Lets an administrator edit one user's stored selections per database. Each database with an
 * entry in the user's selection table gets its own tab, built from a server selection request.
 * Databases without an entry are offered for adding through a combo box or a modal list dialog.
 * The constructor wires the user's table into ClientFilters before creating the
 * SelectionConfigurationWindow that every tab receives, so tabs are built after it. Adding a
 * database puts a null-valued key in the table and rebuilds all tabs, and the OK handler copies
 * each tab's non-empty selection back into the table and onto the user.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using Infragistics.Windows.DataPresenter;

namespace BoardSelectionConfigurator
{
    /// <summary>
    /// Interaction logic for SpecificUserSelectionConfiguration.xaml
    /// </summary>
    public sealed partial class SpecificUserSelectionConfiguration : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Name of the database whose tab is placed first and selected when tabs are rebuilt; null
        /// when the combo box holds no usable string item.
        /// </summary>
        string dbSelected;
        SelectionConfigurationWindow selectionConfigWin;
        BoardAuthenticationObject user;
        /// <summary>
        /// Backing list for AvailableDatabases; after loading it holds only server databases that
        /// have no key in DBsSelections.
        /// </summary>
        ObservableCollection<string> availableDatabase;

        public ClientFilters ClientFilters { get; set; }

        public ServerFilters ServerFilters { get; set; }

        public BoardAuthenticationObject User
        {
            get { return user; }
            set { user = value; }
        }

        #region INotifyPropertyChanged interface and helpers

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string name)
        {
            if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs(name)); }
        }

        #endregion

        /// <summary>
        /// Databases available on the server
        /// </summary>
        public ObservableCollection<string> AvailableDatabases
        {
            get { return availableDatabase; }
            set
            {
                availableDatabase = value;
                this.NotifyPropertyChanged("AvailableDatabases");
            }
        }



        /// <summary>
        /// Keyed by database name; a null value marks a database that was added but has no
        /// selections yet.
        /// </summary>
        public GenericSerializableHashtable<string, List<UserSelection>> DBsSelections
        {
            get { return dbsSelections; }
            set { dbsSelections = value; }
        }

        GenericSerializableHashtable<string, List<UserSelection>> dbsSelections = new GenericSerializableHashtable<string, List<UserSelection>>();

        public SpecificUserSelectionConfiguration(BoardAuthenticationObject user)
        {
            this.InitializeComponent();
            User = user;
            // Taken from the user before ClientFilters is created, so the filters and the tabs
            // work from the user's selection table.
            DBsSelections = User.UserSelections;
            ClientFilters = new ClientFilters();
            ClientFilters.Selections = DBsSelections;
            // GetDBName runs here, before the available list is loaded, so DBSelected already
            // names the first configured database when tabs are first built.
            selectionConfigWin = new SelectionConfigurationWindow(false, ClientFilters, GetDBName());
            selectionConfigWin.CanExclude = false;
            LoadAvailableDatabase();
            // A user with no stored selections starts with no tabs until a database is added.
            if (DBsSelections.Count > 0)
            {
                InsertTab();
            }
        }

        private void LoadAvailableDatabase()
        {
            // Rebuilt from scratch, for example server databases A, B and C with a stored entry
            // for B give A and C.
            AvailableDatabases = new ObservableCollection<string>();
            foreach (string s in BoardContext.Current.AvailableDatabases)
            {
                if (!DBsSelections.ContainsKey(s))
                {
                    AvailableDatabases.Add(s);
                }
            }
        }

        /// <summary>
        /// Returns the first key as enumerated and records it in DBSelected; with no keys it falls
        /// back to the server's first database, and First throws if the server lists none.
        /// </summary>
        private string GetDBName()
        {
            if (DBsSelections.Count > 0)
            {
                foreach (object s in DBsSelections.Keys)
                {
                    DBSelected = s.ToString();
                    return DBSelected;
                }
            }
            return BoardContext.Current.AvailableDatabases.First();
        }

        public string DBSelected
        {
            get { return dbSelected; }
            set { dbSelected = value; }
        }

        private void DatabaseComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            // Clears DBSelected when nothing usable is selected, so a later rebuild puts no tab
            // first.
            if (combo == null || combo.SelectedItem == null || !(combo.SelectedItem is string))
            {
                DBSelected = null;
                return;
            }

            DBSelected = combo.SelectedItem as string;
            if (DBSelected == null)
            {
                return;
            }

            // Registers the database with a null list, rebuilds every tab with this one first,
            // then removes it from the list so it cannot be picked again.
            DBsSelections.Add(DBSelected, null);
            InsertTab();
            AvailableDatabases.Remove(DBSelected);
        }

        private void InsertTab()
        {
            // Iterates the result of Cloner.Clone over the keys rather than the live key
            // collection, and clears the tab control so a tab is rebuilt for every database each
            // time.
            ICollection clone = Cloner.Clone((ICollection)DBsSelections.Keys);
            selectionConfigWin.ClientFilters = ClientFilters;
            SelectionTabControl.Items.Clear();
            foreach (string dbname in clone)
            {
                // One server round trip per database; the response's active counts replace those
                // on the window's filters before this tab reads them.
                SelectResponse response = BoardServerInterface.BoardServerInterface.ExecuteSelection(ClientFilters, dbname);
                selectionConfigWin.ClientFilters.ActiveCountSelection = response.ClientFilters.ActiveCountSelection;

                List<UserSelection> UserSelection = User.UserSelections[dbname];
                TabItem tabItem = new TabItem();
                // Underscores are doubled so WPF shows them literally instead of reading one as an
                // access-key marker, for example SALES_2 still displays as SALES_2.
                tabItem.Header = dbname.Replace("_", "__");
                GenericSerializableHashtable<int, int> ActiveCount = null;
                // A database missing from the active counts gets an empty count table instead.
                if (selectionConfigWin.ClientFilters.ActiveCountSelection[dbname] != null)
                {
                    ActiveCount = selectionConfigWin.ClientFilters.ActiveCountSelection[dbname];
                }
                else
                {
                    ActiveCount = new GenericSerializableHashtable<int, int>();
                }

                if (selectionConfigWin.ServerFilters != null && selectionConfigWin.ServerFilters.IsInitialized && selectionConfigWin.ServerFilters.Selections != null && selectionConfigWin.ServerFilters.Selections.ContainsKey(dbname))
                {
                    tabItem.Content = new SelectionConfigurationTab(false, UserSelection, dbname, ActiveCount, selectionConfigWin, response.ServerFilters.Selections[dbname]);
                }
                else
                {
                    tabItem.Content = new SelectionConfigurationTab(false, UserSelection, dbname, ActiveCount, selectionConfigWin, response.ServerFilters.Selections[dbname]);
                }

                ((SelectionConfigurationTab)tabItem.Content).IsOfficeAddIn = false;
                // The DBSelected tab goes to position 0 and is selected, and the rest follow in
                // key order.
                if (DBSelected != null && dbname.Equals(DBSelected))
                {
                    SelectionTabControl.Items.Insert(0, tabItem);
                    tabItem.IsSelected = true;
                }
                else
                {
                    SelectionTabControl.Items.Add(tabItem);
                }
            }

            SelectionTabControl.Items.Refresh();
        }

        private void AddDBButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The dialog lists only AvailableDatabases, so a database already configured is not
            // offered again.
            DBListSecuritySelection dbListWindow = new DBListSecuritySelection(AvailableDatabases);
            BoardModalWindow modal = new BoardModalWindow(dbListWindow, dbListWindow.OkButton, dbListWindow.CancelButton);
            modal.WindowClosed += delegate(object sender2, DialogCloseEventArgs args2)
                {
                    //Add the selected databases if OK clicked
                    if (args2.ClickedClosingButton != dbListWindow.OkButton)
                    {
                        return;
                    }

                    // Each selected database is probed with GetDbProfiles; one that throws is left
                    // out of the table and collected for the warning, while the others are still
                    // added.
                    bool failed = false;
                    ArrayList errorlist = new ArrayList();
                    List<object> users = (from DataRecord item in dbListWindow.UsersDataGrid.SelectedItems.Records select item.DataItem).ToList();
                    foreach (object database in users)
                    {
                        try
                        {
                            BoardServerInterface.BoardServerInterface.GetDbProfiles(database.ToString());

                            DBsSelections.Add(database.ToString(), null);
                            AvailableDatabases.Remove(database.ToString());
                        }
                        catch
                        {
                            failed = true;
                            errorlist.Add(database);
                        }
                    }

                    if (failed)
                    {
                        string message = "";
                        foreach (object error in errorlist)
                        {
                            // Builds one name per line, for example A and B give A, then B, each
                            // followed by a line break.
                            message = message + error + "\r\n";
                        }
                        BoardMessageBox.Show(Localize.Me("You do not have sufficient privileges to administer the following databases: \r\n\r\n" + message),
                                             Localize.Me("Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    // Tabs are rebuilt after OK even when every selected database failed.
                    InsertTab();
                };
            modal.ShowDialog(668, 700, true);
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The active counts are recollected from the tabs that are currently shown.
            ClientFilters.Selections.Clear();
            ClientFilters.ActiveCountSelection.Clear();
            foreach (object item in SelectionTabControl.Items)
            {
                SelectionConfigurationTab tab = (SelectionConfigurationTab)((TabItem)item).Content;
                List<UserSelection> sel = tab.CurrentUserSelection;
                // Tabs with a null or empty selection are skipped, so nothing is written for their
                // database.
                if (sel != null && sel.Count > 0)
                {
                    string dbName = tab.DatabaseName;
                    DBsSelections[dbName] = sel;
                    ClientFilters.ActiveCountSelection.Add(dbName, tab.ActiveElementsCount);
                }
            }
            // Assigns the updated table back to the user.
            User.UserSelections = DBsSelections;
        }
    }
}
