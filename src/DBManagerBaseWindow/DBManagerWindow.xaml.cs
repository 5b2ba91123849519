/*
 * Builds the DB Manager's tabs in a fixed order, keeps every tab on one database, and holds the
 * server's DB-manager lock for the database shown. A database switch first asks each tab through
 * PreviewDatabaseChanged. It then takes the lock on the new database, and only after that releases
 * the old lock and pushes the new name to every tab. A refusal at either step rolls the combo
 * back. CanClose, Save, Close and Dispose are passed to each tab through ManagerControls, and
 * Close and Dispose release the lock last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardUtilities;
using BoardUtilities.Globalization;
using EvvaRex.DB_Manager;

namespace TelriVio
{
    /// <summary>
    /// The DB Manager, the administrator's workspace tab: one tab per database screen, all on the database the combo
    /// chooses, which this client locks on the server while it manages it. The chosen tab's footer shows below.
    /// </summary>
    public partial class DBManagerWindow : UserControl, ISaveAndClose, IDisposable
    {
        /// <summary>
        /// The database whose lock this window holds. It is null before the first successful
        /// selection and after ReleaseLock.
        /// </summary>
        private string _database;

        public DBManagerWindow(string database)
        {
            InitializeComponent();
            AddTab(Localize.Me("Data Reader"), new DataReader());
            AddTab(Localize.Me("SQL Federator"), new TelriVio.FastTrack.View.SqlFederatorTab());
            AddTab(Localize.Me("Cubes"), new CubesConfigurationControl());
            AddTab(Localize.Me("Entities"), new EntityConfigurationControl());
            AddTab(Localize.Me("Relationships"), new RelationsControl(false));
            AddTab(Localize.Me("Rules"), new RulesControl());
            AddTab(Localize.Me("Time Range"), new TimeRangeConfigurationControl(false));
            AddTab(Localize.Me("Forecasting"), new BEAMConfigurationTabControl());
            AddTab(Localize.Me("Clustering"), new BEAMClusteringConfigurationTabControl());
            AddTab(Localize.Me("Federator"), new global::EvvaRex.BoardProcedures.FederatorControl());
            AddTab(Localize.Me("Log"), new LogControl());
            AddTab(Localize.Me("Verify"), new DBVerifyControl());
            // A null argument falls back to the first available database, or leaves the selection
            // null when none is available.
            DatabaseCombo.SelectedItem = database ?? BoardContext.Current.AvailableDatabases.FirstOrDefault();
        }

        public void AddTab(string header, AbstractDBManagerControlWithDBComboBox control)
        {
            Tabs.Items.Add(new TabItem { Header = header, Content = control });
            // While the constructor runs, _database is still null, so these tabs get their
            // database later from DatabaseCombo_SelectionChanged. A tab added after that gets the
            // current database at once.
            if (_database != null)
                control.CurrentDatabase = _database;
            // Only the first tab added gets selected. Later additions leave the selection alone.
            if (Tabs.SelectedIndex < 0)
                Tabs.SelectedIndex = 0;
        }

        public IEnumerable<AbstractDBManagerControlWithDBComboBox> ManagerControls
        {
            get { return Tabs.Items.OfType<TabItem>().Select(t => t.Content).OfType<AbstractDBManagerControlWithDBComboBox>(); }
        }

        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that bubbles up from selectors inside the tabs'
            // content, such as combos or lists. Those events are ignored here, so they don't
            // replace the footer.
            if (e.OriginalSource != Tabs)
                return;
            // The content is read as the wider AbstractDBManagerControl type, which supplies
            // FooterControl. A tab without such content clears the footer.
            var control = Tabs.SelectedItem is TabItem ? ((TabItem)Tabs.SelectedItem).Content as AbstractDBManagerControl : null;
            FooterHost.Content = control == null ? null : control.FooterControl;
        }

        /// <summary>Another database: each tab may save (or keep the old one), then the new one is locked and shown.</summary>
        private void DatabaseCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var database = DatabaseCombo.SelectedItem as string;
            if (database == null || database == _database)
                return;
            var previewed = new List<AbstractDBManagerControlWithDBComboBox>();
            // All stops at the first tab that refuses, and previewed holds only the tabs already
            // asked, the refuser included. For example, if tabs 1 to 3 agree and tab 4 refuses,
            // those four get DatabaseChangeCancelled and the later tabs are never asked. The
            // preview is skipped on the first selection, when _database is null.
            if (_database != null && !ManagerControls.All(c => { previewed.Add(c); return c.PreviewDatabaseChanged(_database); }))
            {
                previewed.ForEach(c => c.DatabaseChangeCancelled());
                // Setting the combo back re-enters this handler, but the early return fires there
                // because the selection now equals _database, or is null.
                DatabaseCombo.SelectedItem = _database;
                return;
            }
            // The new lock is taken before the old one is released, so a failure leaves the old
            // database both locked and shown.
            if (!LockManager.Current.AddDbManager(database, BoardCapsuleManager.DbManagerLockType.Whatever, 0))
            {
                previewed.ForEach(c => c.DatabaseChangeCancelled());
                BoardMessageBox.Show(string.Format(Localize.Me("The database {0} is being managed by another user."), database), Localize.Me("DB Manager"), MessageBoxButton.OK, MessageBoxImage.Warning, false);
                DatabaseCombo.SelectedItem = _database;
                return;
            }
            // ReleaseLock sets _database to null, so it must run before the new name is stored.
            ReleaseLock();
            _database = database;
            foreach (var control in ManagerControls)
                control.CurrentDatabase = database;
        }

        private void ReleaseLock()
        {
            if (_database != null)
                LockManager.Current.RemoveDbManager(_database, BoardCapsuleManager.DbManagerLockType.Whatever, 0);
            _database = null;
        }

        /// <summary>
        /// This follows the same pattern as the database preview: All stops at the first tab that
        /// cannot close, and every tab asked so far, that one included, gets
        /// DatabaseChangeCancelled.
        /// </summary>
        public bool CanClose()
        {
            var asked = new List<AbstractDBManagerControlWithDBComboBox>();
            if (ManagerControls.All(c => { asked.Add(c); return c.CanClose(); }))
                return true;
            asked.ForEach(c => c.DatabaseChangeCancelled());
            return false;
        }

        public void Close()
        {
            foreach (var control in ManagerControls)
                control.Close();
            ReleaseLock();
        }

        /// <summary>
        /// All stops at the first tab whose Save returns false, so the tabs after it are not saved
        /// and the result is false.
        /// </summary>
        public bool Save()
        {
            return ManagerControls.All(c => c.Save());
        }

        /// <summary>
        /// Each tab is disposed before the lock goes, and ReleaseLock does nothing if no database
        /// was ever locked.
        /// </summary>
        public void Dispose()
        {
            foreach (var control in ManagerControls)
                control.Dispose();
            ReleaseLock();
        }
    }
}
