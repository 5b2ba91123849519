/*
 * Drives a Salesforce extract-query editor. Connecting loads the table list on a background
 * worker, choosing a table loads its fields and resets Statement to a SELECT * over it, and
 * choosing fields rebuilds Statement from their names. Search text narrows the table and field
 * lists into separate filtered copies, leaving the full lists intact. Messenger registrations
 * react to connection-list updates and restore requests, while the overrides save the query,
 * detect unsaved changes, load a query and browse its data. Fields should be loaded before
 * browsing or building an all-fields query, since both expand the statement against
 * AllTableFieldsDetails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TelriVio.Adapters;
using BoardSharedStructures;
using BoardSharedStructures.BoardConnector.Services;
using BoardSharedStructures.Salesforce;
using BoardSharedStructures.Salesforce.Model;
using BoardUtilities;
using GalaSoft.MvvmLight.Command;

namespace TelriVio.Salesforce.ViewModel
{
    /// <summary>
    /// SelectedConnection, SelectedQuery, QueryName, StatusMessage, IsLoading, Connected and
    /// MessengerInstance are used here but not declared, so they come from QueryViewCommands;
    /// SelectedConnection is the saved connection and SelectedCurrentConnection the one being
    /// edited.
    /// </summary>
    public class MainViewModel : QueryViewCommands
    {
        private readonly SalesforceService _salesforceService;

        /// <summary>
        /// Set by UpdateCurrentQuery and by the connection worker; BrowseData reads its Connection,
        /// so a query or connection must be loaded before browsing.
        /// </summary>
        private SalesforceQuery _currentQuery;

        /// <summary>
        /// Each full list is paired with a filtered list; loading sets both to the same list, and
        /// searching replaces only the filtered one.
        /// </summary>
        private List<TableModel> _allDatabaseTablesDetails = new List<TableModel>();
        private List<TableModel> _filteredAllDatabaseTablesDetails = new List<TableModel>();

        private List<FieldModel> _allTableFieldsDetails = new List<FieldModel>();
        private List<FieldModel> _filteredAllTableFieldsDetails = new List<FieldModel>();

        /// <summary>
        /// Emptied whenever table details are loaded, so a previous table's selection does not
        /// carry over.
        /// </summary>
        private List<FieldModel> _selectedFields = new List<FieldModel>();

        public RelayCommand<object> GetTableDetailsCommand { get; private set; }
        public RelayCommand<RoutedEventArgs> ShowTableDetailsCommand { get; private set; }

        public RelayCommand<string> SearchTableTextCommand { get; private set; }
        public RelayCommand<string> SearchFieldTextCommand { get; private set; }

        public RelayCommand<Collection<object>> FieldSelectedCommand { get; private set; }
        public RelayCommand<RoutedEventArgs> ShowFieldDetailsCommand { get; private set; }

        public RelayCommand ConnectButtonClick { get; private set; }

        public RelayCommand BrowseDataCommandClick { get; set; }

        public MainViewModel(SalesforceService service, ObservableCollection<BoardConnectorConnectionWrapper> connections, BoardConnectorAdapter value, string dbName, BoardConnectorConnectionWrapper selectedConnection,
            BoardConnectorQueryWrapper selectedQuery) : base(value, dbName, selectedConnection, selectedQuery)
        {
            this._salesforceService = service;
            Connections = connections;
                
            // DoConnect reads SelectedCurrentConnection.Connection, so a connection must be
            // selected before this command runs.
            ConnectButtonClick = new RelayCommand(() => DoConnect());


            GetTableDetailsCommand = new RelayCommand<object>(p =>
            {
                // A null parameter is ignored; any other non-TableModel turns into null through
                // the cast and is passed on as null.
                if (p == null) return;
                GetTableDetails(p as TableModel);
            });

            ShowTableDetailsCommand = new RelayCommand<RoutedEventArgs>(p =>
            {
                // The details come from the grid's current row, and only when that row is a
                // TableModel.
                var dataGrid = p?.Source as DataGrid;
                if (dataGrid == null) return;
                if (dataGrid.CurrentItem is TableModel)
                    ShowTableDetails(dataGrid.CurrentItem as TableModel);
            });

            SearchTableTextCommand = new RelayCommand<string>(s => SearchTableFilter(s));
            SearchFieldTextCommand = new RelayCommand<string>(s => SearchFieldFilter(s));

            // Both handlers filter messages themselves, because every adapter's messages arrive
            // through the same messenger.
            MessengerInstance.Register<UpdateConnectionMessage>(this, UpdateConnections);
            MessengerInstance.Register<RestoreOriginalValuesRequestedMessage>(this, RestoreQueryParams);

            FieldSelectedCommand = new RelayCommand<Collection<object>>(p =>
            {
                if (p == null) return;
                Collection<object> c = p;
                BuildQuery(c);
            });

            ShowFieldDetailsCommand = new RelayCommand<RoutedEventArgs>(p =>
            {
                var dataGrid = p?.Source as DataGrid;
                if (dataGrid == null) return;
                if (dataGrid.CurrentItem is FieldModel)
                    ShowFieldDetails(dataGrid.CurrentItem as FieldModel);
            });

            // Browse Data Command
            BrowseDataCommandClick = new RelayCommand(()=> StartBrowseData());
            // Stays false until a background table load completes.
            Connected = false;
        }
        
        #region Public Properties

        public List<TableModel> AllDatabaseTablesDetails
        {
            get { return _allDatabaseTablesDetails; }
            private set
            {
                _allDatabaseTablesDetails = value;
                RaisePropertyChanged(() => AllDatabaseTablesDetails);
            }
        }
        public List<TableModel> FilteredAllDatabaseTablesDetails
        {
            get { return _filteredAllDatabaseTablesDetails; }
            set
            {
                _filteredAllDatabaseTablesDetails = value;
                RaisePropertyChanged(() => FilteredAllDatabaseTablesDetails);
            }
        }

        public List<FieldModel> AllTableFieldsDetails
        {
            get { return _allTableFieldsDetails; }
            set
            {
                _allTableFieldsDetails = value;
                RaisePropertyChanged(() => AllTableFieldsDetails);
            }
        }
        public List<FieldModel> FilteredAllTableFieldsDetails
        {
            get { return _filteredAllTableFieldsDetails; }
            set
            {
                _filteredAllTableFieldsDetails = value;
                RaisePropertyChanged(() => FilteredAllTableFieldsDetails);
            }
        }

        public List<FieldModel> SelectedFields
        {
            get { return _selectedFields; }
            set
            {
                _selectedFields = value;
                RaisePropertyChanged(() => SelectedFields);
            }
        }

        private string _statement;
        
        public string Statement
        {
            get { return _statement; }
            set
            {
                _statement = value;
                RaisePropertyChanged(() => Statement);
                // IsQueryLoaded is derived from Statement, so its binding is notified together
                // with it.
                RaisePropertyChanged(() => IsQueryLoaded);
            }
        }

        #region Connection

        private int _currentConnectionIndex = -1;
        public override BoardConnectorConnectionWrapper SelectedCurrentConnection
        {
            get { return _selectedCurrentConnection; }
            set
            {
                // With no connections the assignment is dropped and the previous selection stays.
                if (!Connections.Any()) return;
                _selectedCurrentConnection = value;
                if(value!= null)
                    CurrentConnectionIndex = Connections.ToList().FindIndex(x => x.Connection.ConnectionName == SelectedCurrentConnection.Connection.ConnectionName);
                RaisePropertyChanged(() => SelectedCurrentConnection);
                RaisePropertyChanged(() => IsConnectionSelected);
            }
        }

        public int CurrentConnectionIndex
        {
            get { return _currentConnectionIndex; }
            set
            {
                _currentConnectionIndex = value;
                RaisePropertyChanged(() => CurrentConnectionIndex);
                // SelectedCurrentConnection is re-announced as well so controls bound to it
                // refresh alongside the index.
                RaisePropertyChanged(() => SelectedCurrentConnection);
            }
        }
        #endregion

        public bool IsConnectionSelected => SelectedCurrentConnection != null;


        public bool IsQueryLoaded => !string.IsNullOrEmpty(Statement);

        #endregion

        #region Private Methods

        private void UpdateConnections(UpdateConnectionMessage message)
        {
            // Connection-list updates from other adapters are ignored.
            if (!(message.Adapter is SalesforceAdapter)) return;
            Connections = message.WrappedConnections;
        }

        private void RestoreQueryParams(RestoreOriginalValuesRequestedMessage message)
        {
            // Only a restore for the Salesforce query operation is handled; it puts the saved
            // connection back as the working one.
            if(message.SelectedAdapter != BoardConnectorExtractionType.Salesforce || message.OperationType != BoardConnectorOperationType.Query) return;
            SelectedCurrentConnection = SelectedConnection;
        }

        private void BuildQuery(Collection<object> fields)
        {
            // The table name is read from the current Statement before it is replaced, so
            // Statement must already name a table.
            var tableName = SalesforceUtils.FindTableName(Statement);
            if (fields != null && fields.Any())
            {
                Statement = String.Empty;
                var sqlQuery = "SELECT ";
                // The loop stops one short so the last field gets no trailing comma: fields Id and
                // Name on table Account give "SELECT Id, Name FROM Account".
                for (var i = 0; i < fields.Count() - 1; i++)
                {
                    sqlQuery += ((FieldModel)fields[i]).Name + ", ";
                }
                sqlQuery += ((FieldModel)fields[fields.Count() - 1]).Name;
                sqlQuery += " FROM " + tableName;
                Statement = sqlQuery;
            }
            else
            {
                // An empty selection falls back to SELECT * expanded by the service against the
                // loaded field list.
                Statement = _salesforceService.ExplodeQuery("SELECT * FROM " + tableName, AllTableFieldsDetails);
            }
        }

        private void GetTableDetails(TableModel model)
        {
            // Captured by both worker handlers; it stays empty if the service call throws.
            var tmp = new List<FieldModel>();

            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                StatusMessage = string.Format("Getting tables information...");
                IsLoading = true;
                Connected = false;
                try
                {
                    // Runs on the worker thread and needs a selected connection.
                    tmp = _salesforceService.GetTableDetails(model, SelectedCurrentConnection.Connection, BoardServerInterface.BoardServerInterface.GetAllFields);
                    SelectedFields.Clear();
                    Statement = null;
                    Statement = "SELECT * FROM " + model.Name;
                }
                catch (Exception exception)
                {
                    StatusMessage = "Error getting table informations!";
                    string msg = string.IsNullOrWhiteSpace(exception.Message) ? "Unable to get table info" : exception.Message;
                    BoardMessageBox.Show(msg, "An error has occurred", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            };

            // This handler runs after the work even when it failed, so the lists are replaced by
            // the empty result and Connected is still set to true.
            worker.RunWorkerCompleted += (s, e) =>
            {
                StatusMessage = "Tables informations retrieved";
                IsLoading = false;
                AllTableFieldsDetails = FilteredAllTableFieldsDetails = tmp;
                Connected = true;
            };

            worker.RunWorkerAsync();
        }

        private void ShowTableDetails(TableModel table)
        {
            BoardMessageBox.Show(table.ToString(), string.Format("Table '{0}' details", table.Name), MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void ShowFieldDetails(FieldModel field)
        {
            BoardMessageBox.Show(field.ToString(), string.Format("Field '{0}' details", field.Name), MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void SearchTableFilter(string str)
        {
            // Matching is case-insensitive through invariant upper-casing on Label or Name: "acc"
            // keeps a table labelled "Account", and an empty string keeps every table.
            FilteredAllDatabaseTablesDetails = AllDatabaseTablesDetails.Where(t => (t.Label.ToUpper(CultureInfo.InvariantCulture).Contains(str.ToUpper(CultureInfo.InvariantCulture))) || (t.Name.ToUpper(CultureInfo.InvariantCulture).Contains(str.ToUpper(CultureInfo.InvariantCulture)))).ToList();
        }

        private void SearchFieldFilter(string str)
        {
            // Same matching as the table search, applied to the loaded fields.
            FilteredAllTableFieldsDetails = AllTableFieldsDetails.Where(t => (t.Label.ToUpper(CultureInfo.InvariantCulture).Contains(str.ToUpper(CultureInfo.InvariantCulture))) || (t.Name.ToUpper(CultureInfo.InvariantCulture).Contains(str.ToUpper(CultureInfo.InvariantCulture)))).ToList();
        }

        private void DoConnect()
        {
            UpdateCurrentConnection(new ConnectionChangedMessage { CurrentConnection = SelectedCurrentConnection.Connection });
        }

        /// <summary>
        /// Only handles save requests for the Salesforce adapter, and only when a connection is chosen and a name is entered.
        /// It sends both the original and new connection and query to the receiver, then makes the
        /// current connection the saved one.
        /// </summary>
        protected override void SaveQuery(SaveQueryRequestedMessage message)
        {
            if (!(message.Adapter is SalesforceAdapter)) return;
            if (SelectedCurrentConnection == null)
                BoardMessageBox.Show("Connection is mandatory.\n\nPlease select a connection.", "Salesforce Extract Query");
            else if (!string.IsNullOrEmpty(QueryName))
            {
                // The saved connection and query are captured before SelectedConnection is
                // overwritten below, so the receiver gets both old and new values.
                var orignalConnection = SelectedConnection;
                var newConnection = SelectedCurrentConnection ?? null;
                var originalQueryWrapper = SelectedQuery;
                var newSalesforceQuery = new SalesforceQuery(newConnection.Connection, QueryName, Statement);
                // A saved query whose name is the empty string is treated as new.
                var isNewQuery = SelectedQuery.Query.Name == "";
                var newQueryWrapper = new BoardConnectorQueryWrapper(newSalesforceQuery);
                MessengerInstance.Send(new ApplyQueryRequstedMessage
                {
                    NewConnection = newConnection,
                    NewQueryWrapper = newQueryWrapper,
                    OriginalConnection = orignalConnection,
                    OriginalQueryWrapper = originalQueryWrapper,
                    IsNewQuery = isNewQuery
                });
                // After saving, the working connection counts as saved, so AreQueryChanges no
                // longer reports a connection difference.
                SelectedConnection = SelectedCurrentConnection;
            }
            else
                BoardMessageBox.Show("Extract Query Name is mandatory.\n\nPlease insert an Extract Query Name.", "Salesforce Extract Query");
        }

        /// <summary>
        /// Reports a change when any of connection name, query name or statement differs from the
        /// saved values; both connections must be non-null.
        /// </summary>
        public override bool AreQueryChanges()
        {
            var changed = false;
            // Connections are compared by name only.
            changed |= SelectedConnection.Connection.ConnectionName != SelectedCurrentConnection.Connection.ConnectionName;
            changed |= QueryName != SelectedQuery.Query.Name;
            changed |= Statement != SelectedQuery.Query.Statement;
            return changed;
        }

        protected override void UpdateCurrentQuery(QueryChangedMessage message)
        {
            _currentQuery = message.CurrentQuery.Query as SalesforceQuery;
            // Queries that are not Salesforce queries leave the editor untouched.
            if (_currentQuery == null) return;
            SelectedQuery = message.CurrentQuery;
            // Goes through the overriding setter, which also moves CurrentConnectionIndex.
            SelectedCurrentConnection = message.CurrentConnection;
            Statement = _currentQuery.Statement;
            QueryName = _currentQuery.Name;
            StatusMessage = "Query loaded";
        }

        protected override void UpdateCurrentConnection(ConnectionChangedMessage message)
        {

            var tmp = new List<TableModel>();

            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                StatusMessage = string.Format("Getting tables information...");
                IsLoading = true;
                Connected = false;
                try
                {
                    // The query keeps the saved query's name, or the empty string when no query is
                    // selected.
                    var name = SelectedQuery != null ? SelectedQuery.Query.Name : "";
                    _currentQuery = new SalesforceQuery(message.CurrentConnection, name, Statement);
                    // Without a connection the work ends early with an empty table list, which the
                    // completed handler still applies.
                    if (_currentQuery.Connection == null)
                        return;
                    // Tables are fetched for SelectedCurrentConnection rather than the connection
                    // carried by the message.
                    tmp = _salesforceService.GetAllTables(SelectedCurrentConnection.Connection, BoardServerInterface.BoardServerInterface.GetAllTables);
                }
                catch (Exception exception)
                {
                    StatusMessage = "Error getting table informations!";
                    string  msg = string.IsNullOrWhiteSpace(exception.Message) ? "Unable to get table info" : exception.Message;
                    BoardMessageBox.Show(msg, "An error has occurred", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            };

            worker.RunWorkerCompleted += (s, e) =>
            {
                // Both table lists get the same fetched list, so the grid shows everything until a
                // search filters it.
                AllDatabaseTablesDetails = FilteredAllDatabaseTablesDetails = tmp;
                StatusMessage = "Tables informations retrieved";
                IsLoading = false;
                Connected = true;
            };

            worker.RunWorkerAsync();
        }

        #endregion
        
        private void StartBrowseData()
        {
            // The browse request is built from the editor's current connection, name and
            // statement, capped at 50 rows.
            var selectedSilverlightQuery = new BoardConnectorQueryWrapper(new SalesforceQuery(SelectedCurrentConnection.Connection, QueryName, Statement));
            BrowseData(new BrowseDataRequestedMessage { SelectedQuery = selectedSilverlightQuery, MaxItemNumber = 50});
        }
        
        protected override void BrowseData(BrowseDataRequestedMessage message)
        {
            // Requests for other connection types are ignored.
            if(!(message.SelectedQuery.Query.Connection is SalesforceConnection)) return;
            // An empty editor statement is filled from the requested query.
            if (string.IsNullOrWhiteSpace(Statement))
            {
                Statement = message.SelectedQuery.Query.Statement;
            }

            try
            {
                IsLoading = true;
                StatusMessage = "Browsing data started...";

                // The expanded statement is written back, so the editor shows it after browsing.
                Statement = _salesforceService.ExplodeQuery(Statement, AllTableFieldsDetails);

                // adjust number of returned rows
                var browseStatement = Statement;
                // The limit goes only onto the statement sent for browsing, and only when a
                // maximum is given and "LIMIT" does not already appear with that exact casing:
                // "SELECT Id FROM Account" with 50 becomes "SELECT Id FROM Account LIMIT 50".
                if (message.MaxItemNumber != 0 && Statement.IndexOf("LIMIT") < 0)
                {
                    browseStatement = Statement + " LIMIT " + message.MaxItemNumber;
                }
                // Execute query
                var selectedQuery = new SalesforceQuery(_currentQuery.Connection, SelectedQuery.Query.Name, browseStatement);
                // Runs on the calling thread and blocks until the service returns.
                var resultData = _salesforceService.ExecuteQueryToSalesforce(selectedQuery, SelectedCurrentConnection.Connection, BoardServerInterface.BoardServerInterface.ExecuteQuery);

                // Results are handed to whichever view listens for ShowDataRequestedMessage; a
                // null result only changes the status.
                if (resultData != null)
                {
                    StatusMessage = "Browsing data ended.";
                    MessengerInstance.Send(new ShowDataRequestedMessage {Data = resultData});
                }
                else
                {
                    StatusMessage = "This query returned and empty recordset";
                }
            }
            catch
            {
                // Any exception ends as a status message and is not rethrown.
                StatusMessage = "An error occured while browsing the data.";
            }
            finally
            {
                // Cleared in finally so the loading state ends on every path.
                IsLoading = false;
            }
        }
        
        /// <summary>
        /// Drops six commands before the base cleanup runs.
        /// </summary>
        public override void Cleanup()
        {
            GetTableDetailsCommand = null;
            ShowTableDetailsCommand = null;

            SearchTableTextCommand = null;
            SearchFieldTextCommand = null;

            FieldSelectedCommand = null;
            ShowFieldDetailsCommand = null;

            base.Cleanup();
        }
    }
}
