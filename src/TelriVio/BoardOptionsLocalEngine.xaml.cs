/*
 * Options panel for the local engine. It lets the user pick the installation folder stored in
 * ServerSettings.BoardPath. It also opens a modal dialog for choosing a preloaded database, which
 * is handed the ServerSettings instance to work on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoardUtilities.Globalization;
using System.ComponentModel;
using System.IO;
using BoardClientLibrary;
using BoardSharedStructures;

namespace TelriVio
{
	/// <summary>
	/// Interaction logic for BoardOptionsLocalEngine.xaml
	/// </summary>
    public partial class BoardOptionsLocalEngine : BoardBaseClasses.BoardBindableUserControl, IBoardOptionsPanel 
    {
        
        public string Description
        {
            get { return Localize.Me("Local Engine options"); }
        }

        public string OptionImagePath
        {
            get { return "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/64/Server.png"; }
        }

        public BoardOptionsLocalEngine()
        {
            InitializeComponent();
        }

        public override string ToString()
        {
            return Localize.Me("Local Engine");
        }

        private void ButtonSelectPreloadDB_Click(object sender, RoutedEventArgs e)
        {
            // The PreloadedDB control receives ServerSettings.Default and gives its OK and Cancel
            // buttons to the modal wrapper. This handler reads no result back after the dialog
            // closes.
            var preloadedDb = new PreloadedDB(ServerSettings.Default);
            var modalWindow = new BoardModalWindow(preloadedDb, preloadedDb.OKButton, preloadedDb.CancelButton);
            modalWindow.ShowDialog(false);
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The browser starts at the configured BoardPath when that folder exists, and in
            // Program Files otherwise.
            var folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            // get current location if possible
            if (Directory.Exists(ServerSettings.Default.BoardPath))
            {
                folderBrowser.SelectedPath = ServerSettings.Default.BoardPath;
            }
            else
            {
                folderBrowser.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }

            // show browser
            var dialogResult = folderBrowser.ShowDialog();
            // Only an OK result with a non-empty path replaces BoardPath. Cancelling, or a null or
            // empty selection, keeps the old value.
            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                string selectedPath = folderBrowser.SelectedPath;
                if (selectedPath != null && selectedPath.Length > 0)
                {
                    ServerSettings.Default.BoardPath = selectedPath;
                }
            }
        }
    }
}
