/*
 * View model for the REST query editor. It tracks the connection chosen in the editor
 * (SelectedCurrentConnection) apart from the saved one (SelectedConnection), builds the request
 * text as the connection URL plus Statement, and runs a browse on a worker thread while the caller
 * waits. It sends save, show-data and apply messages through the messenger. QueryChangedMessage
 * and ConnectionChangedMessage load the editor state, and a RestoreOriginalValuesRequestedMessage
 * for REST queries puts the saved connection back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSharedStructures.BoardConnector.Services;
using BoardSharedStructures.REST;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using TelriVio.Adapters;
using System.Data;
using BoardApiContract.API;
using BoardUtilities;


namespace TelriVio.REST.ViewModel
{
  public class MainViewModel : QueryViewCommands
  {
    #region Fields

    private RESTService _RESTService;
    /// <summary>
    /// -1 means no entry in Connections is matched.
    /// </summary>
    private int _currentConnectionIndex = -1;
    private RESTQuery _currentQuery;
    private string _commandQuery = "";
    private string _statement;

    #endregion

    #region Constructors

    public MainViewModel(RESTService restService,
      ObservableCollection<BoardConnectorConnectionWrapper> connections, BoardConnectorAdapter value, string dbName,
      BoardConnectorConnectionWrapper selectedConnection, BoardConnectorQueryWrapper selectedQuery)
      : base(value, dbName, selectedConnection, selectedQuery)
    {
      // The command builds a query from the editor's current values, not from the saved query.
      BrowseDataCommandClick = new RelayCommand(() => { StartBrowseData(); });

      RESTService = restService;
      Connections = connections;

      // Lets a restore request reset this editor's connection choice to the saved one.
      MessengerInstance.Register<RestoreOriginalValuesRequestedMessage>(this, RestoreQueryParams);
    }

    #endregion

    #region Properties

    public RESTService RESTService
    {
      get { return _RESTService; }
      set { _RESTService = value; }
    }


    public RelayCommand BrowseDataCommandClick { get; set; }

    public override BoardConnectorConnectionWrapper SelectedCurrentConnection
    {
      get { return _selectedCurrentConnection; }
      set
      {
        // This control has doesn't have items: no need to change anything
        if (!Connections.Any()) return;

        _selectedCurrentConnection = value;

        if (value != null)
        {
          // Matches by connection name, not by reference; FindIndex gives -1 when no entry has
          // that name.
          CurrentConnectionIndex =
            Connections.ToList()
              .FindIndex(x => x.Connection.ConnectionName == SelectedCurrentConnection.Connection.ConnectionName);
        }
        RaisePropertyChanged(() => SelectedCurrentConnection);
        RaisePropertyChanged(() => IsConnectionSelected);
      }
    }

    public string Statement
    {
      get { return _statement; }
      set
      {
        _statement = value;
        RaisePropertyChanged(() => Statement);
        // CommandQuery is derived from Statement, so it is notified too.
        RaisePropertyChanged(() => CommandQuery);
      }
    }

    public bool IsConnectionSelected
    {
      get
      {
        if (SelectedCurrentConnection == null) return false;
        return true;
      }
    }


    public int CurrentConnectionIndex
    {
      get { return _currentConnectionIndex; }
      set
      {
        _currentConnectionIndex = value;
        RaisePropertyChanged(() => CurrentConnectionIndex);
        // The selected connection is notified as well, so bindings on the index and on the item
        // refresh together.
        RaisePropertyChanged(() => SelectedCurrentConnection);
      }
    }

    public string CommandQuery
    {
      get
      {
        if (SelectedCurrentConnection != null)
        {
          // Plain concatenation with no separator added: a Url of "A/" and a Statement of "items"
          // give "A/items".
          return ((RESTConnection) SelectedCurrentConnection.Connection).Url + Statement;
        }
        return "";
      }
      set
      {
        // The setter needs a selected connection, as it casts its Connection to RESTConnection
        // without a null check.
        _commandQuery = ((RESTConnection) SelectedCurrentConnection.Connection).Url + value;
        RaisePropertyChanged(() => CommandQuery);
      }
    }
    #endregion

    #region Methods
    #region AreQueryChanges
    /// <summary>
    /// Compares the editor with the saved state: connection name, query name and statement.
    /// SelectedConnection, SelectedCurrentConnection and SelectedQuery must all be non-null.
    /// </summary>
    public override bool AreQueryChanges()
    {
      bool areChanged = false;

      // Check main properties
      areChanged |= (SelectedConnection.Connection.ConnectionName != SelectedCurrentConnection.Connection.ConnectionName);
      areChanged |= (QueryName != SelectedQuery.Query.Name);
      areChanged |= (Statement != SelectedQuery.Query.Statement);

      return areChanged;
    }
    #endregion

    #region StartBrowseData

    private void StartBrowseData()
    {
      var w = new BoardConnectorQueryWrapper(new RESTQuery(SelectedCurrentConnection.Connection, QueryName, Statement));
      // Passes 50 as MaxItemNumber; BrowseData below does not read that value.
      BrowseData(new BrowseDataRequestedMessage {SelectedQuery = w, MaxItemNumber = 50});
    }
    #endregion

    #region BrowseData
    protected override void BrowseData(BrowseDataRequestedMessage message)
    {
      RESTConnection conn;
      var waitH = new EventWaitHandle(false, EventResetMode.ManualReset);
      // The editor's connection wins; the message's query connection is used only when nothing is
      // selected, and a non-REST connection yields null, which skips the run.
      if (SelectedCurrentConnection == null)
        conn = message.SelectedQuery.Query.Connection as RESTConnection;
      else
        conn = SelectedCurrentConnection.Connection as RESTConnection;
      var dt = new DataTable();
      // An empty editor statement is filled from the message's query, which also refreshes
      // CommandQuery.
      if (String.IsNullOrEmpty(Statement)) Statement = message.SelectedQuery.Query.Statement;

      if (conn != null)
      {
        IsLoading = true;
        StatusMessage = "Browsing data started...";
        // Inside the lambda, Dispatcher.CurrentDispatcher creates a dispatcher for the new thread,
        // and Dispatcher.Run keeps it pumping so work queued to it can run.
        var th = new Thread(() =>
                            {
                              RESTService.ExecuteQuery(conn, message.SelectedQuery.Query as RESTQuery, waitH,
                                BoardServerInterface.BoardServerInterface.ExecuteQuery, Dispatcher.CurrentDispatcher);
                              Dispatcher.Run();
                            })
        {
          IsBackground = true,
          Priority = ThreadPriority.AboveNormal
        };
        th.Start();
        // Blocks the calling thread until waitH is set; ExecuteQuery is the only code given the
        // handle, and TableResult is read only after that signal.
        waitH.WaitOne();
        dt = RESTService.TableResult;
        if (dt != null)
        {
          StatusMessage = "Browsing data ended.";
          MessengerInstance.Send(new ShowDataRequestedMessage {Data = dt});
        }
        else
        {
          // A null TableResult is reported as an empty result, and no data is shown.
          StatusMessage = "This query returned and empty recordset";
        }
      }
      // Reached on every path, including when no connection was found.
      IsLoading = false;
    }
    #endregion

    private void RestoreQueryParams(RestoreOriginalValuesRequestedMessage message)
    {
      // Only restores for REST queries apply; the editor's connection choice goes back to the
      // saved one.
      if ((message.SelectedAdapter == BoardConnectorExtractionType.REST)
          && (message.OperationType == BoardConnectorOperationType.Query))
      {
        SelectedCurrentConnection = SelectedConnection;
      }
    }

    protected override void SaveQuery(SaveQueryRequestedMessage message)
    {
      if (message.Adapter is RESTAdapter)
      {
        if (SelectedCurrentConnection == null)
          BoardMessageBox.Show("Connection is mandatory.\n\nPlease select a connection.", "REST Extract Query");
        else if (!String.IsNullOrEmpty(QueryName))
        {
          BoardConnectorConnectionWrapper oldsc = SelectedConnection;
          BoardConnectorConnectionWrapper sc = SelectedCurrentConnection;
          BoardConnectorQueryWrapper oldsq = SelectedQuery;
          // A saved query with an empty name marks this save as a new query.
          bool isNewQuery = SelectedQuery.Query.Name == "";
          var rq = new RESTQuery(sc.Connection, QueryName, Statement);
          var w = new BoardConnectorQueryWrapper(rq);
          MessengerInstance.Send(new ApplyQueryRequstedMessage
          {
            NewConnection = sc,
            NewQueryWrapper = w,
            OriginalConnection = oldsc,
            OriginalQueryWrapper = oldsq,
            IsNewQuery = isNewQuery
          });
          // After sending, the saved connection follows the editor's choice, so AreQueryChanges no
          // longer sees a connection change.
          SelectedConnection = SelectedCurrentConnection;
        }
        else
        {
          BoardMessageBox.Show("Extract Query Name is mandatory.\n\nPlease insert an Extract Query Name.",
            "OData Extract Query");
        }
      }
    }

    protected override void UpdateCurrentConnection(ConnectionChangedMessage message)
    {
      var worker = new BackgroundWorker();
      // Runs on a thread-pool thread, so StatusMessage and IsLoading are set from that thread
      // here.
      worker.DoWork += (s, e) =>
      {
        StatusMessage = "Getting tables information...";
        IsLoading = true;
        try
        {
          string queryName = SelectedQuery != null ? SelectedQuery.Query.Name : "";
          var rq = new RESTQuery(message.CurrentConnection, queryName, "");

          // A message without a connection ends the work early; the completed handler still runs
          // and resets IsLoading.
          if (rq.Connection == null) return;
          if (rq != null)
          {
            // Each connection holding a query named like the selected query is assigned in turn,
            // and afterwards SelectedConnection is set to the editor's current connection.
            foreach (var con in Connections)
            {
              foreach (var q in con.Queries)
              {
                if (q.Query.Name == rq.Name)
                {
                  SelectedConnection = con;
                }
              }
            }
            SelectedConnection = _selectedCurrentConnection;
          }
          else
          {
            SelectedConnection = _selectedCurrentConnection;
          }
        }
        catch (Exception ex)
        {
          // Errors are shown in a message box from the worker thread; the completed handler then
          // still overwrites StatusMessage.
          StatusMessage = "Error getting table informations!";
          string error = String.IsNullOrWhiteSpace(ex.Message) ? "Unable to get table info" : ex.Message;
          BoardMessageBox.Show(error, "An error has occurred", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      };

      worker.RunWorkerCompleted += (s, e) =>
      {
        StatusMessage = "Tables informations retrieved";
        IsLoading = false;
      };
      worker.RunWorkerAsync();
    }


    protected override void UpdateCurrentQuery(QueryChangedMessage message)
    {
      // Messages whose query is not a RESTQuery are ignored; otherwise the saved query and
      // connection are set before Statement and QueryName, so CommandQuery uses the new
      // connection's URL.
      _currentQuery = message.CurrentQuery.Query as RESTQuery;
      if (_currentQuery == null) return;
      SelectedQuery = message.CurrentQuery;
      SelectedCurrentConnection = message.CurrentConnection;
      Statement = _currentQuery.Statement;
      QueryName = _currentQuery.Name;
      StatusMessage = "Query loaded";
    }
    #endregion
  }
}
