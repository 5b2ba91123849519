namespace TelriVio
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using BoardBaseClasses;
    using BoardServerInterface;
    using BoardSharedStructures;
    using BoardUtilities;
    using BoardUtilities.Globalization;

    using Microsoft.Win32;

    using DialogResult = System.Windows.Forms.DialogResult;

    /// <summary>
    ///     Interaction logic for ExcelKeyFileLicense.xaml
    /// </summary>
    public partial class ExcelKeyFileLicense : IBoardBaseWindow, IDisposable
    {
        #region Fields

        /// <summary>
        /// The log file path
        /// </summary>
        private string _logFilePath = Path.GetTempPath() + @"Board\BoardTrace.txt";

        /// <summary>
        ///     The license file.
        /// </summary>
        private string m_licenseFile = ClientSettings.Default.LicenseFile;

        /// <summary>
        ///     The board path.
        /// </summary>
        private string m_boardPath = ServerSettings.Default.BoardPath;
        /// <summary>
        /// Fields start from the saved settings; edits stay local until OK writes them back, so
        /// Cancel leaves the settings as they were.
        /// </summary>
        private int m_MaxRowsUpperLimit = ServerSettings.Default.MaxRowsUpperLimit;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Gets the ok button.
        /// </summary>
        /// <value>The ok button.</value>
        public Button OkButton
        {
            get { return ButtonOk; }
        }

        /// <summary>
        /// Gets the cancel button.
        /// </summary>
        /// <value>The cancel button.</value>
        public Button CancelButton
        {
            get { return ButtonCancel; }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExcelKeyFileLicense" /> class.
        /// </summary>
        public ExcelKeyFileLicense()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the license file.
        /// </summary>
        /// <value>The license file.</value>
        public string LicenseFile
        {
            get
            {
                return this.m_licenseFile;
            }

            set
            {
                this.m_licenseFile = value;
                this.NotifyPropertyChanged("LicenseFile");
                // IsLicenseFileSet is derived from the same field, so it must be raised here too
                // or the Reset button keeps a stale enabled state.
                this.NotifyPropertyChanged("IsLicenseFileSet");
            }
        }

        /// <summary>
        ///     Gets a value indicating whether [license set].
        /// </summary>
        /// <value><c>true</c> if license file set; otherwise, <c>false</c>.</value>
        public bool IsLicenseFileSet
        {
            get
            {
                // Both null, as set by Reset, and an empty string count as "no license file".
                return !string.IsNullOrEmpty(this.m_licenseFile);
            }
        }

        /// <summary>
        ///     Gets or sets the board path.
        /// </summary>
        /// <value>The board path.</value>
        public string BoardPath
        {
            get
            {
                return this.m_boardPath;
            }

            set
            {
                this.m_boardPath = value;
                this.NotifyPropertyChanged("BoardPath");
            }
        }

        public int MaxRowsUpperLimit
        {
            get
            {
                return m_MaxRowsUpperLimit;
            }

            set
            {
                m_MaxRowsUpperLimit = value;
                NotifyPropertyChanged("MaxRowsUpperLimit");
            }
        }

        /// <summary>
        /// Gets or sets the logging level.
        /// </summary>
        /// <value>The logging level.</value>
        public LoggingLevelEnum LoggingLevel
        {
            get
            {
                return m_loggingLevel;
            }

            set
            {
                m_loggingLevel = value;

                NotifyPropertyChanged("LoggingLevel");
            }
        }
        private LoggingLevelEnum m_loggingLevel = ExcelSettings.Default.LoggingLevel;

        /// <summary>
        /// Gets a value indicating whether [log file exists].
        /// </summary>
        /// <value><c>true</c> if [log file exists]; otherwise, <c>false</c>.</value>
        public bool LogFileExists
        {
            get
            {
                // Checked on each read, but the binding only reads it when this property is
                // raised, so the button may lag behind the file on disk.
                if (!File.Exists(this._logFilePath))
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        public void Dispose()
        {
            BindingOperations.ClearAllBindings(this);
            BindingOperations.ClearAllBindings(this);
            GC.Collect();
        }

        /// <summary>
        /// Hanlde get/set event of the <see cref="IsOfficeAddIn"/>.
        /// </summary>
        /// <value><c>true</c> if this instance is office add in; otherwise, <c>false</c>.</value>
        public bool IsOfficeAddIn
        {
            get { return this.m_isOffice; }
            set
            {
                this.m_isOffice = value;
                this.NotifyPropertyChanged("IsOfficeAddIn");
            }
        }



        private bool m_isOffice;


        #region Methods

        /// <summary>
        /// Opens a dialog to browse for the license file.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonBrowseLicense_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();

            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.DefaultExt = ".key";
            openFileDialog.Filter = Localize.Me("Board key files") + " (.key)|*.key";
            // A missing or reset license file falls back to the computer folder as the starting
            // place.
            if (File.Exists(this.LicenseFile))
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(this.LicenseFile);
            }
            else
            {
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            }

            var dialogResult = openFileDialog.ShowDialog();
            // ShowDialog returns null or false when the user cancels; the current license file is
            // then kept.
            if (dialogResult == false || dialogResult == null)
            {
                return;
            }

            this.LicenseFile = openFileDialog.FileName;
        }

        /// <summary>
        ///     Resets the license.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ButtonResetLicense_Click(object sender, RoutedEventArgs e)
        {
            // Null is a legal value: it turns IsLicenseFileSet false and is saved as is on OK.
            this.LicenseFile = null;
        }

        /// <summary>
        ///     Open the browsing dialog.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ButtonBrowseBoardPath_Click(object sender, RoutedEventArgs e)
        {
            var folderbrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (Directory.Exists(this.BoardPath))
            {
                folderbrowserDialog.SelectedPath = this.BoardPath;
            }
            else
            {
                // Starts in Program Files when the current path does not exist, for example when
                // it is empty.
                folderbrowserDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }

            if (folderbrowserDialog.ShowDialog() == DialogResult.OK)
            {
                string path;
                // An empty selection is ignored so that a usable path is never replaced with
                // nothing.
                if ((path = folderbrowserDialog.SelectedPath) != null &&
                    path.Length > 0)
                {
                    this.BoardPath = path;
                }
            }
        }

        /// <summary>
        /// Comboboxes the language selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void ComboBoxLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // CurrentCulture is compared by reference with the selected item, so an equal culture
            // held in another instance also shows the message.
            if (((ComboBox)sender).SelectedItem != null &&
                LocalizationManager.CurrentCulture != ((ComboBox)sender).SelectedItem)
            {
                // The new language is only stored and takes effect at the next start; nothing in
                // this view is translated again.
                BoardMessageBox.Show(
                    "You need to restart the application before the new language will take effect.",
                    "Language",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);

                // Only the culture name is stored, for example "de-DE", and the Initialized
                // handler turns it back into a CultureInfo.
                ClientSettings.Default.Language = ((CultureInfo)((ComboBox)sender).SelectedItem).Name;
            }
        }

        /// <summary>
        /// Sets the combobox language.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ComboBoxLanguage_Initialized(object sender, EventArgs e)
        {
            ((ComboBox)sender).SelectedItem = CultureInfo.GetCultureInfo(ClientSettings.Default.Language);
        }



        /// <summary>
        /// Handles the Click event of the ButtonOk control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Each settings group is saved on its own; a failure in one shows its message and the
            // others are still saved.
            ServerSettings.Default.MaxRowsUpperLimit = this.MaxRowsUpperLimit;
            ServerSettings.Default.BoardPath = this.BoardPath;
            try
            {
                ServerSettings.Default.Save(false);
            }
            catch (BoardSharedStructures.BoardClientException ex)
            {
                BoardMessageBox.Show(ex.Message);
            }

            ClientSettings.Default.LicenseFile = this.LicenseFile;
            try
            {
                ClientSettings.Default.Save(false);
            }
            catch (BoardSharedStructures.BoardClientException ex)
            {
                BoardMessageBox.Show(ex.Message);
            }

            ExcelSettings.Default.LoggingLevel = this.LoggingLevel;
            try
            {
                ExcelSettings.Default.Save(false);
            }
            catch (BoardSharedStructures.BoardClientException ex)
            {
                BoardMessageBox.Show(ex.Message);
            }

            // Cleared so that the license is loaded again from the new key file the next time it
            // is needed.
            BoardContext.Current.ClientLicense = null;
        }

        /// <summary>
        /// Open the File with default viewer for .txt.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OpenLog_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute opens the text file in the program Windows has registered for it,
            // not as an executable.
            var startInfo = new ProcessStartInfo { FileName = this._logFilePath, UseShellExecute = true };
            try
            {
                Process.Start(startInfo);
            }
            catch (Exception)
            {
                // Every start failure, including a log deleted after the button was enabled, gets
                // the same "not found" message.
                BoardMessageBox.Show("Log file not found.", "Log not found", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion
    }
}
