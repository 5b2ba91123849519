/*
 * Edits an OData connection in a dialog. ManageConnection copies a stored ODataConnection into the
 * bindable properties, and the user edits them. SaveConnection then checks the name and URL,
 * builds a new wrapper and announces it through the messenger rather than storing it itself.
 * AreConnectionChanges compares the edited properties with CurrentConnection, so CurrentConnection
 * must hold an ODataConnection when it is called. Each property setter raises PropertyChanged for
 * itself only.
 */
using BoardSharedStructures;
using BoardSharedStructures.BoardConnector.Services;
using BoardSharedStructures.Odata;
using TelriVio.Adapters;
using BoardUtilities;
using System.Collections.ObjectModel;

namespace TelriVio.Odata.ViewModel
{
    public class LoginViewModel : ConnectionViewCommand
    {
        private readonly ODataService _odataService;
        private string _connectionName;
        private string _url;
        private string _username;
        private string _password;
        private string _description;
        private int _connectionTimeout;

        public LoginViewModel(ODataService service, ObservableCollection<BoardConnectorConnectionWrapper> connections,
            BoardConnectorAdapter adapter, string dbName, BoardConnectorConnectionWrapper selectedConnection)
            : base(adapter, dbName, selectedConnection)
        {
            _odataService = service;

            // A null connections argument is replaced with an empty collection, so Connections is
            // never null after construction.
            if (connections != null)
            {
                Connections = connections;
            }
            else
            {
                Connections = new ObservableCollection<BoardConnectorConnectionWrapper>();
            }
        }

        #region === Properties ===

        public string ConnectionName
        {
            get => _connectionName;
            set
            {
                _connectionName = value;
                RaisePropertyChanged(() => ConnectionName);
            }
        }

        public string Url
        {
            get => _url;
            set
            {
                _url = value;
                RaisePropertyChanged(() => Url);
            }
        }

        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                RaisePropertyChanged(() => Username);
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public int ConnectionTimeout
        {
            get => _connectionTimeout;
            set
            {
                _connectionTimeout = value;
                RaisePropertyChanged(() => ConnectionTimeout);
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        #endregion

        #region === Methods ===
        /// <summary>
        /// Only messages from an ODataAdapter are handled, and any other adapter's save request is
        /// ignored here. The checks run before anything is built, so a missing name or URL shows a
        /// box and sends nothing.
        /// </summary>
        protected override void SaveConnection(SaveConnectionRequestedMessage message)
        {
            if (message.Adapter is ODataAdapter)
            {

                if (string.IsNullOrEmpty(ConnectionName))
                {
                    BoardMessageBox.Show("Connection name is mandatory.\n\nPlease insert a connection name.",
                        "OData Connection");
                    return;
                }
                if (string.IsNullOrEmpty(Url))
                {
                    BoardMessageBox.Show("URL field is mandatory.\n\nPlease insert a connection name.",
                        "OData Connection");
                    return;
                }

                // A fresh wrapper with an empty Queries collection is built every time. The edited
                // values never change CurrentConnection, which travels alongside as
                // OriginalConnectionWrapper.
                var connectionWrapper = new BoardConnectorConnectionWrapper
                {
                    Queries = new ObservableCollection<BoardConnectorQueryWrapper>()
                };

                var isNewConnection = false;
                // The connection is new when there is no current connection or its name is the
                // empty string; a null name does not count as new.
                if (CurrentConnection == null || CurrentConnection.Connection.ConnectionName == "")
                {
                    isNewConnection = true;
                }

                connectionWrapper.Connection = new ODataConnection(ConnectionName)
                {
                    Description = Description,
                    ConnectionTimeout = ConnectionTimeout,
                    Password = Password,
                    Url = Url,
                    Username = Username
                };

                MessengerInstance.Send(new ApplyConnectionRequestedMessage
                {
                    OriginalConnectionWrapper = CurrentConnection,//if it's creating connection will be probably null 
                    NewConnectionWrapper = connectionWrapper, //the new connection 
                    IsNewConnection = isNewConnection //if it's a new connetion, so it needs to be added
                });
            }
        }

        /// <summary>
        /// ORs one comparison per field, so any single difference makes the result true. Every cast
        /// assumes CurrentConnection holds an ODataConnection and throws InvalidCastException
        /// otherwise.
        /// </summary>
        public override bool AreConnectionChanges()
        {
            var hasConnectionChanges = false;
            hasConnectionChanges |= CurrentConnection.Connection.ConnectionName != ConnectionName;
            hasConnectionChanges |= CurrentConnection.Connection.Description != Description;
            hasConnectionChanges |=
                ((ODataConnection)CurrentConnection.Connection).ConnectionTimeout != ConnectionTimeout;
            // The password counts only when the stored one is non-empty: a stored "" with an
            // edited "x" gives false, while a stored "a" with an edited "b" gives true.
            hasConnectionChanges |= ((ODataConnection)CurrentConnection.Connection).Password != Password && !string.IsNullOrEmpty(((ODataConnection)CurrentConnection.Connection).Password);
            hasConnectionChanges |= ((ODataConnection)CurrentConnection.Connection).Url != Url;
            hasConnectionChanges |= ((ODataConnection)CurrentConnection.Connection).Username != Username;
            return hasConnectionChanges;
        }

        protected override void ManageConnection(ManageCurrentConnectionCommand message)
        {
            // Non-OData connections are ignored, leaving the fields as they were. Otherwise every
            // field is overwritten, and each assignment raises its own PropertyChanged.
            var connection = message.CurrentConnection as ODataConnection;
            if (connection == null)
            {
                return;
            }

            Username = connection.Username;
            Password = connection.Password;
            ConnectionName = connection.ConnectionName;
            ConnectionTimeout = connection.ConnectionTimeout;
            Url = connection.Url;
            Description = connection.Description;
        }

        #endregion
    }
}
