using System.Linq;
using System.Windows;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardCapsuleManager;
using BoardClientLibrary;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace TelriVio
{
    public partial class MainWindow
    {
        /// <summary>Writes the metadata of a database and/or of the open capsule into the folder chosen.</summary>
        private void MetaDataExtraction_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var dialog = new MetaDataExtraction();
            var window = new BoardModalWindow(dialog, dialog.OkButton, dialog.CancelButton) { Title = Localize.Me("Metadata extraction") };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton != dialog.OkButton || string.IsNullOrEmpty(dialog.FilePath))
                    return;
                var written = new System.Collections.Generic.List<string>();
                if (dialog.GemerateDb)
                    written.Add(MetaDataExtractor.WriteDatabase(dialog.FilePath, BoardContext.Current.GetDataDictionary(dialog.DbName)));
                if (dialog.GemerateCps && BoardContext.Current.CurrentCapsule != null)
                    written.Add(MetaDataExtractor.WriteCapsule(dialog.FilePath, "Capsule", BoardContext.Current.CurrentCapsule));
                BoardMessageBox.Show(written.Any() ? string.Join("\n", written) : Localize.Me("Nothing to extract: no capsule is open."), Localize.Me("Metadata extraction"), MessageBoxButton.OK, MessageBoxImage.Information, false);
            };
            window.ShowDialog(450, 230, true);
        }

        /// <summary>Maps the databases the open capsule uses to new names.</summary>
        private void ChangeDatabaseName_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var capsule = BoardContext.Current.CurrentCapsule;
            if (capsule == null)
            {
                BoardMessageBox.Show(Localize.Me("Open a capsule first."), Localize.Me("Database names"), MessageBoxButton.OK, MessageBoxImage.Information, false);
                return;
            }
            var dialog = new ChangeDatabaseName(true);
            var window = new BoardModalWindow(dialog, dialog.OkButton, dialog.CancelButton) { Title = Localize.Me("Database names") };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton == dialog.OkButton)
                    RenameDatabaseName.Apply(capsule, dialog.RenameDatabaseNames);
            };
            window.ShowDialog(420, 300, true);
        }
    }
}
