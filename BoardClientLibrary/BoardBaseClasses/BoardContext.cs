using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using BoardClientLibrary;
using BoardSAMLUtils;
using BoardSharedStructures;
using BoardSharedStructures.Licensing;
using BoardSharedStructures.Security;
using BoardUtilities;

namespace BoardBaseClasses
{
    /// <summary>
    /// The state of the running client that every part of it shares: the main window, the
    /// connection and what the connected user may use.
    /// </summary>
    public partial class BoardContext : INotifyPropertyChanged
    {
        public static BoardContext Current { get; } = new BoardContext();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        // Kept untyped so that the context loads where no window library is (the tests under Mono).
        private object _mainWindow;

        public Window MainWindow
        {
            get { return (Window)_mainWindow; }
            set { _mainWindow = value; }
        }

        public StartupParameters StartupParameters { get; set; } = new StartupParameters();

        /// <summary>Whether the client runs the engine in its own process (a local host) rather than on a server.</summary>
        public bool UseLocalDll { get; set; }

        public bool IsConnected
        {
            get { return BoardServerInterface.BoardServerInterface.IsConnected; }
        }

        /// <summary>The host of the current (or last attempted) connection.</summary>
        public HostDescription SelectedHost
        {
            get { return BoardServerInterface.BoardServerInterface.SelectedHost; }
        }

        /// <summary>The SAML sign-in that the next connection presents.</summary>
        public SAMLEncryptedUserNameClaim Claim
        {
            get { return BoardServerInterface.BoardServerInterface.Claim; }
            set { BoardServerInterface.BoardServerInterface.Claim = value; }
        }

        /// <summary>Whether the connected user administers the server.</summary>
        public bool IsAdministrator
        {
            get { return BoardServerInterface.BoardServerInterface.Connection != null && BoardServerInterface.BoardServerInterface.Connection.IsAdministrator; }
        }

        /// <summary>
        /// The client's licence. A key file is signed by the maker and this client cannot verify that
        /// signature, so no key file is accepted: the client runs without a licence. Setting it to null
        /// makes the client read the key file again.
        /// </summary>
        public ClientLicense ClientLicense { get; set; }

        /// <summary>Server data the client keeps once read (data dictionaries, security settings).</summary>
        protected readonly System.Collections.Generic.Dictionary<string, object> Cache = new System.Collections.Generic.Dictionary<string, object>();

        /// <summary>Forgets the server data read so far; it is read again when next needed.</summary>
        public void ClearCache()
        {
            lock (Cache)
                Cache.Clear();
        }

        /// <summary>The structure of a database, read from the server the first time it is needed.</summary>
        public DataDictionary GetDataDictionary(string databaseName)
        {
            return Cached("DD:" + databaseName, () => BoardServerInterface.BoardServerInterface.AskDataDictionary(databaseName));
        }

        public void SetDataDictionary(string databaseName, DataDictionary dataDictionary)
        {
            lock (Cache)
                Cache["DD:" + databaseName] = dataDictionary;
        }

        /// <summary>What the connected user may do on a database, read from the server the first time it is needed.</summary>
        public DbSecuritySettings GetDbSecuritySettings(string databaseName)
        {
            return Cached("SEC:" + databaseName, () => BoardServerInterface.BoardServerInterface.GetDbSecuritySettings(databaseName));
        }

        public void SetDbSecuritySettings(string databaseName, DbSecuritySettings settings)
        {
            lock (Cache)
                Cache["SEC:" + databaseName] = settings;
        }

        private T Cached<T>(string key, Func<T> read)
        {
            lock (Cache)
            {
                object value;
                if (!Cache.TryGetValue(key, out value))
                    Cache[key] = value = read();
                return (T)value;
            }
        }

        /// <summary>The selections the user made on the screens' databases.</summary>
        public ClientFilters ClientFilters { get; set; } = new ClientFilters();

        /// <summary>The dispatcher of the client's windows.</summary>
        public System.Windows.Threading.Dispatcher UIDispatcher
        {
            get { return Application.Current != null ? Application.Current.Dispatcher : System.Windows.Threading.Dispatcher.CurrentDispatcher; }
        }

        /// <summary>Set when the user cleared the sliding panel's settings: they are not saved again before the restart.</summary>
        public bool MustClearSLPSettings { get; set; }

        public string CurrentWindowsUser
        {
            get { return string.IsNullOrEmpty(Environment.UserDomainName) ? Environment.UserName : Environment.UserDomainName + "\\" + Environment.UserName; }
        }

        private ObservableCollection<string> _availableDatabases = new ObservableCollection<string>();

        /// <summary>The databases of the connected server.</summary>
        public ObservableCollection<string> AvailableDatabases
        {
            get { return _availableDatabases; }
            set { _availableDatabases = value; NotifyPropertyChanged("AvailableDatabases"); }
        }

        private ObservableCollection<MailboxMessage> _availableUserMessagesToDisplay = new ObservableCollection<MailboxMessage>();

        /// <summary>The connected user's mailbox, as the mailbox checker last read it.</summary>
        public ObservableCollection<MailboxMessage> AvailableUserMessagesToDisplay
        {
            get { return _availableUserMessagesToDisplay; }
            set { _availableUserMessagesToDisplay = value; NotifyPropertyChanged("AvailableUserMessagesToDisplay"); }
        }
    }
}
