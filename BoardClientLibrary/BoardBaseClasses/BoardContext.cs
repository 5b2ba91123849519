using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using BoardClientLibrary;
using BoardSAMLUtils;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardBaseClasses
{
    /// <summary>
    /// The state of the running client that every part of it shares: the main window, the
    /// connection and what the connected user may use.
    /// </summary>
    public class BoardContext : INotifyPropertyChanged
    {
        public static BoardContext Current { get; } = new BoardContext();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public Window MainWindow { get; set; }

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
