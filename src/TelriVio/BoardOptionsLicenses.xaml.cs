/*
 * Options panel for two separate license settings: the server-side license in ServerSettings and
 * the client license in ClientSettings. Each setting has a pair of buttons. One browses for a .key
 * file, starting in the folder of the file already configured, and the other clears the setting to
 * null. A chosen file is stored only when the dialog is confirmed. A static ribbon command,
 * created on first use, launches an external key manager program. The Workspace property raises
 * change notification so bindings in the XAML follow it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using BoardUtilities.Globalization;
using System.ComponentModel;
using System.Diagnostics;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using System.IO;
using System.IO.IsolatedStorage;
using BoardUtilities;
using BoardClientLibrary;
using BoardSharedStructures;
using Microsoft.Win32;

namespace TelriVio
{
	/// <summary>
	/// Interaction logic for BoardOptionsLicenses.xaml
	/// </summary>
    public partial class BoardOptionsLicenses : BoardBaseClasses.BoardBindableUserControl, IBoardOptionsPanel
    {

        #region Conditional commands Definitions
        //-------------------------------------------

        /// <summary>
        /// KeyManager command
        /// </summary>
        private static RibbonCommand m_KeyManager;
        /// <summary>
        /// Created on first access and then reused, so every caller shares one RibbonCommand
        /// instance. Its label and tooltip are localized at that moment and are not rebuilt
        /// afterwards.
        /// </summary>
        public static RibbonCommand KeyManager
        {
            get
            {
                if (m_KeyManager == null)
                {
                    m_KeyManager = new RibbonCommand("KeyManager", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                    Localize.Me("Key Manager"), null,
                                                    WorkspaceCommands.IconsBaseDir + "32/Key.png",
                                                    Localize.Me("Create and validate your key file."));
                }
                return m_KeyManager;
            }
        }
        #endregion

        /// <summary>
        /// The workspace in which these command are executed.
        /// </summary>
        private IConfigurableWorkspace m_workspace;
        public IConfigurableWorkspace Workspace
        {
            get { return m_workspace; }

            // Raises PropertyChanged after storing the value so bindings to Workspace refresh.
            set
            {
                m_workspace = value;
                NotifyPropertyChanged("Workspace");
            }
        }



        public string Description
        {
            get { return Localize.Me("Change the Board license settings"); }
        }

        public string OptionImagePath
        {
            get { return "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/64/PanelSettings.png"; }
        }

        public BoardOptionsLicenses()
        {
            InitializeComponent();
        }

        #region Commands

        /// <summary>
        /// CanExecute handler that enables the command unconditionally.
        /// </summary>
        public void CanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Handler for the Show Key Manager command.
        /// </summary>
        private void KeyManagerCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // UseShellExecute lets the shell resolve the bare file name. If the program cannot be
            // found or started, the exception is caught and the user sees a message box instead of
            // an unhandled error.
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "KeyManager.exe";
            startInfo.UseShellExecute = true;
            try
            {
                Process.Start(startInfo);
            }
            catch (Exception)
            {
                BoardMessageBox.Show("Error starting the KeyManager.");
                return;
            }
        }

        #endregion

        #region Browsing methods

        private void ButtonBrowseLocalEngineLicense_Click(object sender, RoutedEventArgs e)
        {
            var openfile = new OpenFileDialog();
            openfile.CheckFileExists = true;
            openfile.CheckPathExists = true;
            openfile.DefaultExt = ".key";
            openfile.Filter = Localize.Me("Board key files") + " (.key)|*.key";
            // When the configured file no longer exists, the dialog opens in the My Computer
            // special folder rather than in a directory that may be gone.
            if (File.Exists(ServerSettings.Default.LicenseFile))
            {
                openfile.InitialDirectory = System.IO.Path.GetDirectoryName(ServerSettings.Default.LicenseFile);
            }
            else
            {
                openfile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            }
            // show browser
            var dialogResult = openfile.ShowDialog();
            // ShowDialog returns a nullable bool. Only an explicit true stores the file; a cancel
            // or no result leaves the setting untouched.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                ServerSettings.Default.LicenseFile = openfile.FileName;
            }
        }

        /// <summary>
        /// Clears the server license path by assigning null to it.
        /// </summary>
        private void ButtonResetLocalEngineLicense_Click(object sender, RoutedEventArgs e)
        {
            // let shared settings do their singleton
            ServerSettings.Default.LicenseFile = null;
        }


        #endregion

        public override string ToString()
        {
            return Localize.Me("Licenses");
        }

        /// <summary>
        /// Same flow as the server license browse, but it reads and writes
        /// ClientSettings.LicenseFile instead.
        /// </summary>
        private void ButtonBrowseLicense_Click(object sender, RoutedEventArgs e)
        {
            var openfile = new OpenFileDialog();
            openfile.CheckFileExists = true;
            openfile.CheckPathExists = true;
            openfile.DefaultExt = ".key";
            openfile.Filter = Localize.Me("Board key files") + " (.key)|*.key";
            if (File.Exists(ClientSettings.Default.LicenseFile))
            {
                openfile.InitialDirectory = System.IO.Path.GetDirectoryName(ClientSettings.Default.LicenseFile);
            }
            else
            {
                openfile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            }
            // show browser
            var dialogResult = openfile.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                // let shared settings do their singleton
                ClientSettings.Default.LicenseFile = openfile.FileName;
            }
        }

        private void ButtonResetLicense_Click(object sender, RoutedEventArgs e)
        {
            // let shared settings do their singleton
            ClientSettings.Default.LicenseFile = null;
        }

    }
}
