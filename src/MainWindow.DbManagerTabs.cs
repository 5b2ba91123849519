using System.Windows;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardUtilities;
using EvvaRex.DB_Manager;

namespace TelriVio
{
    public partial class MainWindow
    {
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
