/*
 * View model for the form that creates or edits a Yahoo connection. The form fields are properties
 * that raise change notifications. ManageConnection fills them from an existing YahooConnection,
 * and AreConnectionChanges compares them with CurrentConnection. SaveConnection builds a new
 * YahooConnection from the fields and sends it in an ApplyConnectionRequestedMessage; it does not
 * store the connection itself. Url and ConnectionTimeout are read-only, so every saved connection
 * receives the fixed URL and the timeout field's current value.
 */
using System;
using BoardSharedStructures;
using BoardSharedStructures.BoardConnector.Services;
using TelriVio.Adapters;
using System.Collections.ObjectModel;
using BoardUtilities;
using BoardSharedStructures.Yahoo;

namespace TelriVio.Yahoo.ViewModel
{
    public class LoginViewModel : ConnectionViewCommand
    {
        #region Private properties

        private readonly YahooService _yahooService;

        /// <summary>
        /// Starts as an empty string; SaveConnection treats both null and empty as a missing name.
        /// </summary>
        private string _connectionName = "";
        private string _username;
        private string _password;
        private string _description;
        private string _url = "http://query.yahooapis.com/v1/public/yql";
        /// <summary>
        /// Never assigned in this class, so it stays 0, and that is the timeout copied into each
        /// saved connection.
        /// </summary>
        private int _connectionTimeout;

        #endregion

        public LoginViewModel(YahooService service, ObservableCollection<BoardConnectorConnectionWrapper> connections, BoardConnectorAdapter adapter, string dbName, BoardConnectorConnectionWrapper selectedConnection)
            : base(adapter, dbName, selectedConnection)
        {
            _yahooService = service;
            // Uses the caller's collection when one is given and a new empty one otherwise, so
            // this constructor never leaves Connections null.
            if (connections != null)
            {
                Connections = connections;
                return;
            }

            Connections = new ObservableCollection<BoardConnectorConnectionWrapper>();
        }

        #region Public properties

        public string ConnectionName
        {
            get { return _connectionName; }
            set
            {
                _connectionName = value;
                RaisePropertyChanged(() => ConnectionName);
            }
        }

        public string Url
        {
            get { return _url; }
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

        public int ConnectionTimeout
        {
            get { return _connectionTimeout; }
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
        #endregion

        #region Public methods

        protected override void SaveConnection(SaveConnectionRequestedMessage message)
        {
            // Only save requests whose adapter is a YahooAdapter are handled; any other request
            // returns without effect.
            if (message.Adapter is YahooAdapter)
            {
                if (String.IsNullOrEmpty(ConnectionName))
                {
                    BoardMessageBox.Show("Connection name is mandatory.\n\nPlease insert a connection name.", "Yahoo Connection");
                    return;
                }

                var newConnection = new BoardConnectorConnectionWrapper();
                newConnection.Queries = new ObservableCollection<BoardConnectorQueryWrapper>();

                var isNew = false;
                // The save counts as new when no connection is being edited or when the edited one
                // has an empty name; otherwise the message also carries the original wrapper.
                if (CurrentConnection == null || CurrentConnection.Connection.ConnectionName == "")
                {
                    isNew = true;
                }

                // A fresh wrapper with an empty query list and a new connection object are built
                // on every save, including edits, and CurrentConnection itself is not modified
                // here.
                newConnection.Connection = new YahooConnection(ConnectionName)
                                               {
                                                   Description = this.Description,
                                                   ConnectionTimeout = this.ConnectionTimeout,
                                                   Password = this.Password,
                                                   Url = this.Url,
                                                   Username = this.Username                             
                                               };

                this.MessengerInstance.Send(new ApplyConnectionRequestedMessage()
                {
                    OriginalConnectionWrapper = CurrentConnection,
                    NewConnectionWrapper = newConnection,
                    IsNewConnection = isNew
                });
            }
        }

        /// <summary>
        /// Reports true if any form field differs from CurrentConnection. It expects
        /// CurrentConnection to be set and to hold a YahooConnection, because both are dereferenced
        /// and cast without checks.
        /// </summary>
        public override bool AreConnectionChanges()
        {
            var conn = false;

            conn |= CurrentConnection.Connection.ConnectionName != ConnectionName;
            conn |= CurrentConnection.Connection.Description != Description;
            // A password difference counts only when the stored password is non-empty; for
            // example, stored "" with form "abc" gives true && false, so no change is reported.
            conn |= (((YahooConnection) CurrentConnection.Connection).Password != Password && !String.IsNullOrEmpty(((YahooConnection) CurrentConnection.Connection).Password));
            conn |= (((YahooConnection) CurrentConnection.Connection).Username != Username);

            return conn;
        }

        protected override void ManageConnection(ManageCurrentConnectionCommand message)
        {
            // Connections of any other type are ignored, and the form keeps its current values.
            var yahooConnection = message.CurrentConnection as YahooConnection;
            if (yahooConnection == null)
            {
                return;
            }

            // Password is assigned before ConnectionName because the view refills its password box
            // when the name box changes, and it must find the new password already in place.
            this.Username = yahooConnection.Username;
            this.Password = yahooConnection.Password;
            this.ConnectionName = yahooConnection.ConnectionName;
            this.Description = yahooConnection.Description;
        }
        #endregion
    }
}
