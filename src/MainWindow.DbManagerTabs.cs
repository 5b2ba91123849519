using System.Linq;
using System.Windows;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardUtilities;
using EvvaRex.DB_Manager;

namespace TelriVio
{
    public partial class MainWindow
    {
        private static readonly bool DbManagerTabsCommandsRegistered = RegisterDbManagerTabsCommands();

        private static bool RegisterDbManagerTabsCommands()
        {
            Register(BoardClientLibrary.WorkspaceCommands.ChangeAdminDb, (w, e) => w.ShowDbManager(((ObjectValueCommandParameter)e.Parameter).Value as string));
            return true;
        }

        /// <summary>Opens the DB Manager (or brings it forward) on the database.</summary>
        private void ShowDbManager(string database)
        {
            DBManager_Click(this, null);
            var manager = WorkspaceTabs.Items.OfType<BoardAdminTabItem>().First().Content as DBManagerWindow;
            if (manager != null && database != null)
                manager.DatabaseCombo.SelectedItem = database;
        }

        /// <summary>Creates a database with its time range, in the dialog the time range tab makes for it; the DB Manager then opens on it.</summary>
        private void NewDatabase_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var dialog = new NewDb();
            new BoardModalWindow(dialog, dialog.ButtonOk, dialog.ButtonCancel) { Title = "New Database" }.ShowDialog(520, 360, true);
        }

        /// <summary>Asks which database to restore, then puts it back as its backup holds it.</summary>
        private void RestoreDatabase_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var dialog = new ChooseDBToRestoreDialog(null);
            var window = new BoardModalWindow(dialog, dialog.OkButton, dialog.CancelButton) { Title = "Restore Database" };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton != dialog.OkButton)
                    return;
                BoardServerInterface.BoardServerInterface.RestoreDatabase(dialog.Database);
                if (!BoardContext.Current.AvailableDatabases.Contains(dialog.Database))
                    BoardContext.Current.AvailableDatabases.Add(dialog.Database);
                BoardMessageBox.Show(string.Format("The database {0} has been restored.", dialog.Database), "Restore Database", MessageBoxButton.OK, MessageBoxImage.Information, false);
            };
            window.ShowDialog();
        }
    }
}
