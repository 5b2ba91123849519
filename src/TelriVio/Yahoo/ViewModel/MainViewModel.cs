/*
 * View model for the Yahoo query editor. The user picks a connection and a query type and types a
 * statement. Each of these changes rebuilds CommandQuery as the selected connection's URL followed
 * by YahooQuery.GetCompleteStatement of the type and statement. BrowseData runs the query through
 * YahooService on a separate thread while the caller blocks on a wait handle, then reads
 * YahooService.TableResult and sends it in a ShowDataRequestedMessage. Saves and connection
 * changes are reported through the messenger, and a loaded query refills the connection, type,
 * statement and name in an order that the URL prefix depends on.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using System.Data;
using System.Threading;
using System.ComponentModel;
using System.Windows.Threading;
using BoardSharedStructures;
using BoardServerInterface;
using System.Collections.ObjectModel;
using BoardSharedStructures.BoardConnector.Services;
using BoardSharedStructures.Yahoo;
using TelriVio.Adapters;
using BoardUtilities;

namespace TelriVio.Yahoo.ViewModel
{
    public class MainViewModel : QueryViewCommands
    {
        #region Private properties

        /// <summary>
        /// Provides ExecuteQuery and TableResult; BrowseData reads the result from this shared
        /// object after the wait handle is set.
        /// </summary>
        private YahooService _YahooService;
        private YahooQuery _currentQuery;
        private string _statement;
        private QueryTypeDefinition _currentQueryType;

       
        
        #endregion

        #region Public properties        

        public YahooService YahooService
        {
            get { return _YahooService; }
            set { _YahooService = value; }
        }


        /// <summary>
        /// Browses whatever the editor currently holds; Cleanup sets it to null.
        /// </summary>
        public RelayCommand BrowseDataCommandClick { get; set; }

        public string Statement
        {
            get { return _statement; }
            set
            {
                _statement = value;
                // This runs after the field is assigned because GetCompleteStatement reads the new
                // text back through the Statement getter.
                this.CommandQuery = YahooQuery.GetCompleteStatement(_currentQueryType, Statement);                
                RaisePropertyChanged(() => Statement);
                RaisePropertyChanged(() => CommandQuery);
            }
        }

        /// <summary>
        /// -1 means no index has been found; FindIndex also gives -1 when no connection name
        /// matches.
        /// </summary>
        private int _currentConnectionIndex = -1;

        private string _commandQuery = "";
        public string CommandQuery
        {
            get { return _commandQuery; }
            set 
            {  
                // The connection URL is prepended to whatever is assigned; while no connection is
                // selected the value is kept without a URL.
                _commandQuery = (this.SelectedCurrentConnection != null ? ((YahooConnection)this.SelectedCurrentConnection.Connection).Url : "") + value;
                RaisePropertyChanged(() => CommandQuery); }
        }

        public QueryTypeDefinition CurrentQueryType
        {
            get { return this._currentQueryType; }
            set
            {                
                this._currentQueryType = value;
                RaisePropertyChanged(() => CurrentQueryType);
                RaisePropertyChanged(() => CurrentQueryTypeIndex);
                // Rebuilding here keeps CommandQuery in step when only the type changes and the
                // statement stays the same.
                this.CommandQuery = YahooQuery.GetCompleteStatement(_currentQueryType, Statement);
            }
        }

        private int _currentQueryTypeIndex = -1;
        public int CurrentQueryTypeIndex
        {
            // Derived from CurrentQueryType on every read, so it follows the type, and the
            // CurrentQueryType setter raises this notification too.
            get { return (int)this.CurrentQueryType; }
            set
            {
                _currentQueryTypeIndex = value;
                RaisePropertyChanged(() => CurrentQueryTypeIndex);
                RaisePropertyChanged(() => CurrentQueryType);
                
            }
        }

 
        #endregion

        #region Constructors

        public MainViewModel(YahooService yahooService,
                             ObservableCollection<BoardConnectorConnectionWrapper> connections,
                             BoardConnectorAdapter value, string dbName,
                             BoardConnectorConnectionWrapper selectedConnection,
                             BoardConnectorQueryWrapper selectedQuery)
            : base(value, dbName, selectedConnection, selectedQuery)
        {
            BrowseDataCommandClick = new RelayCommand(() => {
                StartBrowseData();
            }); 

            this.YahooService = yahooService;
            this.Connections = connections;
            // Registered so that a restore request for Yahoo query editing resets the current
            // connection to SelectedConnection.
            MessengerInstance.Register<RestoreOriginalValuesRequestedMessage>(this, RestoreQueryParams);
        }
        #endregion

        #region Private methods
        private void StartBrowseData()
        {
            // The query is built from the editor fields rather than from the saved query, so
            // unsaved edits are browsed. SelectedCurrentConnection must be set, since its
            // Connection is read without a check.
            var extractQuery = new YahooQuery(this.SelectedCurrentConnection.Connection,  QueryName, Statement);
            extractQuery.QueryType = this.CurrentQueryType;
            this.BrowseData(new BrowseDataRequestedMessage() { SelectedQuery = new BoardConnectorQueryWrapper(extractQuery), MaxItemNumber = 50 });
        }

        private void RestoreQueryParams(RestoreOriginalValuesRequestedMessage message)
        {
            // Only restore requests for the Yahoo adapter during query operations are acted on.
            if (message.SelectedAdapter == BoardConnectorExtractionType.Yahoo && message.OperationType == BoardConnectorOperationType.Query)
            {
                this.SelectedCurrentConnection = this.SelectedConnection;
            }
        }
        #endregion

        #region Public properties
        public override BoardConnectorConnectionWrapper SelectedCurrentConnection
        {
            get { return _selectedCurrentConnection; }
            set
            {
                // With an empty Connections list, the assignment is dropped: the selection stays
                // as it was and no notification is raised.
                if (this.Connections.Any())
                {
                    _selectedCurrentConnection = value;
                    if (value != null)
                    {
                        // Matches by ConnectionName rather than by reference, so the first
                        // connection with that name supplies the index, and an unknown name gives
                        // -1. A null value leaves the previous index unchanged.
                        this.CurrentConnectionIndex = Connections.ToList<BoardConnectorConnectionWrapper>().FindIndex(x => x.Connection.ConnectionName == this.SelectedCurrentConnection.Connection.ConnectionName);
                    }

                    this.RaisePropertyChanged(() => SelectedCurrentConnection);
                    this.RaisePropertyChanged(() => IsConnectionSelected);
                }
            }
                                                
        }

        public bool IsConnectionSelected
        {
            get
            {
                if (this.SelectedCurrentConnection == null)
                {             
                    return false;
                }

                return true;
            }
        }

      

        public int CurrentConnectionIndex
        {
            get { return this._currentConnectionIndex; }
            set
            {
                this._currentConnectionIndex = value;
                RaisePropertyChanged(() => CurrentConnectionIndex);
            }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// The editor's selected connection takes precedence over the connection of the message's
        /// query. If neither is a YahooConnection, nothing runs and only IsLoading is cleared.
        /// </summary>
        protected override void BrowseData(BrowseDataRequestedMessage message)
        {
            YahooConnection conn;
            // Manual reset keeps the handle signalled once set, so WaitOne returns whether the
            // handle is set before or after the caller starts waiting.
            var waitH = new EventWaitHandle(false, EventResetMode.ManualReset);

            if (this.SelectedCurrentConnection == null)
            {
                conn = message.SelectedQuery.Query.Connection as YahooConnection;
            }
            else
            {
                conn = this.SelectedCurrentConnection.Connection as YahooConnection;
            }                                    
            
            var tbl = new DataTable();

            // An empty editor statement is filled from the message's query; the Statement setter
            // also rebuilds CommandQuery.
            if (String.IsNullOrEmpty(Statement))
            {
                Statement = message.SelectedQuery.Query.Statement;
            }

            if (conn != null)
            {
                this.IsLoading = true;
                this.StatusMessage = "Browsing data started...";

                var t = new Thread(() =>
                {
                    if (message.SelectedQuery.Query is YahooQuery)
                    {
                        // Dispatcher.CurrentDispatcher is read on the new thread, so ExecuteQuery
                        // receives that thread's dispatcher together with the wait handle.
                        YahooService.ExecuteQuery(conn, message.SelectedQuery.Query as YahooQuery, waitH, BoardServerInterface.BoardServerInterface.ExecuteQuery, Dispatcher.CurrentDispatcher);
                    }
                    else
                    {
                        // A non-Yahoo query is not executed; setting the handle releases the
                        // waiting caller at once, and it then reads whatever TableResult already
                        // holds.
                        waitH.Set();                        
                    }
                    // Starts the message loop of this thread's dispatcher. Because the thread is a
                    // background thread, the loop does not keep the process alive.
                    Dispatcher.Run();
                }) { IsBackground = true, Priority = ThreadPriority.AboveNormal };
                t.Start();

                // Blocks the calling thread until waitH is set; for a Yahoo query this depends on
                // ExecuteQuery setting the handle it was given.
                waitH.WaitOne();
                tbl = YahooService.TableResult;


                // A null TableResult is reported as an empty recordset, and no
                // ShowDataRequestedMessage is sent.
                if (tbl != null)
                {
                    this.StatusMessage = "Browsing data ended.";

                    this.MessengerInstance.Send(new ShowDataRequestedMessage()
                    {
                        Data = tbl
                    });
                }
                else
                {
                    this.StatusMessage = "This query returned and empty recordset";
                }

                
               
            }
            
            this.IsLoading = false;

        }

        /// <summary>
        /// Checks that a connection is selected and then that QueryName is non-empty, showing a
        /// message box and stopping at the first check that fails. It then sends the original
        /// connection and query (SelectedConnection, SelectedQuery) together with the edited ones.
        /// </summary>
        protected override void SaveQuery(SaveQueryRequestedMessage message)
        {
            if (message.Adapter is YahooAdapter)
            {
                if (this.SelectedCurrentConnection == null)
                    BoardMessageBox.Show("Connection is mandatory.\n\nPlease select a connection.", "Yahoo Extract Query");
                else if (!String.IsNullOrEmpty(QueryName))
                {
                    var currentConnection = SelectedConnection;
                    var newConnection      = SelectedCurrentConnection;
                    var originalQuery      = this.SelectedQuery;
                    var isNew              = false;

                    // A query with an empty name counts as new; SelectedQuery must not be null
                    // here.
                    if (this.SelectedQuery.Query.Name  == "")
                    {
                        isNew = true;
                    }

                    var q = new YahooQuery(newConnection.Connection, QueryName, Statement);
                    q.QueryType = CurrentQueryType;
                    var newQuery  = new BoardConnectorQueryWrapper(q);

                    this.MessengerInstance.Send(new ApplyQueryRequstedMessage()
                    {
                        NewConnection = newConnection,
                        NewQueryWrapper = newQuery,
                        OriginalConnection = currentConnection,
                        OriginalQueryWrapper = originalQuery,
                        IsNewQuery = isNew
                    });

                    // After the message is sent, the edited connection becomes SelectedConnection,
                    // which RestoreQueryParams later restores to.
                    this.SelectedConnection = this.SelectedCurrentConnection;

                    return;
                }
                else
                {                    
                    BoardMessageBox.Show("Extract Query Name is mandatory.\n\nPlease insert an Extract Query Name.", "Yahoo Extract Query");
                    return;
                }               
            }
        }


        protected override void UpdateCurrentConnection(ConnectionChangedMessage message)
        {
            // The work runs on a BackgroundWorker, so StatusMessage and IsLoading are first set
            // from the worker thread.
            var wrk = new BackgroundWorker();
            wrk.DoWork += ((s, e) =>
            {
                this.StatusMessage = "Getting tables information...";
                this.IsLoading = true;

                try
                {
                    var wdName = this.SelectedQuery != null ? this.SelectedQuery.Query.Name : "";
                    var extractQ = new YahooQuery(message.CurrentConnection, wdName, "");
                    // Returns early when the message carries no connection; RunWorkerCompleted
                    // still runs afterwards and clears the loading state.
                    if (extractQ.Connection == null)
                    {
                        return;
                    }

                    if (extractQ != null)
                    {
                        foreach (var conn in this.Connections)
                        {
                            foreach (var query in conn.Queries)
                            {
                                if (query.Query.Name == extractQ.Name)
                                {
                                    this.SelectedConnection = conn;
                                }
                            }
                        }
                        this.SelectedConnection = this._selectedCurrentConnection;
                    }
                    else
                    {
                        this.SelectedConnection = this._selectedCurrentConnection;
                    }
                }
                catch (Exception ex)
                {
                    this.StatusMessage = "Error getting table informations!";
                    // Falls back to a fixed text when the exception message is empty or
                    // whitespace.
                    var exceptionStr = String.IsNullOrWhiteSpace(ex.Message)
                                          ? "Unable to get table info"
                                          : ex.Message;
                    BoardMessageBox.Show(exceptionStr, "An error has occurred", System.Windows.MessageBoxButton.OK,
                                         System.Windows.MessageBoxImage.Error);
                }
            });

            wrk.RunWorkerCompleted += ((s, e) =>
            {
                // Runs after DoWork finishes, returns early or catches an error, and clears
                // IsLoading in every case.
                this.StatusMessage = "Tables informations retrieved";
                this.IsLoading = false;
            });
            wrk.RunWorkerAsync();
            
        }

        protected override void UpdateCurrentQuery(QueryChangedMessage message)
        {            
            // A message whose query is not a YahooQuery is ignored, and the editor keeps its
            // current contents.
            _currentQuery = message.CurrentQuery.Query as YahooQuery;
            if (_currentQuery == null)
            {
                return;
            }
            this.SelectedQuery = message.CurrentQuery;
            // Set before type and statement, so the rebuilt command uses the loaded connection's
            // URL.
            this.SelectedCurrentConnection = message.CurrentConnection;
            // The type is set before the statement: both setters rebuild CommandQuery, and the
            // last rebuild, from the Statement setter, uses the new connection, type and statement
            // together.
            this.CurrentQueryType = (message.CurrentQuery.Query as YahooQuery).QueryType;
            this.Statement = _currentQuery.Statement;
            this.QueryName = _currentQuery.Name;

            this.StatusMessage = "Query loaded";
        }

        public override void  Cleanup()
        {
            // Dropping the command reference before the base cleanup leaves the command unusable
            // after Cleanup.
            this.BrowseDataCommandClick = null;
 	        base.Cleanup();
        }
        #endregion        
    }
}
