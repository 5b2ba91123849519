/*
 * Lets the user pick a database to restore and, on OK, accepts the Database value only if it
 * appears in the server's list of restorable databases. The list is fetched on the first read of
 * AvailableDatabasesToRestore, under a wait cursor, and reused afterwards.
 */
using BoardBaseClasses;
using BoardClientLibrary;
using BoardServerInterface;
using BoardUtilities;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace EvvaRex.DB_Manager
{
    public partial class ChooseDBToRestoreDialog : BoardBindableUserControl
    {
        List<string> _availableDatabasesToRestore;
        public string Database
        {
            get { return (string)GetValue(DatabaseProperty); }

            set
            {
                SetValue(DatabaseProperty, value);
            }
        }

        public List<string> AvailableDatabasesToRestore
        {
            get
            {
                try
                {
                    MouseManager.SetWait();
                    // If the server returns null, nothing is cached, so the next read asks the
                    // server again.
                    _availableDatabasesToRestore = _availableDatabasesToRestore ?? BoardServerInterface.BoardServerInterface.GetAvailableDatabasesToRestore();
                    return _availableDatabasesToRestore;
                }
                finally
                {
                    // Runs even when the fetch throws, so the wait cursor is always cleared.
                    MouseManager.SetToNull();
                }
            }
        }

        public Button OkButton { get { return ButtonOk; } }
        public Button CancelButton { get { return ButtonCancel; } }

        /// <summary>
        /// Dependency Properties
        /// </summary>
        public static DependencyProperty DatabaseProperty =
            DependencyProperty.Register("Database", typeof(string), typeof(ChooseDBToRestoreDialog));


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="database"></param>
        public ChooseDBToRestoreDialog( string database )
        {
            Database = database;
            this.InitializeComponent();
        }


        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            List<string> availableDatabases = AvailableDatabasesToRestore;
            // Contains compares exactly and case-sensitively. On rejection the click is marked
            // handled, so later handlers that skip handled events never see it.
            if (availableDatabases == null || !availableDatabases.Contains(Database))
            {
                BoardMessageBox.Show("Please select a database.");
                e.Handled = true;
                return;
            }
        }

    }
}
