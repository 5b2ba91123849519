/*
 * Drives the BigQuery query editor. Connecting with the chosen connection builds _currentQuery and
 * loads the dataset's tables through the service. Choosing a table fills Fields, and choosing
 * fields rebuilds Statement as a SELECT with LIMIT 50. Browsing runs Statement through the service
 * and sends the result over the messenger, and saving sends the original and edited connection and
 * query wrappers for the receiver to apply. BrowseData reads _currentQuery.Connection, so
 * UpdateCurrentConnection or UpdateCurrentQuery must have run first.
 */
using BoardSharedStructures;
using BoardSharedStructures.BoardConnector.Services;
using BoardSharedStructures.GoogleBigQuery;
using BoardSharedStructures.GoogleBigQuery.Model;
using BoardSharedStructures.SQLServer;
using TelriVio.Adapters;
using BoardUtilities;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using BoardServerInterface;

namespace TelriVio.GoogleBigQuery.ViewModel
{
    public class MainViewModel : QueryViewCommands
    {
        #region Readonly members

        private readonly GoogleBigQueryService _bigqueryService;

        #endregion

        #region private members
        /// <summary>
        /// The fields chosen in the field list, in the order of the passed selection. BuildQuery
        /// turns them into the column list.
        /// </summary>
        private List<BigQueryField> _selectedFields = new List<BigQueryField>();
        /// <summary>
        /// Stays -1, the usual WPF index for no selection, until a connection is chosen.
        /// </summary>
        private int _currentConnectionIndex = -1;
        private ObservableCollection<BoardConnectorTable> _tables = new ObservableCollection<BoardConnectorTable>();
        private ObservableCollection<BoardConnectorField> _fields = new ObservableCollection<BoardConnectorField>();
        private string _statement;
        /// <summary>
        /// Set by UpdateCurrentConnection and UpdateCurrentQuery. BrowseData takes the connection
        /// for the executed query from it.
        /// </summary>
        private GoogleBigQueryQuery _currentQuery;
        private BigQueryTable _selectedTable;
        #endregion

        #region Constructor


        public MainViewModel(GoogleBigQueryService service, ObservableCollection<BoardConnectorConnectionWrapper> connections, 
            BoardConnectorAdapter value, string dbName, BoardConnectorConnectionWrapper selectedConnection,
           BoardConnectorQueryWrapper selectedQuery) : base(value, dbName, selectedConnection, selectedQuery)
        {
            _bigqueryService = service;

            Connections = connections;
            ConnectButtonClick = new RelayCommand(DoConnect);
            BrowseDataCommandClick = new RelayCommand(StartBrowseData);
            // The view passes the list's selected items as a Collection<object>, and
            // FieldsSelected keeps only the BigQueryField items.
            FieldsSelectedClick = new RelayCommand<Collection<object>>(o => FieldsSelected(o));
            // Stays false until UpdateCurrentConnection reaches its finally block.
            Connected = false;
        }

        #endregion

        #region Properties

        public RelayCommand ConnectButtonClick { get; private set; }

        public RelayCommand BrowseDataCommandClick { get; set; }

        public ObservableCollection<BoardConnectorTable> Tables
        {
            get
            {
                return _tables;
            }
            set
            {
                _tables = value;
                RaisePropertyChanged(() => Tables);
            }
        }

        public ObservableCollection<BoardConnectorField> Fields
        {
            get
            {
                return _fields;
            }
            set
            {
                _fields = value;
                RaisePropertyChanged(() => Fields);
            }
        }

        public string Statement
        {
            get
            {
                return _statement;
            }
            set
            {
                _statement = value;
                RaisePropertyChanged(() => Statement);
            }
        }

        public RelayCommand<Collection<Object>> FieldsSelectedClick { get; private set; }

        /// <summary>
        /// The setter raises no change notification, which is why FieldsSelected changes this list
        /// in place and then rebuilds Statement itself.
        /// </summary>
        public List<BigQueryField> SelectedFields
        {
            get
            {
                return _selectedFields;
            }
            set
            {
                _selectedFields = value;
            }
        }


        /// <summary>
        /// Assignments are ignored while Connections is empty, keeping the previous value.
        /// Otherwise the index is found by connection name, so the first entry with a matching name
        /// wins. For example, a chosen connection third in the list gives index 2, and a name not
        /// in the list gives -1.
        /// </summary>
        public override BoardConnectorConnectionWrapper SelectedCurrentConnection
        {
            get { return _selectedCurrentConnection; }
            set
            {
                if (!Connections.Any())
                    return;
                _selectedCurrentConnection = value;
                if (value != null)
                    CurrentConnectionIndex = Connections.ToList().FindIndex(x => x.Connection.ConnectionName == SelectedCurrentConnection.Connection.ConnectionName);
                RaisePropertyChanged(() => SelectedCurrentConnection);
                // IsConnectionSelected is derived from this property, so it must be re-announced
                // whenever this value changes.
                RaisePropertyChanged(() => IsConnectionSelected);
            }
        }

        public bool IsConnectionSelected
        {
            get
            {
                if (SelectedCurrentConnection == null)
                    return false;
                return true;
            }
        }

        public int CurrentConnectionIndex
        {
            get
            {
                return _currentConnectionIndex;
            }
            set
            {
                _currentConnectionIndex = value;
                RaisePropertyChanged(() => CurrentConnectionIndex);
                // Also re-announces SelectedCurrentConnection so bindings on it refresh, although
                // its value does not change here.
                RaisePropertyChanged(() => SelectedCurrentConnection);
            }
        }

        /// <summary>
        /// A null value stores the empty selection but leaves Fields and Statement as they were. A
        /// table replaces the field list and rebuilds the statement. SelectedFields is not touched
        /// here, so BuildQuery uses whatever it currently holds.
        /// </summary>
        public BigQueryTable SelectedTable
        {
            get
            {
                return _selectedTable;
            }
            set
            {
                _selectedTable = value;
                if (value == null)
                    return;
                // Copies the table's fields into a new collection, so the list bound to Fields is
                // replaced rather than edited.
                Fields = new ObservableCollection<BoardConnectorField>(value.Fields);
                Statement = BuildQuery();
            }
        }
        #endregion

        #region Private property functions

        private void DoConnect()
        {
            // SelectedCurrentConnection must be non-null here, since its Connection is read
            // directly.
            UpdateCurrentConnection(new ConnectionChangedMessage { CurrentConnection = SelectedCurrentConnection.Connection });
        }

        private void StartBrowseData()
        {
            // Wraps the current statement in a new query on the selected connection and asks for
            // at most 50 items.
            var selectedQuery = new BoardConnectorQueryWrapper(new GoogleBigQueryQuery(this.SelectedCurrentConnection.Connection, this.QueryName, this.Statement));

            BrowseData(new BrowseDataRequestedMessage { SelectedQuery = selectedQuery, MaxItemNumber = 50 });
        }


        

        /// <summary>
        /// Fetches the tables of the connection's DatasetID and refills the existing Tables
        /// collection in place. The bound list therefore keeps the same instance and sees a Clear
        /// followed by one Add for each table.
        /// </summary>
        private void LoadData()
        {
            // Get all target bigquery table
            var newTables = _bigqueryService.GetTables(((GoogleBigQueryConnection)this.SelectedCurrentConnection.Connection).DatasetID, this.SelectedCurrentConnection.Connection 
                as GoogleBigQueryConnection, BoardServerInterface.BoardServerInterface.GetAllTables);
            if (Tables != null && Tables.Count > 0)
            {
                Tables.Clear();
            }
            newTables.ToList().ForEach(t => Tables.Add(t));
        }

        /// <summary>
        /// Returns an empty string when no table is selected. With chosen fields, the names are
        /// joined with ", " and the trailing separator is cut. For example, fields a and b on table
        /// t give "SELECT a, b, ", which is trimmed and becomes "SELECT a, b FROM t LIMIT 50". With
        /// no fields it gives "SELECT * FROM t LIMIT 50".
        /// </summary>
        private string BuildQuery()
        {
            var query = "";
            if (SelectedTable != null)
            {
                if (SelectedFields != null && SelectedFields.Any())
                {
                    query = "SELECT ";
                    foreach (var field in SelectedFields)
                    {
                        query += field.Name + ", ";
                    }
                    query = query.Substring(0, query.Length - 2);
                    query = query + " FROM " + SelectedTable.Name;
                }
                else
                {
                    query = "SELECT * FROM " + SelectedTable.Name;
                }                
                query += " LIMIT 50";
            }
            return query;
        }




        /// <summary>
        /// Replaces the contents of SelectedFields with the BigQueryField items of the selection,
        /// dropping any other item types, then rebuilds Statement. An empty selection falls back to
        /// SELECT *.
        /// </summary>
        private void FieldsSelected(Collection<Object> selectedFields)
        {
            SelectedFields.Clear();
            if (selectedFields.Any())
            {                
                SelectedFields.AddRange(selectedFields.OfType<BigQueryField>());
            }
            Statement = BuildQuery();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Ignores queries on other connection types. A blank Statement is first filled from the
        /// requested query. The statement runs with the connection from _currentQuery and the name
        /// from SelectedQuery, and a non-null result is sent as a ShowDataRequestedMessage for
        /// display.
        /// </summary>
        protected override void BrowseData(BrowseDataRequestedMessage message)
        {
            if (!((message.SelectedQuery.Query.Connection) is GoogleBigQueryConnection))
            {
                return;
            }
            // Check the statement
            if (string.IsNullOrWhiteSpace(Statement))
            {
                Statement = message.SelectedQuery.Query.Statement;
            }
            try
            {
                // IsLoading is reset in the finally block whatever the outcome, so the busy state
                // cannot stay on after an error.
                IsLoading = true;
                StatusMessage = "Browsing data started...";                
                var resultTable = _bigqueryService.ExecuteQuery(
                        new GoogleBigQueryQuery(this._currentQuery.Connection, this.SelectedQuery.Query.Name,
                            this.Statement), this.SelectedCurrentConnection.Connection as GoogleBigQueryConnection,
                         BoardServerInterface.BoardServerInterface.ExecuteQuery);
                if (resultTable != null)
                {
                    StatusMessage = "Browsing data ended.";
                    MessengerInstance.Send(new ShowDataRequestedMessage { Data = resultTable });
                }
                else
                {
                    StatusMessage = "This query returned and empty recordset";
                }
            }
            catch
            {
                // Any exception from the service ends up only in this status text and is not
                // rethrown.
                StatusMessage = "An error occured while browsing the data.";
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Builds _currentQuery for the new connection from the current statement and the selected
        /// query's name, or an empty name when no query is selected, then loads the tables.
        /// </summary>
        protected override void UpdateCurrentConnection(ConnectionChangedMessage message)
        {
            this.StatusMessage = "Getting tables information...";
            this.IsLoading = true;           
            this.Connected = false;

            try
            {
                var name = this.SelectedQuery != null ? this.SelectedQuery.Query.Name : "";
                _currentQuery = new GoogleBigQueryQuery(message.CurrentConnection, name, this.Statement);
                // Even on this early return the finally block runs, setting the retrieved status
                // and Connected to true.
                if (_currentQuery.Connection == null)
                    return;

                LoadData();
            }
            catch (Exception ex)
            {
                this.StatusMessage = "Error getting table informations!";
                var message1 = string.IsNullOrWhiteSpace(ex.Message) ? "Unable to get table info" : ex.Message;
                BoardMessageBox.Show(message1, "An error has occurred", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Runs after success, early return and error alike, always leaving IsLoading false
                // and Connected true.
                this.StatusMessage = "Tables informations retrieved";
                this.IsLoading = false;                
                this.Connected = true;
            }
        }  
        

        /// <summary>
        /// Returns true when the chosen connection's name, the query name or the statement differs
        /// from SelectedConnection and SelectedQuery. All three of these must be non-null.
        /// </summary>
        public override bool AreQueryChanges()
        {
            var isChanged = false;
            
            isChanged |= this.SelectedConnection.Connection.ConnectionName != this.SelectedCurrentConnection.Connection.ConnectionName;
            isChanged |= this.QueryName != this.SelectedQuery.Query.Name;
            isChanged |= this.Statement != this.SelectedQuery.Query.Statement;
      
            return isChanged;
        }

        protected override void UpdateCurrentQuery(QueryChangedMessage message)
        {
            _currentQuery = message.CurrentQuery.Query as GoogleBigQueryQuery;
            if (_currentQuery == null) return;
            SelectedQuery = message.CurrentQuery;
            // Goes through the SelectedCurrentConnection setter, so the connection index is
            // recomputed, and nothing is stored if Connections is empty.
            SelectedCurrentConnection = message.CurrentConnection;
            Statement = _currentQuery.Statement;
            QueryName = _currentQuery.Name;
            StatusMessage = "Query loaded";
        }


        #endregion

        /// <summary>
        /// Checks the adapter type, the query name and the connection, then sends the original and
        /// edited connection and query wrappers for the receiver to apply.
        /// </summary>
        protected override void SaveQuery(SaveQueryRequestedMessage message)
        {
            // Check name
            if (!(message.Adapter is GoogleBigQueryAdapter))
            {
                return;
            }
            if (string.IsNullOrEmpty(QueryName))
            {
                BoardMessageBox.Show("Extract Query Name is mandatory.\n\nPlease insert an Extract Query Name.", "Google BigQuery Extract Query");
                return;
            }
            if (SelectedCurrentConnection == null)
            {
                BoardMessageBox.Show("Connection is mandatory.\n\nPlease select a connection.", "Google BigQuery Extract Query");
                return;
            }
            var originalConnection = SelectedConnection;
            var newConnection = SelectedCurrentConnection;
            var originalQueryWrapper = SelectedQuery;
            // A query whose stored name is empty is treated as new.
            var isNewQuery = SelectedQuery.Query.Name == "" ? true : false;

            var newQuery = new GoogleBigQueryQuery(newConnection.Connection, QueryName, Statement);
            var newQueryWrapper = new BoardConnectorQueryWrapper(newQuery);

            MessengerInstance.Send(new ApplyQueryRequstedMessage
            {
                NewConnection = newConnection,
                NewQueryWrapper = newQueryWrapper,
                OriginalConnection = originalConnection,
                OriginalQueryWrapper = originalQueryWrapper,
                IsNewQuery = isNewQuery
            });
            // After sending, the current connection becomes the baseline that AreQueryChanges
            // compares against.
            SelectedConnection = SelectedCurrentConnection;
        }
    }
}
