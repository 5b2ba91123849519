/*
 * Holds the editable fields of a Salesforce connection for the login form, and each setter raises
 * a property change so bound controls refresh. ManageConnection loads the fields from a
 * SalesforceConnection. SaveConnection builds a new wrapper from them, sends it in an
 * ApplyConnectionRequestedMessage and makes it the current connection. AreConnectionChanges
 * compares the fields with the current connection. Requests for other adapters, and connections of
 * other types, are ignored.
 */
using System.Collections.ObjectModel;
using TelriVio.Adapters;
using GalaSoft.MvvmLight.Messaging;
using BoardSharedStructures;
using BoardSharedStructures.BoardConnector.Services;
using BoardSharedStructures.Salesforce;
using BoardUtilities;

namespace TelriVio.Salesforce.ViewModel
{
    public class LoginViewModel : ConnectionViewCommand
    {
        private string _connectionName;
        private string _username;
        private string _password;
        private string _securityToken;
        private string _description;
        private int _connectionTimeout;

        private readonly SalesforceService _salesforceService;

        public string ConnectionName
        {
            get { return _connectionName; }
            set
            {
                _connectionName = value;
                RaisePropertyChanged(() => ConnectionName);
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                RaisePropertyChanged(() => Username);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public string SecurityToken
        {
            get { return _securityToken; }
            set
            {
                _securityToken = value;
                RaisePropertyChanged(() => SecurityToken);
            }
        }

        public int ConnectionTimeout
        {
            get { return _connectionTimeout; }
            set
            {
                _connectionTimeout = value;
                RaisePropertyChanged(() => ConnectionTimeout);
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        public LoginViewModel(SalesforceService service, ObservableCollection<BoardConnectorConnectionWrapper> connections, BoardConnectorAdapter adapter, string dbName, BoardConnectorConnectionWrapper selectedConnection)
            : base(adapter, dbName, selectedConnection)
        {
            _salesforceService = service;
            // A null collection is replaced by an empty one, so later code never meets a null
            // Connections.
            Connections = connections ?? new ObservableCollection<BoardConnectorConnectionWrapper>();
        }

        protected override void SaveConnection(SaveConnectionRequestedMessage message)
        {
            // Only save requests whose adapter is a SalesforceAdapter are handled. Any other
            // request returns with nothing changed.
            if (!(message.Adapter is SalesforceAdapter))
            {
                return;
            }
            // A null or empty name shows a message and stops the save before any message is sent.
            if (string.IsNullOrEmpty(ConnectionName))
            {
                BoardMessageBox.Show("Connection name is mandatory.\n\nPlease insert a connection name.",
                    "OData Connection");
                return;
            }
            var connectionWrapper = new BoardConnectorConnectionWrapper();
            connectionWrapper.Queries = new ObservableCollection<BoardConnectorQueryWrapper>();
            bool isNewConnection = false;
            // A save counts as new when there is no current connection or its name is empty, for
            // example when a blank form is saved for the first time.
            if (CurrentConnection == null || CurrentConnection.Connection.ConnectionName == "")
            {
                isNewConnection = true;
            }
            connectionWrapper.Connection = new SalesforceConnection(ConnectionName)
            {
                Description = Description,
                ConnectionTimeout = ConnectionTimeout,
                Password = Password,
                SecurityToken = SecurityToken,
                Username = Username
            };
            // The previous wrapper (null when there is none) is sent together with its replacement
            // and the new-connection flag.
            MessengerInstance.Send(new ApplyConnectionRequestedMessage
            {
                OriginalConnectionWrapper = CurrentConnection,
                NewConnectionWrapper = connectionWrapper,
                IsNewConnection = isNewConnection
            });
            // The current connection is replaced only after sending, so later change checks
            // compare against the values just saved.
            CurrentConnection = connectionWrapper;
        }

        /// <summary>
        /// Each field comparison is OR-ed into the result, so any single difference returns true.
        /// CurrentConnection must be non-null and must hold a SalesforceConnection, otherwise the
        /// cast throws.
        /// </summary>
        public override bool AreConnectionChanges()
        {
            var result = false;

            result |= CurrentConnection.Connection.ConnectionName != ConnectionName;
            result |= CurrentConnection.Connection.Description != Description;
            result |= !(((SalesforceConnection) CurrentConnection.Connection).ConnectionTimeout == ConnectionTimeout);
            // A password difference counts only when the stored password is non-empty. For
            // example, a stored "" with a typed "abc" adds false here.
            result |= ((((SalesforceConnection) CurrentConnection.Connection).Password != Password) && (!string.IsNullOrEmpty(((SalesforceConnection) CurrentConnection.Connection).Password)));
            result |= ((SalesforceConnection)CurrentConnection.Connection).SecurityToken != SecurityToken;
            result |= ((SalesforceConnection)CurrentConnection.Connection).Username != Username;

            return result;
        }

        /// <summary>
        /// Manage the connection from the wrapper
        /// </summary>
        /// <param name="message"></param>
        protected override void ManageConnection(ManageCurrentConnectionCommand message)
        {
            // A connection that is not a SalesforceConnection returns early and leaves the form
            // fields as they were.
            var sfConnection = message.CurrentConnection as SalesforceConnection;
            if (sfConnection == null)
            {
                return;
            }
            // Each assignment goes through its property setter, so every bound control is notified
            // of the loaded value.
            Username = sfConnection.Username;
            Password = sfConnection.Password;
            ConnectionName = sfConnection.ConnectionName;
            ConnectionTimeout = sfConnection.ConnectionTimeout;
            SecurityToken = sfConnection.SecurityToken;
            Description = sfConnection.Description;
        }
    }
}
