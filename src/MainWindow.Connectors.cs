/*
 * Ribbon handlers for metadata extraction, database name mapping and on-the-fly (ATO) members.
 * Each one builds a dialog and shows it in a BoardModalWindow. Most act in the WindowClosed
 * handler, and only when the dialog's OK button closed it. The ATO handlers share
 * _atoConfiguration: ATOConfiguration_Click replaces it on OK and NewMember_Click reads it, so an
 * entity must be configured before members can be inserted there. Both take the database and
 * entity from the ribbon through SelectedTuner and stop when it returns null.
 */
using System.Linq;
using System.Windows;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardCapsuleManager;
using BoardClientLibrary;
using BoardUtilities;
using BoardSharedStructures;
using BoardUtilities.Globalization;
using TelriVio.EvvaRex;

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
                // Cancel, or OK with no folder chosen, ends here with no file written and no
                // message.
                if (args.ClickedClosingButton != dialog.OkButton || string.IsNullOrEmpty(dialog.FilePath))
                    return;
                // Collects what each writer returns and shows it one item per line, so with both
                // boxes checked and a capsule open the message has two lines.
                var written = new System.Collections.Generic.List<string>();
                if (dialog.GemerateDb)
                    written.Add(MetaDataExtractor.WriteDatabase(dialog.FilePath, BoardContext.Current.GetDataDictionary(dialog.DbName)));
                // With no capsule open this part is skipped silently; if nothing was added at all,
                // the fallback text is shown instead.
                if (dialog.GemerateCps && BoardContext.Current.CurrentCapsule != null)
                    written.Add(MetaDataExtractor.WriteCapsule(dialog.FilePath, BoardContext.Current.CurrentCapsule.Name, BoardContext.Current.CurrentCapsule));
                BoardMessageBox.Show(written.Any() ? string.Join("\n", written) : Localize.Me("Nothing to extract: no capsule is open."), Localize.Me("Metadata extraction"), MessageBoxButton.OK, MessageBoxImage.Information, false);
            };
            window.ShowDialog(450, 230, true);
        }

        /// <summary>Maps the databases the open capsule uses to new names.</summary>
        private void ChangeDatabaseName_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // The capsule is read once here, and the close handler renames in this same instance.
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
                // Only OK applies the mapping; any other button leaves the capsule as it was.
                if (args.ClickedClosingButton == dialog.OkButton)
                    RenameDatabaseName.Apply(capsule, dialog.RenameDatabaseNames);
            };
            window.ShowDialog(420, 300, true);
        }

        /// <summary>The ATO configuration of this session: which entities get new members on the fly, and how.</summary>
        private ATOEntityConfigurationHashtable _atoConfiguration;

        /// <summary>The ribbon's database and entity, as a selector (tuner) of a screen gives them.</summary>
        private class RibbonTuner : ITunerControl
        {
            public string DataBaseName { get; set; }
            public int SelectedEntityIdx { get; set; }
        }

        /// <summary>
        /// Returns a tuner only when the ribbon has both a database and an entity; otherwise it
        /// tells the user and returns null, and every caller then stops.
        /// </summary>
        private RibbonTuner SelectedTuner()
        {
            var entity = EntityCombo.SelectedItem as Entity;
            if (CurrentDatabase != null && entity != null)
                return new RibbonTuner { DataBaseName = CurrentDatabase, SelectedEntityIdx = entity.Idx };
            BoardMessageBox.Show(Localize.Me("Choose a database and an entity first."), Localize.Me("ATO"), MessageBoxButton.OK, MessageBoxImage.Information, false);
            return null;
        }

        /// <summary>Configures on-the-fly members for the chosen entity and the entities above it.</summary>
        private void ATOConfiguration_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var tuner = SelectedTuner();
            if (tuner == null)
                return;
            // The single tuner serves as both the list of tuners and the current one; the current
            // configuration, which is null before the first OK, is the starting point.
            var dialog = new ATOEntityConfiguration(new[] { tuner }, _atoConfiguration, tuner);
            var window = new BoardModalWindow(dialog, dialog.GetButtons()) { Title = dialog.Title };
            window.WindowClosed += (s, args) =>
            {
                // Only OK replaces the field; it is held in memory in this window instance, and
                // nothing shown stores it elsewhere.
                if (args.ClickedClosingButton == dialog.ButtonOK)
                    _atoConfiguration = dialog.Configuration;
            };
            window.ShowDialog(700, 350, true);
        }

        /// <summary>Inserts a member in the chosen entity, when the ATO configuration lets users insert there.</summary>
        private void NewMember_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var tuner = SelectedTuner();
            if (tuner == null)
                return;
            // The checks run in this order so the indexer is never used on a null configuration:
            // no configuration yet, no entry for the entity's Idx, or an entry whose Insert is
            // false all refuse the insert.
            if (_atoConfiguration == null || _atoConfiguration[tuner.SelectedEntityIdx] == null || !_atoConfiguration[tuner.SelectedEntityIdx].Insert)
            {
                BoardMessageBox.Show(Localize.Me("The ATO configuration does not let users insert members in this entity."), Localize.Me("ATO"), MessageBoxButton.OK, MessageBoxImage.Information, false);
                return;
            }
            var builder = new ElementBuilder(tuner.DataBaseName, tuner.SelectedEntityIdx, _atoConfiguration);
            new BoardModalWindow(builder, builder.OKButton, builder.CancelButton) { Title = builder.Title }.ShowDialog(750, 500, true);
        }
    }
}
