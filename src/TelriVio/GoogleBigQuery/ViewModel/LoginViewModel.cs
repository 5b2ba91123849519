/*
 * Backs the Google BigQuery connection form, where each editable connection setting is a property
 * that raises PropertyChanged for the bound controls. ManageConnection fills those properties from
 * a stored connection, and AreConnectionChanges compares them with CurrentConnection.
 * SaveConnection turns them into a new connection wrapper. Saving stores nothing itself: it checks
 * the name and sends an ApplyConnectionRequestedMessage with the original and new wrappers through
 * the messenger.
 */
using System.Collections.ObjectModel;
using BoardSharedStructures;
using BoardSharedStructures.BoardConnector.Services;
using BoardSharedStructures.GoogleBigQuery;
using BoardSharedStructures.GoogleBigQuery.Model;
using TelriVio.Adapters;

namespace TelriVio.GoogleBigQuery.ViewModel
{
    public class LoginViewModel : ConnectionViewCommand
    {
        #region readonly members

        private readonly GoogleBigQueryService _bigqueryService;

        #endregion

        #region Constructor

        /// <summary>
        /// connections may be null, and an empty collection is put in its place so that Connections
        /// can always be iterated without a null check.
        /// </summary>
        public LoginViewModel(GoogleBigQueryService service, ObservableCollection<BoardConnectorConnectionWrapper> connections,
           BoardConnectorAdapter adapter, string dbName, BoardConnectorConnectionWrapper selectedConnection) : base(adapter, dbName, selectedConnection)
        {
            _bigqueryService = service;

            if (connections != null)
            {
                Connections = connections;
            }
            else
            {
                Connections = new ObservableCollection<BoardConnectorConnectionWrapper>();
            }
        }

        #endregion

        #region Properties

        private string _connectionName;
        public string ConnectionName
        {
            get
            {
                return _connectionName;
            }
            set
            {
                _connectionName = value;
                RaisePropertyChanged(() => ConnectionName);
            }
        }

        private int _connectionTimeout;
        public int ConnectionTimeout
        {
            get
            {
                return _connectionTimeout;
            }
            set
            {
                _connectionTimeout = value;
                RaisePropertyChanged(() => ConnectionTimeout);
            }
        }

        private string _description;
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        private string _certificateFilePath;
        public string CertificateFilePath
        {
            get
            {
                return _certificateFilePath;
            }
            set
            {
                _certificateFilePath = value;
                RaisePropertyChanged(() => CertificateFilePath);
            }
        }

        private string _serviceAccountEmail;
        public string ServiceAccountEmail
        {
            get
            {
                return _serviceAccountEmail;
            }
            set
            {
                _serviceAccountEmail = value;
                RaisePropertyChanged(() => ServiceAccountEmail);
            }
        }

        /// <summary>
        /// Written by the view's PasswordChanged handler because the PasswordBox cannot bind to it.
        /// The view reads it back when the connection name text changes.
        /// </summary>
        private string _password;
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        private string _projectID;
        public string ProjectID
        {
            get
            {
                return _projectID;
            }
            set
            {
                _projectID = value;
                RaisePropertyChanged(() => ProjectID);
            }
        }


        private string _datasetID;
        public string DatasetID
        {
            get
            {
                return _datasetID;
            }
            set
            {
                _datasetID = value;
                RaisePropertyChanged(() => DatasetID);
            }
        }

        

        #endregion

        #region Private property functions

        /// <summary>
        /// Acts only on save requests from a GoogleBigQueryAdapter and ignores requests from any
        /// other adapter.
        /// </summary>
        protected override void SaveConnection(SaveConnectionRequestedMessage message)
        {
            // Check name
            if (!(message.Adapter is GoogleBigQueryAdapter))
            {
                return;
            }
            // An empty or null name shows a message box and returns before any message is sent.
            if (string.IsNullOrEmpty(ConnectionName))
            {
                BoardUtilities.BoardMessageBox.Show("Connection name is mandatory.\n\nPlease insert a connection name.", "Google BigQuery Connection");
                return;
            }
           
            // The new wrapper starts with an empty Queries collection and takes nothing from the
            // current connection's queries.
            var newConnection = new BoardConnectorConnectionWrapper { Queries = new ObservableCollection<BoardConnectorQueryWrapper>() };
            
            var isNewConnection = false;
            // The connection counts as new when nothing is being edited or the edited connection's
            // name is empty.
            if (CurrentConnection == null || CurrentConnection.Connection.ConnectionName == "")
            {
                isNewConnection = true;
            }


            // All eight form values are copied into a new connection object and CurrentConnection
            // is left as it is, so the receiver gets both the untouched original and the edited
            // copy.
            var googleBigqueryConnection = new GoogleBigQueryConnection(this.ConnectionName)
            {
                Description = this.Description,
                ConnectionTimeout = this.ConnectionTimeout,
                Password = this.Password,
                CertificateFilePath = this.CertificateFilePath,
                ServiceAccountEmail = this.ServiceAccountEmail,
                DatasetID = this.DatasetID,
                ProjectID = this.ProjectID
                
            };

            newConnection.Connection = googleBigqueryConnection;

            MessengerInstance.Send(new ApplyConnectionRequestedMessage { OriginalConnectionWrapper = this.CurrentConnection, NewConnectionWrapper = newConnection, IsNewConnection = isNewConnection });            
        }

        /// <summary>
        /// ORs together a field-by-field inequality check against CurrentConnection, so any single
        /// difference returns true. CurrentConnection and its Connection must be non-null, and the
        /// connection must be a GoogleBigQueryConnection, or the casts throw.
        /// </summary>
        public override  bool AreConnectionChanges()
        {
            var isChanged = false;

            isChanged |= this.CurrentConnection.Connection.ConnectionName != this.ConnectionName;
            isChanged |= this.CurrentConnection.Connection.Description != this.Description;
            isChanged |= ((GoogleBigQueryConnection)CurrentConnection.Connection).ConnectionTimeout != this.ConnectionTimeout;
            // A password difference counts only when the stored password is non-empty. For
            // example, a stored null and a typed "abc" give false on this line, so adding a
            // password to a connection that had none is not reported as a change.
            isChanged |= ((GoogleBigQueryConnection)CurrentConnection.Connection).Password != this.Password && !string.IsNullOrEmpty(((GoogleBigQueryConnection)CurrentConnection.Connection).Password);
            isChanged |= ((GoogleBigQueryConnection)CurrentConnection.Connection).CertificateFilePath != CertificateFilePath;
            isChanged |= ((GoogleBigQueryConnection)CurrentConnection.Connection).ServiceAccountEmail != this.ServiceAccountEmail;
            isChanged |= ((GoogleBigQueryConnection)CurrentConnection.Connection).DatasetID != this.DatasetID;
            isChanged |= ((GoogleBigQueryConnection)CurrentConnection.Connection).ProjectID != this.ProjectID;

            return isChanged;
        }

        /// <summary>
        /// Connections of any other type are ignored. Otherwise every stored value is copied into
        /// the form properties, and each setter raises PropertyChanged so the bound controls
        /// refresh.
        /// </summary>
        protected override void ManageConnection(ManageCurrentConnectionCommand message)
       {
            var incomingGoogleBigqueryConnection = message.CurrentConnection as GoogleBigQueryConnection;

            if (incomingGoogleBigqueryConnection == null)
                return;

            this.ServiceAccountEmail = incomingGoogleBigqueryConnection.ServiceAccountEmail;
            this.CertificateFilePath = incomingGoogleBigqueryConnection.CertificateFilePath;
            // Password is set before ConnectionName because the view's
            // ConnectionNameTextBox_TextChanged handler reads the model's password when the name
            // box changes, so the password must already be current.
            this.Password = incomingGoogleBigqueryConnection.Password;
            this.ConnectionName = incomingGoogleBigqueryConnection.ConnectionName;
            this.ConnectionTimeout = incomingGoogleBigqueryConnection.ConnectionTimeout;
            this.Description = incomingGoogleBigqueryConnection.Description;
            this.ProjectID = incomingGoogleBigqueryConnection.ProjectID;
            this.DatasetID = incomingGoogleBigqueryConnection.DatasetID;
            
        }
        #endregion
    }
}
