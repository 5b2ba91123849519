/*
 * Shows a WPF login panel that picks a server host from a list, gathers credentials, connects and
 * reports the outcome through a completion event. The constructors choose the host list (the
 * stored settings, or one given host), and OnInitialized preselects a host, locks the host choice
 * if required and may start connecting at once. Connect writes the chosen credentials and last
 * host back to ClientSettings, then runs DoConnect on a BackgroundWorker or inline, and both paths
 * end in OnConnectCompleted. That handler turns errors into ErrorMessage, may hand over to an
 * updater, and on success marks the host connected. Every attempt ends in ConnectionFinished,
 * which raises ConnectionCompleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardSAMLUtils;
using BoardServerInterface;
using BoardProcedures;
using ActiproSoftware.Windows.Controls;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for BoardLogin.xaml
    /// </summary>
    public partial class BoardLogin : BoardBindableUserControl, IBoardBaseWindow, System.IDisposable
    {
        #region Connection Completed event

        /// <summary>
        /// Backing delegate for ConnectionCompleted, invoked by ConnectionFinished at the end of
        /// each attempt, whether it succeeded or failed.
        /// </summary>
        private EventHandler _connectionCompleted;
        public event EventHandler ConnectionCompleted
        {
            add
            {
                EventHandler _event_connectionCompleted;
                EventHandler tmpEvent_connectionCompleted = _connectionCompleted;
                // Lock-free add: the combined delegate is stored only if _connectionCompleted
                // still equals the snapshot. If another thread changed it meanwhile,
                // CompareExchange returns the newer value and the loop retries with that value.
                do
                {
                    _event_connectionCompleted = tmpEvent_connectionCompleted;
                    EventHandler _event_connectionCompleted1 = (EventHandler)Delegate.Combine(_event_connectionCompleted, value);
                    tmpEvent_connectionCompleted = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _connectionCompleted, _event_connectionCompleted1, _event_connectionCompleted);
                }
                while (tmpEvent_connectionCompleted != _event_connectionCompleted);
            }
            remove
            {
                EventHandler _event_connectionCompleted;
                EventHandler tmpEvent_connectionCompleted = _connectionCompleted;
                // Same compare-and-swap loop using Delegate.Remove; removing a handler that was
                // never added leaves the list as it was.
                do
                {
                    _event_connectionCompleted = tmpEvent_connectionCompleted;
                    EventHandler _event_connectionCompleted1 = (EventHandler)Delegate.Remove(_event_connectionCompleted, value);
                    tmpEvent_connectionCompleted = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _connectionCompleted, _event_connectionCompleted1, _event_connectionCompleted);
                }
                while (tmpEvent_connectionCompleted != _event_connectionCompleted);
            }
        }
        #endregion

        #region Properties

        private bool m_isOffice;
        public bool IsOfficeAddIn
        {
            get { return m_isOffice; }
            set
            {
                m_isOffice = value;
                NotifyPropertyChanged("IsOfficeAddIn");
            }
        }

        /// <summary>
        /// Title of the host to preselect, set only by the first constructor pair; null means no
        /// preselection by title.
        /// </summary>
        private readonly string m_hostToConnect;

        /// <summary>
        /// When false, OnInitialized disables the host combo and hides the button that edits hosts.
        /// </summary>
        private readonly bool m_allowDifferentHost;

        private HostDescription m_selectedHost;

        private bool m_connectionSucceeded;

        private string m_errorMessage;

        private HostDescription[] m_allHosts;

        private bool m_isConnecting;

        private bool m_autoConnect;

        /// <summary>
        /// Set only by the single-host constructor; it tells OnInitialized to skip the title lookup
        /// because AllHosts then holds just that host.
        /// </summary>
        private bool m_HostNotInList = false;

        private HostDescription _originalHost;

        public bool IsConnecting
        {
            get
            {
                return m_isConnecting;
            }
            set
            {
                m_isConnecting = value;
                NotifyPropertyChanged("IsConnecting");
            }
        }

        public string CurrentWindowsUser
        {
            get
            {
                string userName = BoardContext.Current.CurrentWindowsUser;
                // A null or empty Windows user gives fallback text; otherwise the domain part is
                // removed before display.
                if (userName == null || userName == string.Empty) return "[Windows user not available]";
                return Utils.RemoveDomain(userName);
            }
        }

        public HostDescription[] AllHosts
        {
            get
            {
                return m_allHosts;
            }
            set
            {
                // Stores the result of Cloner.Clone rather than the array passed in, so Connect
                // writes credentials back to ClientSettings.Default.Hosts by matching titles.
                m_allHosts = Cloner.Clone(value);
                NotifyPropertyChanged("AllHosts");
            }
        }

        public HostDescription SelectedHost
        {
            get
            {
                // Lazy choice that runs only while nothing is selected and the list is non-empty.
                // When connected, it picks the entry whose title, base port and host match the
                // context's current host and marks it connected; when not connected, it picks the
                // first IsDefault entry. For example, with hosts A and B where B is the default
                // and nothing is connected, B is chosen.
                if (m_selectedHost == null && this.AllHosts != null && this.AllHosts.Length > 0)
                {
                    if (BoardContext.Current.IsConnected)
                    {
                        m_selectedHost = this.AllHosts.FirstOrDefault(h => h.Title == BoardContext.Current.SelectedHost.Title && h.BasePort == BoardContext.Current.SelectedHost.BasePort && h.Host == BoardContext.Current.SelectedHost.Host);
                        if (m_selectedHost != null)
                            m_selectedHost.IsConnected = true;
                    }
                    else
                    {
                        foreach (var host in this.AllHosts)
                        {
                            if (host.IsDefault)
                            {
                                m_selectedHost = host;
                                break;
                            }
                        }
                    }
                    // Also reached when connected but no entry matches the current host; the next
                    // fallback is the title stored as LastHost, and the last is a clone of the
                    // first entry.
                    if (m_selectedHost == null)
                    {
                        if (!string.IsNullOrEmpty(ClientSettings.Default.LastHost))
                        {
                            foreach (HostDescription host in this.AllHosts)
                            {
                                if (host.Title == ClientSettings.Default.LastHost)
                                {
                                    m_selectedHost = host;
                                    break;
                                }
                            }
                        }
                    }
                    if (m_selectedHost == null)
                        m_selectedHost = Cloner.Clone(AllHosts[0]);

                }

                return m_selectedHost;
            }
            set
            {
                // Before switching, a password typed for the outgoing host is stored on it. This
                // is skipped when the box still holds the placeholder (the saved password is
                // untouched) or when the control is hidden.
                if (m_selectedHost != null && this.PasswordTextBox != null)
                {
                    if (this.PasswordTextBox.Password != PWD_PLACEHOLDER && IsVisible)
                        m_selectedHost.SetPassword(this.PasswordTextBox.Password);
                }
                m_selectedHost = value;           
                NotifyPropertyChanged("SelectedHost");
                // Refreshes the password box for the new host, leaving it empty, blank or showing
                // the placeholder.
                updatePasswordBox();
            }
        }

        public bool ConnectionSucceeded
        {
            get
            {
                return m_connectionSucceeded;
            }
            set
            {
                m_connectionSucceeded = value;
                NotifyPropertyChanged("ConnectionSucceeded");
            }
        }

        public string ErrorMessage
        {
            get
            {
                // Null or empty passes through unchanged, so no prefix appears when there is no
                // error; otherwise a localized prefix is added, e.g. "timeout" becomes "Connection
                // failed: timeout".
                return string.IsNullOrEmpty(m_errorMessage) ? m_errorMessage : Localize.Me("Connection failed: ") + m_errorMessage;
            }
            set
            {
                m_errorMessage = value;
                NotifyPropertyChanged("ErrorMessage");
            }
        }

        #endregion
        public BoardLogin(string hostToConnect, bool allowDifferentHost) : this(hostToConnect, allowDifferentHost, false) { }
        /// <summary>
        /// Sentinel shown in the password box when the host has saved encrypted user data. The box
        /// is compared against it so that the sentinel is never written over the real saved
        /// password.
        /// </summary>
        string PWD_PLACEHOLDER = "lab12lab34";

        public BoardLogin(string hostToConnect, bool allowDifferentHost, bool autoConnect)
        {
            // Only the settings list is loaded here; choosing a host by title waits for
            // OnInitialized, when the controls exist.
            this.AllHosts = ClientSettings.Default.Hosts;
            m_autoConnect = autoConnect;
            m_allowDifferentHost = allowDifferentHost;
            m_hostToConnect = hostToConnect;
            this.InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The setter runs twice here: the pending password save first targets the previously
            // selected host, then the temporary empty instance, and only then is the matched host
            // selected. If no title matches, the lazy rules in the SelectedHost getter apply.
            if (m_hostToConnect != null && !m_HostNotInList)
            {
                foreach (var host in this.AllHosts)
                {
                    if (host.Title == m_hostToConnect)
                    {
                        this.SelectedHost = new HostDescription();
                        this.SelectedHost = host;
                        break;
                    }
                }
            }
            if (!m_allowDifferentHost)
            {
                // Locks the panel to the given host.
                this.HostCombo.IsEnabled = false;
                this.EditHostsButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            updatePasswordBox();
            // Runs after the controls are built and the password box is filled; Connect() is
            // asynchronous except for SAML hosts.
            if (m_autoConnect)
                this.Connect();
        }
        public BoardLogin(HostDescription hostToConnect) : this(false, hostToConnect) { }
        /// <summary>
        /// Single-host variant. SelectedHost is set before InitializeComponent, while
        /// PasswordTextBox is still null, so the setter's password save and updatePasswordBox do
        /// nothing yet; OnInitialized refreshes the box later.
        /// </summary>
        public BoardLogin(bool autoConnect, HostDescription hostToConnect)
        {
            m_autoConnect = autoConnect;
            this.AllHosts = new HostDescription[] { hostToConnect };
            this.SelectedHost = hostToConnect;
            m_allowDifferentHost = false;
            m_HostNotInList = true;
            this.InitializeComponent();
        }

        #region IBoardBaseWindow Members

        /// <summary>
        /// Cancel is the closing button reported to the host window; OnConnectCompleted raises its
        /// Click after a successful connection.
        /// </summary>
        public Button[] GetClosingButtons()
        {
            return new Button[] { this.ButtonCancel };
        }

        #endregion


        /// <summary>
        /// Returns false only when no host is selected, after setting a message. A local
        /// (non-remote) host with a blank username gets Anonymous credentials with password saving
        /// turned off.
        /// </summary>
        private bool PrepareConnect()
        {
            if (this.SelectedHost == null)
            {
                this.ErrorMessage = "Please select an host.";
                return false;
            }
            if (!this.SelectedHost.IsRemoteHost && string.IsNullOrEmpty(this.SelectedHost.Username))
            {
                this.SelectedHost.Username = "Anonymous";
                this.SelectedHost.SetPassword("Anonymous");
                this.SelectedHost.SavePassword = false;
            }
            return true;
        }   

        public void Connect()
        {
            this.Connect(true);
        }

        public void Connect(bool asynch)
        {
            // Clears the error, sets the busy flag and shows the wait cursor. Every early exit
            // below goes through ConnectionAborted, so this state is undone and
            // ConnectionCompleted still fires.
            this.ErrorMessage = null;
            this.IsConnecting = true;
            MouseManager.SetWait();
            if (SelectedHost == null) { ConnectionAborted(); return; }

            // An existing connection is closed first; if the context still reports connected
            // afterwards, the attempt is abandoned.
            if (BoardContext.Current.IsConnected && !this.Disconnect())
            {
                ConnectionAborted();
                return;
            }

            // copy the credentials of the selected host into the stored settings
            var host = ClientSettings.Default.Hosts.FirstOrDefault(h => h.Title == SelectedHost.Title);
            // Matched by title in the stored settings; a host with no matching title, such as one
            // passed straight to the single-host constructor, writes nothing back.
            if (host != null)
            {
                host.EncUserData = SelectedHost.EncUserData;
                host.ProvidesPassword = SelectedHost.ProvidesPassword;
                host.SavePassword = SelectedHost.SavePassword;
                host.Username = SelectedHost.Username;
                // A password typed but not to be kept is dropped from the stored settings, while
                // the selected host keeps it for this connection.
                if (!SelectedHost.SavePassword && SelectedHost.ProvidesPassword)
                {
                    host.EncUserData = null;
                }
            }            
            
            // Saved before connecting, so the SelectedHost getter's LastHost fallback sees this
            // title next time even if the connection fails. Non-remote hosts switch the context to
            // UseLocalDll.
            ClientSettings.Default.LastHost = this.SelectedHost.Title;
            ClientSettings.Default.Save(true);
            BoardContext.Current.UseLocalDll = !this.SelectedHost.IsRemoteHost;

            // SAML always runs inline because DoConnect then opens a modal WPF window, which needs
            // an STA thread that a BackgroundWorker's pool thread is not.
            if (asynch && !SelectedHost.UseSAML)
            {
                #region Connect asynchronously
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(DoConnect);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnConnectCompleted);
                // DoConnect runs on a pool thread, and any exception it throws arrives as e.Error.
                // OnConnectCompleted is raised through the synchronization context captured here,
                // which is the UI thread when Connect is called from the UI.
                bw.RunWorkerAsync();
                #endregion
            }
            else
            {
                #region Connect synchronously
                // Mirrors the BackgroundWorker contract: exceptions are caught and passed as Error
                // into the same OnConnectCompleted, so both paths share one result handler.
                DoWorkEventArgs e = new DoWorkEventArgs(null);
                Exception error = null;
                try
                {
                    DoConnect(this, e);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                RunWorkerCompletedEventArgs ev = new RunWorkerCompletedEventArgs(e.Result, error, false);
                OnConnectCompleted(this, ev);
                #endregion
            }

        }

        #region SAML logic SYNC

        /// <summary>
        /// Shows the identity provider login in an 800 by 600 modal window, blocks until it closes,
        /// and returns the control's SAMLResponse at that point.
        /// </summary>
        private string SendSAMLRequestToIDP(SAMLAuthenticationRequest samlReq)
        {
            var ctrl = new BoardSAMLLogin(samlReq);

            var modal = new BoardModalWindow(ctrl, new Button[] { ctrl.closeBtn });

            modal.ShowDialog(800, 600, false);

            return ctrl.SAMLResponse;
        }

        /// <summary>
        /// Work shared by both paths, with its result read back as a ConnectResponse in
        /// OnConnectCompleted. For SAML hosts, the validated token becomes the context claim, and
        /// any validation failure is rethrown as a BoardClientException with a localized message,
        /// dropping the original exception. Non-SAML hosts clear any earlier claim.
        /// </summary>
        private void DoConnect(object sender, DoWorkEventArgs e)
        {
            if (this.SelectedHost.UseSAML)
            {
                //perform actual work
                SAMLAuthenticationRequest samlReq = BoardServerInterface.BoardServerInterface.GetSAMLAuthRequest(this.SelectedHost);

                var samlResponse = SendSAMLRequestToIDP(samlReq);

                try
                {
                    BoardContext.Current.Claim = new SAMLEncryptedUserNameClaim
                    {
                        Token = BoardServerInterface.BoardServerInterface.ValidateSAMLResponse(samlResponse)
                    };
                }
                catch
                {
                    throw new BoardClientException(Localize.Me("Unable to validate SAML response"));
                }
            }
            else
            {
                BoardContext.Current.Claim = null;
            }

            e.Result = BoardServerInterface.BoardServerInterface.Connect(IsOfficeAddIn, this.SelectedHost);
        }
        
        /// <summary>
        /// Splits the instance's "host:port" string, e.g. "srv:9700" gives Host "srv" and BasePort
        /// 9700. A string without a colon makes spltUrl[1] throw, and a non-numeric port makes
        /// Int32.Parse throw. Returns true when maintenance is only scheduled (after showing the
        /// notice) or absent, and false while maintenance is under way.
        /// </summary>
        private static bool AssignServerAddress(InstanceModel instance, HostDescription ClonedSelectedHost)
        {
            string boardEngUrl = instance.BEngUrl;
            string[] spltUrl = boardEngUrl.Split(new char[] { ':' });
            ClonedSelectedHost.Host = spltUrl[0];
            ClonedSelectedHost.BasePort = Int32.Parse(spltUrl[1]);

            if (instance.MaintenanceScheduledInFuture())
            {
                BoardMessageBox.Show(instance.MaintenanceScheduledInFutureMessage());
                return true;
            }
            else if (instance.IsInMaintenancePhase())
            {
                BoardMessageBox.Show(instance.IsInMaintenancePhaseMessage());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns on SSL and SAML for the cloned host, takes the username from the current claim and
        /// sets a fixed password with ProvidesPassword off. BoardContext.Current.Claim must already
        /// be set, or GetUserName is called on null.
        /// </summary>
        private void PerformCloudConnect(DoWorkEventArgs e, HostDescription ClonedSelectedHost)
        {
            ClonedSelectedHost.UseSSL = true;
            ClonedSelectedHost.UseSAML = true;
            ClonedSelectedHost.SetPassword("BoardCloudPassord");
            ClonedSelectedHost.ProvidesPassword = false;
            ClonedSelectedHost.Username = BoardContext.Current.Claim.GetUserName();
            e.Result = BoardServerInterface.BoardServerInterface.Connect(IsOfficeAddIn, ClonedSelectedHost);
        }
        #endregion

        private void OnConnectCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // Walks the exception and its inner exceptions, so an incompatible-client error is
                // found even when wrapped. The download offer needs an updater path from startup,
                // a selected host and a main window.
                for (Exception ex = e.Error; ex != null; ex = ex.InnerException)
                {
                    if (ex is ClientNotCompatibleException && BoardContext.Current.StartupParameters.UpdaterPath != null)
                    {
                        // offer automatic download from the server
                        if (BoardContext.Current.SelectedHost != null && BoardContext.Current.MainWindow != null)
                            if (BoardMessageBox.Show(ex.Message + Localize.Me("\r\n\r\nDo you want to download a compatible client from this server?"), Localize.Me("Client not compatible"), MessageBoxButton.YesNo, false) == MessageBoxResult.Yes)
                            {
                                var newArgs = new StringBuilder();
                                if (BoardContext.Current.StartupParameters.OriginalArgs != null)
                                {
                                    // Rebuilds the command line for the restart: each argument is
                                    // quoted and "/updaterpath" plus the value after it are
                                    // dropped, but a space is still appended for every index after
                                    // the first. For example, [a, /updaterpath, u.exe, b] gives
                                    // "a", then three spaces, then "b", each in quotes.
                                    bool skipNextArg = false;
                                    for (int i = 0; i < BoardContext.Current.StartupParameters.OriginalArgs.Length; i++)
                                    {
                                        if (i != 0) newArgs.Append(" ");

                                        if (BoardContext.Current.StartupParameters.OriginalArgs[i] == "/updaterpath")
                                            skipNextArg = true;
                                        else if (skipNextArg)
                                            skipNextArg = false;
                                        else
                                        {
                                            newArgs.Append("\"");
                                            newArgs.Append(BoardContext.Current.StartupParameters.OriginalArgs[i]);
                                            newArgs.Append("\"");
                                        }
                                    }
                                }

                                // Prepare the updater configuration
                                var updaterSettings = UpdaterSettings.Load();
                                // The updater gets the server's version and address; its port is
                                // BasePort + 10, so 9700 becomes 9710.
                                updaterSettings.RequestedVersion = ((ClientNotCompatibleException)ex).ServerVersion;
                                updaterSettings.Host = BoardContext.Current.SelectedHost.Host;
                                updaterSettings.Port = BoardContext.Current.SelectedHost.BasePort + 10;
                                updaterSettings.Save(true);
                                ClientSettings.Default.UpdaterHostTitle = BoardContext.Current.SelectedHost.Title;
                                ClientSettings.Default.Save(true);

                                // Close this application
                                BoardContext.Current.StartupParameters.Unattended = false;
                                // The workspace is closed and any live connection torn down before
                                // the updater starts; the process then exits with its current
                                // ExitCode.
                                WorkspaceCommands.CloseCapsule.Execute(null, BoardContext.Current.MainWindow);
                                if (BoardContext.Current.IsConnected)
                                {
                                    BoardMailboxChecker.Current.Stop();
                                    LockManager.Current.ForceStop();
                                    BoardServerInterface.BoardServerInterface.Disconnect();
                                }

                                // Start the updater to overwrite the source path
                                ProcessStartInfo psi = new ProcessStartInfo
                                {
                                    FileName = BoardContext.Current.StartupParameters.UpdaterPath,
                                    UseShellExecute = true,
                                    WorkingDirectory = Path.GetDirectoryName(BoardContext.Current.StartupParameters.UpdaterPath)
                                };
                                if (newArgs.Length > 0) psi.Arguments = newArgs.ToString();
                                Process.Start(psi);

                                Environment.Exit(Environment.ExitCode);
                            }


                    }
                }                

                // Shows only the outermost exception's message, and clears the claim so a later
                // attempt does not reuse a SAML token.
                ErrorMessage = e.Error.Message;
                BoardContext.Current.Claim = null;
                ConnectionFinished();
                return;
            }

            // Success needs both a ConnectResponse and a non-null database list; each failure sets
            // its own message and still ends through ConnectionFinished.
            ConnectResponse response = e.Result as ConnectResponse;
            if (response == null)
            {
                ErrorMessage = "Cannot connect to this server.";
                ConnectionFinished();
                return;
            }
            if (response.AvailableDatabases == null)
            {
                ErrorMessage = "Invalid server connection answer";
                ConnectionFinished();
                return;
            }

            // The server's timeout is in minutes, e.g. 30 becomes a 30-minute TimeSpan.
            ClientSettings.Default.OperationTimeout = TimeSpan.FromMinutes(response.OperationTimeout);
            
            // As an Office add-in, or without a main window, neither the mailbox checker nor the
            // notification is started.
            if (!IsOfficeAddIn && BoardContext.Current.MainWindow != null)
            {
                // start mailbox checker thread now because the connection has succeeded
                BoardMailboxChecker.Current.Start();
                WorkspaceCommands.ShowNotification.Execute(new
                    Notification(string.Format(Localize.Me("Connected to {0}."), BoardContext.Current.SelectedHost.Title), false),
                        BoardContext.Current.MainWindow.FindName("Workspace") as IInputElement);
            }

            // mark the host as connected
            BoardContext.Current.SelectedHost.IsConnected = true;
            this.ConnectionSucceeded = true;
            ConnectionFinished();
            // Raises Click on the closing button reported by GetClosingButtons, which lets the
            // hosting window close the panel; ButtonCancel_Click itself does nothing.
            this.ButtonCancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Common tail of every attempt. Subscribers to ConnectionCompleted read
        /// ConnectionSucceeded and ErrorMessage to tell success from failure.
        /// </summary>
        private void ConnectionFinished()
        {
            this.IsConnecting = false;
            MouseManager.SetToNull();
            if (_connectionCompleted != null)
                this._connectionCompleted(this, new EventArgs());
        }

        /// <summary>
        /// Used for exits before any connection work starts.
        /// </summary>
        private void ConnectionAborted()
        {
            _originalHost = null;
            ConnectionFinished();
        }

        /// <summary>
        /// Closes the current connection.
        /// </summary>

        private bool Disconnect()
        {
            // notify the disconnection to the mailboxchecker
            if (!IsOfficeAddIn && BoardContext.Current.MainWindow != null)
                WorkspaceCommands.Disconnect.Execute(null, BoardContext.Current.MainWindow.FindName("Workspace") as IInputElement);
            // Relies on the Disconnect command closing the connection synchronously. As an Office
            // add-in, or with no main window, nothing is executed, so this returns false and
            // Connect aborts.
            return !BoardContext.Current.IsConnected;
        }

        private void updatePasswordBox()
        {
            // Before InitializeComponent, the controls do not exist yet.
            if (PasswordTextBox == null) return;

            // A host that does not keep its password always shows an empty box.
            if (SelectedHost == null || !SelectedHost.SavePassword)
            {
                this.PasswordTextBox.Password = null;
                return;
            }

            if (SelectedHost.EncUserData == null || SelectedHost.EncUserData.Length == 0)
            {
                this.PasswordTextBox.Password = string.Empty;
            }
            else
            {
                // Every call that reaches this point adds another subscription, and the handler
                // removes one subscription each time it fires.
                this.PasswordTextBox.Password = PWD_PLACEHOLDER;

                // the placeholder password is cleared as soon as the username changes
                this.UsernameTextBox.TextChanged += UsernameTextBox_OnTextChanged;
            }
        }

        private void Username_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The first click on the username switches the host from Windows credentials to
            // user-supplied ones; later clicks do nothing.
            if (this.SelectedHost == null || this.SelectedHost.ProvidesPassword)
                return;
            // the user is about to save a user-defined credentials, let him/her specify username and password. Else, the credentials will be read from Windows.
            this.SelectedHost.ProvidesPassword = true;
            if (this.UsernameTextBox != null)
                this.UsernameTextBox.Focus();
        }


        private void ButtonHosts_Click(object sender, RoutedEventArgs e)
        {
            HostsDialogWindow hostsWindow = new HostsDialogWindow();
            BoardModalWindow modal = new BoardModalWindow(hostsWindow, new Button[] { hostsWindow.OkButton, hostsWindow.CancelButton });
            // Pressing OK in the hosts dialog reloads the list from the settings.
            hostsWindow.ButtonOk.Click += new RoutedEventHandler(ButtonHostsOk_Click);
            modal.ShowDialog(700, 600, true);
        }
        private void ButtonHostsOk_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the edited hosts and selects the default one. If no host is marked default,
            // the current selection is left unchanged.
            this.AllHosts = ClientSettings.Default.Hosts;
            if (AllHosts != null)
            {
                foreach (var host in this.AllHosts)
                {
                    if (host.IsDefault)
                    {
                        this.SelectedHost = host;
                        return;
                    }
                }
            }
        }
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // let's make sure no change to password is lost
            if (this.SelectedHost != null && this.PasswordTextBox.Password != PWD_PLACEHOLDER)
                this.SelectedHost.SetPassword(this.PasswordTextBox.Password);

            // Saved before PrepareConnect, so Anonymous credentials filled in there reach the
            // settings only through Connect's own save.
            ClientSettings.Default.Save(true);

            if (!this.PrepareConnect())
                return;
            this.Connect();
        
        }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // nothing to do
        }

        public void Dispose()
        {
            // Clears bindings on the panel and both credential boxes.
            BindingOperations.ClearAllBindings(this);
            BindingOperations.ClearAllBindings(this.UsernameTextBox);
            BindingOperations.ClearAllBindings(this.PasswordTextBox);
        }

        private void CheckBoxSavePwd_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Acts only when the box becomes checked; unchecking leaves the fields as they are.
        /// </summary>
        private void chkWinUser_Click(object sender, RoutedEventArgs e)
        {
            // clear user + pwd fields and disable "save password" checkbox if enabling "connect with windows user
            if (this.chkWinUser.IsChecked != null)
            {
                if (this.chkWinUser.IsChecked.Value)
                {
                    if (this.UsernameTextBox != null)
                        this.UsernameTextBox.Text = "";

                    if (this.PasswordTextBox != null)
                        this.PasswordTextBox.Password = "";

                    if (this.savePasswordCheck != null)
                        this.savePasswordCheck.IsChecked = false;
                    
                 }
            }

        }

        private void UsernameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Unsubscribes first, so each subscription clears the placeholder at most once.
            this.UsernameTextBox.TextChanged -= UsernameTextBox_OnTextChanged;

            //i.e.: remove and clear placeholder password
            if (this.PasswordTextBox.Password == PWD_PLACEHOLDER)
                this.PasswordTextBox.Password = string.Empty;
        }

        private void savePasswordCheck_Click(object sender, RoutedEventArgs e)
        {
            // do not show info bar if autoconnect was enabled
            if (this.SavePwdWarning == null || m_autoConnect ) return;

            if (this.savePasswordCheck.IsChecked.Value)
            {
                Storyboard sb;
                // Any failure finding or running the storyboard is ignored, and the warning may
                // stay visible. Each check adds another Completed handler that hides the warning
                // when the animation ends.
                try
                {
                    sb = (Storyboard)this.FindResource("ShowWarning");

                    //Show the warning first 
                    this.SavePwdWarning.Visibility = System.Windows.Visibility.Visible;
                    sb.Completed += (sndr, erg) =>
                    {
                        //After the animation finishes, hide the warning
                        this.SavePwdWarning.Visibility = System.Windows.Visibility.Collapsed;
                    };
                    //Begin fading process of the warning
                    sb.Begin(this.SavePwdWarning);
                }
                catch
                {
                }
            }
        }
    }
}
