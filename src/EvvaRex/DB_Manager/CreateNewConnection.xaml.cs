/*
 * Edits a ProtocolConnection through a dialog whose bound properties write straight into the
 * wrapped connection and raise PropertyChanged. The RDBMS choice and the password live only in
 * controls, and are copied into the connection when the Connection property is read. Picking a
 * non-empty ODBC source makes it the name and locks the name and connection-string boxes. A wizard
 * opens a temporary .udl file on a background worker and reads an OLE DB init string back from it.
 * On OK, IsDialogValid passes the finished connection to ValidationFunction and closes the window
 * only when that returns true.
 */
using System.Windows;

namespace EvvaRex.DB_Manager
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Text;
    using System.Windows.Controls;
    using BoardSharedStructures;
    using BoardUtilities;
    using TelriVio;
    using BoardDBConnection;
    using BoardSilverlightSharedStructures;
    using System.IO;
    using BoardMessageBox = BoardUtilities.BoardMessageBox;

    /// <summary>
    /// Interaction logic for CreateNewConnection.xaml
    /// </summary>
    public partial class CreateNewConnection : INotifyPropertyChanged, IDialogWithValidation, IDisposable
    {
        /// <summary>
        /// The one connection every bound property reads and writes. It is created or received in a
        /// constructor and never replaced.
        /// </summary>
        private readonly ProtocolConnection m_Conn;

        private List<string> m_AvailableODBC = new List<string>();

        /// <summary>
        /// Creates a dialog for a new connection. DataContext and m_Conn are set before
        /// InitializeComponent, so the property getters bindings call do not meet a null
        /// connection. The first RDBMS entry is preselected, a zero timeout becomes 60, and the
        /// delete button is hidden.
        /// </summary>
        public CreateNewConnection(List<string> ODBCList)
        {
            DataContext = this;
            m_Conn = new ProtocolConnection();
            InitializeComponent();
            AvailableODBC = ODBCList;
            RDBMSCombo.SelectedItem = AvailableRDBMS[0];
            if (m_Conn.ConTimeOut == 0)
            {
                m_Conn.ConTimeOut = 60;
            }
            this._deleteButton.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Creates a dialog for an existing connection. If its name matches an available ODBC
        /// source, ignoring case (for example "sales" against "Sales"), that source is selected and
        /// the name and connection-string boxes are locked, as ODBCChanged does for a chosen
        /// source.
        /// </summary>
        public CreateNewConnection(List<string> ODBCList, ProtocolConnection conn)
        {
            DataContext = this;
            m_Conn = conn;
            InitializeComponent();

            AvailableODBC = ODBCList;
            foreach (string con in m_AvailableODBC)
            {
                if (string.Equals(con, conn.ConName, StringComparison.CurrentCultureIgnoreCase))
                {
                    this.ODBCCombo.SelectedItem = conn.ConName;
                    this.NameTextBox.IsEnabled = false;
                    this.ConnectionStringTextBox.IsEnabled = false;
                    break;
                }
            }
            // The password box is not bound, so the stored password is copied in here and read
            // back out in Connection.
            this.PasswordTextBox.Password = conn.ConPassword;
            // Converts the stored numeric RDBMS type to its display name so that the combo can
            // select it.
            this.RDBMSCombo.SelectedItem = RDBMS.GetRDBMSName(conn.ConRDBMStype);

            if (m_Conn != null)
            {
                m_Conn.UseTransactionalPager = false;
                if (m_Conn.ConTimeOut == 0)
                {
                    m_Conn.ConTimeOut = 60;
                }
            }
        }

        public List<string> AvailableODBC
        {
            get { return m_AvailableODBC; }
            set
            {
                m_AvailableODBC = value;
                NotifyPropertyChanged("AvailableODBC");
            }
        }

        public string ConName
        {
            get { return m_Conn.ConName; }
            set
            {
                m_Conn.ConName = value;
                NotifyPropertyChanged("ConName");
            }
        }

        public bool UseTransactionalPager
        {
            get { return m_Conn.UseTransactionalPager; }
            set
            {
                m_Conn.UseTransactionalPager = value;
                NotifyPropertyChanged("UseTransactionalPager");
            }
        }

        public bool ConDisableCounting
        {
            get { return m_Conn.ConDisableCounting; }
            set
            {
                m_Conn.ConDisableCounting = value;
                NotifyPropertyChanged("ConDisableCounting");
            }
        }

        public bool ConDisableSampling
        {
            get { return m_Conn.ConDisableSampling; }
            set
            {
                m_Conn.ConDisableSampling = value;
                NotifyPropertyChanged("ConDisableSampling");
            }
        }

        public int ConTimeOut
        {
            get { return m_Conn.ConTimeOut; }
            set
            {
                m_Conn.ConTimeOut = value;
                NotifyPropertyChanged("ConTimeOut");
            }
        }

        public string UserName
        {
            get { return m_Conn.ConUserName; }
            set
            {
                m_Conn.ConUserName = value;
                NotifyPropertyChanged("UserName");
            }
        }

        public string ConnectionString
        {
            get
            {
                // A "DSN=" string is displayed as empty. For example, "DSN=Sales" shows nothing,
                // and Connection also clears such a string when it is read.
                if (m_Conn.ConConnectionString.StartsWith("DSN="))
                {
                    return string.Empty;
                }
                return m_Conn.ConConnectionString;
            }
            set
            {
                m_Conn.ConConnectionString = value;
                NotifyPropertyChanged("ConnectionString");
            }
        }

        public bool Prompt
        {
            get { return m_Conn.ConPromptComplete; }
            set
            {
                m_Conn.ConPromptComplete = value;
                NotifyPropertyChanged("Prompt");
            }
        }

        /// <summary>
        /// Reading this property also finishes m_Conn. It stores the selected RDBMS's ID as a byte
        /// and copies in the password. It clears a "DSN=" connection string and names an
        /// empty-named connection "[Untitled]". Every read repeats these changes.
        /// </summary>
        public ProtocolConnection Connection
        {
            get
            {
                this.m_Conn.ConRDBMStype = (byte)RDBMS.GetRDBMSID((string)RDBMSCombo.SelectedItem);
                this.m_Conn.ConPassword = PasswordTextBox.Password;
                if (m_Conn.ConConnectionString.StartsWith("DSN="))
                {
                    m_Conn.ConConnectionString = string.Empty;
                }
                if (m_Conn.ConName.Equals(string.Empty))
                {
                    this.m_Conn.ConName = "[Untitled]";
                }

                return this.m_Conn;
            }
        }

        public List<string> AvailableRDBMS
        {
            get { return RDBMS.GetValues(); }
        }

        /// <summary>
        /// Acts only when exactly one item is added. A non-empty DSN becomes the connection name
        /// and empties and locks the connection string. An empty entry clears both and unlocks both
        /// boxes for manual entry.
        /// </summary>
        private void ODBCChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count != 1)
            {
                return;
            }
            var selectedDSN = (string)e.AddedItems[0];
            if (!selectedDSN.Equals(string.Empty))
            {
                this.ConName = selectedDSN;
                this.NameTextBox.IsEnabled = false;
                this.ConnectionString = string.Empty;
                this.ConnectionStringTextBox.IsEnabled = false;
            }
            else
            {
                this.ConName = string.Empty;
                this.ConnectionString = string.Empty;
                this.NameTextBox.IsEnabled = true;
                this.ConnectionStringTextBox.IsEnabled = true;
            }
        }

        /// <summary>
        /// Asks for confirmation. Any answer other than Yes marks the routed click as handled, so
        /// that later handlers that skip handled events do not act on it.
        /// </summary>
        private void RemoveConnection(object sender, RoutedEventArgs e)
        {
            var result = BoardMessageBox.Show("Are you sure you want to remove this connection?", "Remove Connection",
                                              MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (!MessageBoxResult.Yes.Equals(result))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Creates an empty, randomly numbered .udl file in the temp folder and opens it with a
        /// shell command on a background worker. The write time is recorded beforehand so that a
        /// later save can be detected.
        /// </summary>
        private void WizardClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string tmpFile = Path.GetTempPath() + (new Random()).Next() + ".udl";
                // The file must exist before the shell opens it and before its LastWriteTime is
                // sampled.
                File.Create(tmpFile).Close();
                var udlFile = new FileInfo(tmpFile);
                DateTime lastMod = udlFile.LastWriteTime;
                var worker = new BoardBackgroundWorker<object, LayoutResponse>();
                worker.DoWork += (sender1, eventArgs) => ShellCommands.ExecuteCommandSync("\"" + tmpFile + "\"",
                                                                                          Environment.CurrentDirectory);
                worker.RunWorkerCompleted += (sender1, eventArgs) =>
                    {
                        // Re-enables every window and resets the cursor, undoing the setup done
                        // just before RunWorkerAsync.
                        foreach (Window win in Application.Current.Windows)
                        {
                            win.IsEnabled = true;
                        }
                        MouseManager.SetToNull();

                        
                        // Only a changed write time counts as a save. An unchanged file leaves the
                        // connection string as it was.
                        if (lastMod != new FileInfo(tmpFile).LastWriteTime)
                        {
                            using (var sr = new StreamReader(tmpFile))
                            {
                                string l;
                                bool addToString = false;
                                var initString = new StringBuilder();
                                while ((l = sr.ReadLine()) != null)
                                {
                                    // The append is checked before the marker test, so the marker
                                    // line itself is excluded. Every later line is joined without
                                    // separators. If nothing follows the marker, the builder stays
                                    // empty and ConnectionString is left unchanged.
                                    if (addToString) initString.Append(l);
                                    if (l.Contains("; Everything after this line is an OLE DB initstring"))
                                        addToString = true;
                                }
                                if (initString.Length > 0)
                                {
                                    this.ConnectionString = initString.ToString();
                                }
                            }
                        }

                        // The temp file is removed on both the completion and the failure path.
                        File.Delete(tmpFile);
                    };
                worker.RunWorkerFailed += (sender1, e1) =>
                    {
                        foreach (Window win in Application.Current.Windows)
                        {
                            win.IsEnabled = true;
                        }
                        MouseManager.SetToNull();
                        File.Delete(tmpFile);
                    };
                // A wait cursor and disabled windows hold off other input while the external tool
                // runs. Both worker handlers restore them.
                MouseManager.SetWait();
                foreach (Window win in Application.Current.Windows)
                {
                    win.IsEnabled = false;
                }
				worker.RunWorkerAsync();

			}
			catch(Exception)
            {
            }
        }

        #region IDialogWithValidation Members

        /// <summary>
        /// A new array is built on each read from the three dialog buttons.
        /// </summary>
        public Button[] ClosingButtons
        {
            get { return new[] { _okButton, _cancelButton, _deleteButton }; }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public Button OkButton
        {
            get { return this._okButton; }
        }
        public Button CancelButton
        {
            get { return this._cancelButton; }
        }
        public Button DeleteButton
        {
            get { return this._deleteButton; }
        }

        public Func<ProtocolConnection, bool> ValidationFunction { get; set; }

        /// <summary>
        /// Runs validation only for the OK button, and only when a function is set. The function
        /// receives Connection, whose getter finishes m_Conn first. A true result closes the window
        /// here. Any other button, or a missing function, returns true without closing.
        /// </summary>
        public bool IsDialogValid(Button sender, BoardModalWindow win)
        {
            if (sender == this.OkButton && this.ValidationFunction != null)
            {
                var functionResult = this.ValidationFunction(Connection);
                if (functionResult)
                {
                    win.Close(sender);
                }
                return functionResult;
            }
            return true;
        }

        /// <summary>
        /// Only drops the validation delegate. The connection object itself is kept.
        /// </summary>
        public void Dispose()
        {
            this.ValidationFunction = null;
        }
        #endregion
    }
}
