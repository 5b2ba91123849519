/*
 * Holds the editor state for adapter connections and their queries, and switches the panel shown
 * in the window. The constructor builds a three-level tree: one container per adapter, each
 * container's connection wrappers, and each connection's query wrappers. Messenger messages and
 * commands then edit that tree in memory, and PanelStep decides which buttons are shown and
 * whether unsaved panel edits trigger a prompt. Init must run after construction to supply the
 * database name and result viewer. Closing flattens the whole tree and writes it to the server for
 * that database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using BoardSharedStructures;
using BoardSharedStructures.Odata;
using System.Data;
using BoardSharedStructures.Salesforce;
using BoardServerInterface;
using BoardSharedStructures.REST;
using System.Windows;
using BoardSharedStructures.Yahoo;
using BoardSharedStructures.GoogleBigQuery;
using BoardUtilities;

namespace TelriVio.Adapters
{
    /// <summary>
    /// One instance is the DataContext for the whole editor. The tree in AdaptersList is the single
    /// source for every list, name check and server write below.
    /// </summary>
    public class ConnectorMainViewModel : ViewModelBase
    {


        //Costanti
        private const string REFERENCE = "Board Connector";


        //Variabili
        private PANELSTEP _panelStep;
        /// <summary>
        /// Adapter of the container whose Type equals SelectedAdapter. Only SelectedAdapterChanged
        /// assigns it, and it keeps its old value when no container matches.
        /// </summary>
        private BoardConnectorAdapter _currentAdapter;
        /// <summary>
        /// Extraction type of the adapter being edited. Every GetLoginView and GetAdapterView call
        /// and every container lookup filtered by type uses it, so it must be set before those
        /// calls run.
        /// </summary>
        private BoardConnectorExtractionType _selectedAdapter;
        private BoardConnectorConnectionWrapper _selectedConnection;
        private BoardConnectorQueryWrapper _selectedQuery;
        /// <summary>
        /// Backing field of AdaptersList, the in-memory tree. Adds, renames, moves and deletes
        /// change it directly, and DoSaveOnServer reads only this tree.
        /// </summary>
        private List<BoardConnectorContainerWrapper> _adptersList;
        /// <summary>
        /// Reused instance behind the Connections getter. It is cleared and refilled on every read,
        /// so any panel holding it sees the latest tree contents.
        /// </summary>
        private ObservableCollection<BoardConnectorConnectionWrapper> _connections = new ObservableCollection<BoardConnectorConnectionWrapper>();
        /// <summary>
        /// Reused instance behind the Queries getter, cleared and refilled on every read in the
        /// same way as _connections.
        /// </summary>
        private ObservableCollection<BoardConnectorQueryWrapper> _queries = new ObservableCollection<BoardConnectorQueryWrapper>();

        /// <summary>
        /// Created on first use in DoLoadConnectionList and kept afterwards. DeleteConnection
        /// dereferences it without a null check.
        /// </summary>
        private ConnectionWindowView _connectionsListPanel;
        /// <summary>
        /// Created on first use in DoLoadXtractsList. The constructor arguments it gets at that
        /// moment, including _dbname and SelectedConnection, are never passed again.
        /// </summary>
        private QueryWindowView _queriesListPanel;
        /// <summary>
        /// Created on first use by Init or LoadMainPage, then reused.
        /// </summary>
        private MainWindowView _mainPage;
        private UserControl _viewToLoad;

        /// <summary>
        /// Set only by Init. It names the target of both server writes and is passed to the panel
        /// view models as DbName.
        /// </summary>
        private string _dbname;
        /// <summary>
        /// Cancel and OK start hidden. Close has no initializer, so it holds default(Visibility)
        /// until the first PanelStep assignment sets all three.
        /// </summary>
        private Visibility _cancelBtnVisibility = Visibility.Collapsed;
        private Visibility _okBtnVisibility = Visibility.Collapsed;
        private Visibility _closeBtnVisibility;
        /// <summary>
        /// Flat list of adapters built by GetAdapterList, one per enum value. On a rebuild, the old
        /// list's views are detached first.
        /// </summary>
        private List<BoardConnectorAdapter> _adapterList;
        /// <summary>
        /// Receives tables from ShowDataRequestedMessage. Init sets it.
        /// </summary>
        private IBoardResultViewer _resultWindow;
        /// <summary>
        /// Optional callback from the one-argument constructor. It runs only after both server
        /// writes succeed.
        /// </summary>
        private Action OnRefreshAction;

        //Comandi
        public RelayCommand NewConnectionCommand { get; private set; }
        /// <summary>
        /// Opens the create-query panel, asking first about unsaved customize edits.
        /// </summary>
        public RelayCommand NewQueryCommand { get; private set; }
        public RelayCommand MainPageCommand { get; private set; }
        public RelayCommand ConnectionsListCommand { get; private set; }
        /// <summary>
        /// Shows the query list. An unsaved customize edit triggers the save prompt first.
        /// </summary>
        public RelayCommand XtractsListCommand { get; private set; }
        /// <summary>
        /// Asks the open customize panel to save. It writes nothing to the server.
        /// </summary>
        public RelayCommand SaveOnCloseCommand { get; private set; }
        /// <summary>
        /// Writes the whole tree to the server through DoSaveOnServer.
        /// </summary>
        public RelayCommand CloseCommand { get; private set; }
        /// <summary>
        /// Restores or leaves the current edit panel and returns to the matching list, with no
        /// prompt.
        /// </summary>
        public RelayCommand CancelCommand { get; private set; }
        #region "Properties"
        /// <summary>
        /// Plain accessor for _adapterList that raises no change notification. GetAdapterList sets
        /// it to null during a rebuild.
        /// </summary>
        public List<BoardConnectorAdapter> AdapterList 
        { 
            get 
            { 
                return _adapterList;
            } 
            set 
            { 
                _adapterList = value; 
            } 
        }
        public IBoardResultViewer ResultWindow
        {
            get
            {
                return _resultWindow;
            }
            set
            {
                _resultWindow = value;
            }
        }

        /// <summary>
        /// Raises a change notification. It is normally set through the SelectedAdapter setter, not
        /// directly.
        /// </summary>
        public BoardConnectorAdapter CurrentAdapter
        {
            get
            {
                return _currentAdapter;
            }
            set
            {
                _currentAdapter = value;
                RaisePropertyChanged("CurrentAdapter");
            }
        }

        /// <summary>
        /// The setter raises no notification of its own. Instead it calls SelectedAdapterChanged,
        /// so reading CurrentAdapter right after an assignment gives the matching adapter.
        /// </summary>
        public BoardConnectorExtractionType SelectedAdapter
        {
            get
            {
                return _selectedAdapter;
            }
            set
            {
                _selectedAdapter = value;
                SelectedAdapterChanged(value);
            }
        }

        /// <summary>
        /// Kept for binding. DoLoadXtractsList passes its value to the query view model only when
        /// that panel is first created.
        /// </summary>
        public BoardConnectorConnectionWrapper SelectedConnection
        {
            get
            {
                return _selectedConnection;
            }
            set
            {
                _selectedConnection = value;
                RaisePropertyChanged("SelectedConnection");
            }
        }

        public BoardConnectorQueryWrapper SelectedQuery
        {
            get
            {
                return _selectedQuery;
            }
            set
            {
                _selectedQuery = value;
                RaisePropertyChanged("SelectedQuery");
            }
        }


        /// <summary>
        /// The UserControl the window shows. Every navigation method finishes by assigning it and
        /// then setting PanelStep.
        /// </summary>
        public UserControl ViewToLoad
        {
            get
            {
                return _viewToLoad;
            }
            set
            {
                _viewToLoad = value;
                RaisePropertyChanged("ViewToLoad");
            }
        }

        /// <summary>
        /// Assigned once in the constructor, before any message handler is registered, so handlers
        /// always find a tree.
        /// </summary>
        public List<BoardConnectorContainerWrapper> AdaptersList
        {
            get
            {
                return _adptersList;
            }
            set
            {
                _adptersList = value;
                RaisePropertyChanged(() => AdaptersList);
            }
        }

        /// <summary>
        /// A plain property with no notification, because the panel is only swapped in through
        /// ViewToLoad.
        /// </summary>
        public ConnectionWindowView ConnectionsListPanel
        {
            get
            {
                return _connectionsListPanel;
            }
            set
            {
                _connectionsListPanel = value;
            }
        }
        public QueryWindowView QueriesListPanel
        {
            get
            {
                return _queriesListPanel;
            }
            set
            {
                _queriesListPanel = value;
            }
        }
        public MainWindowView MainPage
        {
            get
            {
                return _mainPage;
            }
            set
            {
                _mainPage = value;
            }
        }
        /// <summary>
        /// Each read rebuilds the flat list by walking adapter, then connection, then query.
        /// Example: adapters holding connection A with q1 and q2, and connection B with q3, give
        /// [q1, q2, q3]. Reading it inside a loop over itself would clear it mid-walk.
        /// </summary>
        public ObservableCollection<BoardConnectorQueryWrapper> Queries
        {
            get
            {
                _queries.Clear();
                foreach (BoardConnectorContainerWrapper item in AdaptersList)
                {
                    foreach (BoardConnectorConnectionWrapper conn in item.Connections)
                    {
                        foreach (BoardConnectorQueryWrapper query in conn.Queries)
                        {
                            _queries.Add(query);
                        }
                    }
                }
                return _queries;
            }
        }

        /// <summary>
        /// Each read rebuilds the flat list of every adapter's connections in container order and
        /// returns the same collection instance.
        /// </summary>
        public ObservableCollection<BoardConnectorConnectionWrapper> Connections
        {
            get
            {
                _connections.Clear();
                foreach (BoardConnectorContainerWrapper item in AdaptersList)
                {
                    foreach (BoardConnectorConnectionWrapper conn in item.Connections)
                    {
                        _connections.Add(conn);
                    }
                }
                return _connections;
            }
        }

        /// <summary>
        /// The setter recomputes the three button visibilities but raises no notification for
        /// PanelStep itself. ArePendingChanges, ButtonOKAction and DoCancel all branch on this
        /// value.
        /// </summary>
        public PANELSTEP PanelStep
        {
            get
            {
                return _panelStep;
            }
            set
            {
                _panelStep = value;
                ChangeButtonsVisibility();
            }
        }

        /// <summary>
        /// Each of the three visibility properties raises its own notification.
        /// ChangeButtonsVisibility is their only writer here.
        /// </summary>
        public Visibility OkBtnVisibility
        {
            get { return _okBtnVisibility; }
            set { _okBtnVisibility = value; RaisePropertyChanged(() => OkBtnVisibility); }
        }

        public Visibility CancelBtnVisibility
        {
            get { return _cancelBtnVisibility; }
            set { _cancelBtnVisibility = value; RaisePropertyChanged(() => CancelBtnVisibility); }
        }

        public Visibility CloseBtnVisibility
        {
            get { return _closeBtnVisibility; }
            set { _closeBtnVisibility = value; RaisePropertyChanged(() => CloseBtnVisibility); }
        }
        #endregion

        #region "Costruttori"
        /// <summary>
        /// Building the tree here calls GetConnections and GetQueries on every adapter, so
        /// construction already reads stored data. Registration uses this instance as recipient,
        /// and Cleanup removes it.
        /// </summary>
        public ConnectorMainViewModel()
        {
            // Runs before the registrations below, so no message can arrive while AdaptersList is
            // still null.
            AdaptersList = LoadContainerWrapper();


            //Register messages
            MessengerInstance.Register<NewOperationRequestMessage>(this, NewOperationRequest);
            MessengerInstance.Register<SwitchToConnectionPanelMessage>(this, SwitchToConnectionPanel);
            MessengerInstance.Register<SwitchToQueryPanelMessage>(this, SwitchToQueryPanel);
            MessengerInstance.Register<ApplyConnectionRequestedMessage>(this, ApplyConnection);
            MessengerInstance.Register<ApplyQueryRequstedMessage>(this, ApplyQuery);
            MessengerInstance.Register<DeleteConnectionRequestedMessage>(this, DeleteConnection);
            MessengerInstance.Register<DeleteQueryRequestedMessage>(this, DeleteQuery);
            // Null tables are dropped in ShowResultPanel. Any other table goes to ResultWindow,
            // which must already be set by Init.
            MessengerInstance.Register<ShowDataRequestedMessage>(this, (message) => { ShowResultPanel(message.Data); });
            
            

            // Each command only forwards to a private method. The pending-change prompt and panel
            // switching live in those methods.
            NewConnectionCommand = new RelayCommand(() =>
            {
                ShowNewConnectionPanel();
            });
            NewQueryCommand = new RelayCommand(() =>
            {
                ShowNewQueryPanel();
            });

            MainPageCommand = new RelayCommand(() =>
            {
                GoToMainPage();
            });

            ConnectionsListCommand = new RelayCommand(() =>
            {
                // Passing true makes the switch check ArePendingChanges and offer to save before
                // leaving a customize panel.
                LoadConnectionsList(true);
            });

            XtractsListCommand = new RelayCommand(() =>
            {
                LoadXtractsList(true);
            });
            SaveOnCloseCommand = new RelayCommand(() =>
            {
                ButtonOKAction();
            });

            CloseCommand = new RelayCommand(() =>
            {
                DoClose();

            });

            CancelCommand = new RelayCommand(() =>
            {
                DoCancel();

            });
            
        }

        /// <summary>
        /// Runs the full parameterless constructor first, so the tree and the registrations exist
        /// before the callback is stored.
        /// </summary>
        public ConnectorMainViewModel(Action onRefreshAction) : this()
        {
            OnRefreshAction = onRefreshAction;
        }
        #endregion

        /// <summary>
        /// With a query, selects that query's adapter and prepares its query view: connections of
        /// the same type, plus the matching wrapper selected. This branch changes neither
        /// ViewToLoad nor PanelStep. Without a query, shows the home page.
        /// </summary>
        public void Init(string dbName, BoardConnectorQuery query, IBoardResultViewer resultWindow)
        {
            _dbname = dbName;
            this.ResultWindow = resultWindow;

            if (query != null)
            {
                // Setting SelectedAdapter also sets CurrentAdapter. The two view-model assignments
                // that follow look up the adapter again through the selected type. If no wrapper
                // has the query's name, SelectQuery receives null.
                SelectedAdapter = query.GetAdapterType();

                //Aggiorno le connections che vengono mostrate nella queries panel
                ((QueryWindowViewModel)BoardConnectorAdapterExtension.GetAdapterView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).Connections = GetFilteredConnections();
                ((QueryWindowViewModel)BoardConnectorAdapterExtension.GetAdapterView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).SelectQuery(GetQueryWrappedFromQuery(query));
            }
            else
            {
                // Reuses the home page if it exists, so its view model is created only once.
                if (MainPage == null)
                    MainPage = new MainWindowView(new MainWindowViewModel());
                ViewToLoad = MainPage;
                // Home shows only the Close button.
                PanelStep = PANELSTEP.Home;
            }
        }

        /// <summary>
        /// The base Cleanup unregisters this view model from MessengerInstance, so none of the
        /// handlers registered in the constructor fires after it.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }

        /// <summary>
        /// Scans every container instead of stopping at the first match. With duplicate types the
        /// last one wins, and with none CurrentAdapter keeps its previous value.
        /// </summary>
        private void SelectedAdapterChanged(BoardConnectorExtractionType value)
        {
            foreach (BoardConnectorContainerWrapper item in AdaptersList)
            {
                if (item.Type == value)
                {
                    CurrentAdapter = item.Adapter;
                }
            }
        }

        /// <summary>
        /// Produces one container per adapter from GetAdapterList, in enum order, each already
        /// filled with its connections and queries.
        /// </summary>
        private List<BoardConnectorContainerWrapper> LoadContainerWrapper()
        {
            List<BoardConnectorContainerWrapper> list = new List<BoardConnectorContainerWrapper>();
            List<BoardConnectorAdapter> adapters = GetAdapterList();

            foreach (BoardConnectorAdapter adpt in adapters)
            {
                BoardConnectorContainerWrapper wrapper = GetWrappedAdapter(adpt);

                list.Add(wrapper);
            }
            return list;
        }

        /// <summary>
        /// Wraps one adapter. Each fetched connection gets a wrapper holding the queries whose
        /// Connection.ConnectionName equals its own. Example: connections A and B with queries q1
        /// on A and q2 on B give A:[q1] and B:[q2]. A query naming no fetched connection is not
        /// wrapped, so it appears in no list built from the tree.
        /// </summary>
        private BoardConnectorContainerWrapper GetWrappedAdapter(BoardConnectorAdapter adpt)
        {
            BoardConnectorContainerWrapper wrapper = new BoardConnectorContainerWrapper { AdapterName = adpt.FriendlyName, IconPath = adpt.ImageUrl };

            // The fetched connections are stored on the adapter itself, not only in the wrappers.
            adpt.Connections = adpt.GetConnections(adpt.Service);

            foreach (BoardConnectorConnection conn in adpt.Connections)
            {
                BoardConnectorConnectionWrapper connWrapper = new BoardConnectorConnectionWrapper { AdapterName = adpt.FriendlyName, Connection = conn };

                // Queries are fetched again on every pass of the connection loop, and only those
                // of the current connection are kept from each fetch.
                adpt.Queries = adpt.GetQueries(adpt.Service);
                foreach (var query in adpt.Queries)
                {
                    // Names are compared with ordinary case-sensitive string equality.
                    if (query.Connection.ConnectionName == conn.ConnectionName)
                    {
                        connWrapper.Queries.Add(new BoardConnectorQueryWrapper(query));
                    }
                }


                wrapper.Connections.Add(connWrapper);
            }
            // Called once, after every connection wrapper has been built.
            adpt.setWrappedConnections();

            wrapper.Adapter = adpt;
            // Type is the key used by SelectedAdapterChanged, GetAdapterFromExtractionType and the
            // LINQ lookups on SelectedAdapter.
            wrapper.Type = adpt.AdapterType;
            return wrapper;
        }

        /// <summary>
        /// Returns the first container's adapter for the type, or null. Callers dereference
        /// .Service on the result immediately, so SelectedAdapter must match a container whenever
        /// they run.
        /// </summary>
        private BoardConnectorAdapter GetAdapterFromExtractionType(BoardConnectorExtractionType value)
        {
            foreach (BoardConnectorContainerWrapper item in AdaptersList)
            {
                if (item.Type == value)
                    return item.Adapter;
            }
            return null;
        }

        #region "Load list"
        /// <summary>
        /// On pending edits, Yes only sends a save request through ButtonOKAction and leaves the
        /// current panel shown. No switches to the list without any save request, and with no
        /// pending edits the list is shown directly.
        /// </summary>
        private void LoadConnectionsList(bool savePendingChanges)
        {
            if (!savePendingChanges)
            {
                DoLoadConnectionList();
            }
            if (ArePendingChanges())
            {
                if (BoardMessageBox.Show("There are some pending changes.\n\nDo you want to save?", ConnectorMainViewModel.REFERENCE, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    ButtonOKAction();
                }
                else
                {
                    DoLoadConnectionList();
                }
            }
            else
            {
                DoLoadConnectionList();
            }
        }

        /// <summary>
        /// Clears the selected connection and hands over the freshly rebuilt Connections before
        /// showing the panel. ListConnection then shows only Close.
        /// </summary>
        private void DoLoadConnectionList()
        {
            if (ConnectionsListPanel == null)
                ConnectionsListPanel = new ConnectionWindowView(new ConnectionWindowViewModel(null, "", null));
            ((ConnectionWindowViewModel)ConnectionsListPanel.DataContext).CurrentConnection = null;
            ((ConnectionWindowViewModel)ConnectionsListPanel.DataContext).Connections = Connections;
            ViewToLoad = ConnectionsListPanel;

            PanelStep = PANELSTEP.ListConnection;
        }

        /// <summary>
        /// Same flow as LoadConnectionsList, but it targets the query list.
        /// </summary>
        private void LoadXtractsList(bool savePendingChanges)
        {
            if (!savePendingChanges)
            {
                DoLoadXtractsList();
            }
            if (ArePendingChanges())
            {
                if (BoardMessageBox.Show("There are some pending changes.\n\nDo you want to save?", ConnectorMainViewModel.REFERENCE, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    ButtonOKAction();
                }
                else
                {
                    DoLoadXtractsList();
                }
            }
            else
            {
                DoLoadXtractsList();
            }
        }

        /// <summary>
        /// Clears both the list control's selection and the view model's SelectedQuery, then hands
        /// over freshly rebuilt Queries and Connections.
        /// </summary>
        private void DoLoadXtractsList()
        {
            if (QueriesListPanel == null)
                QueriesListPanel = new QueryWindowView(new QueryWindowViewModel(null, _dbname, SelectedConnection, null));
            QueriesListPanel.DataListViewConnector.SelectedItem = null;
            ((QueryWindowViewModel)QueriesListPanel.DataContext).SelectedQuery = null;
            ((QueryWindowViewModel)QueriesListPanel.DataContext).Queries = Queries;
            ((QueryWindowViewModel)QueriesListPanel.DataContext).Connections = Connections;
            ViewToLoad = QueriesListPanel;

            PanelStep = PANELSTEP.ListQuery;
        }

        /// <summary>
        /// Same prompt as the list loaders. Yes leaves the current panel shown, and No or no
        /// pending edits goes home.
        /// </summary>
        private void GoToMainPage()
        {
            if (ArePendingChanges())
            {
                if (BoardMessageBox.Show("There are some pending changes.\n\nDo you want to save?", ConnectorMainViewModel.REFERENCE, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    ButtonOKAction();
                }
                else
                {
                    LoadMainPage();
                }
            }
            else
            {
                LoadMainPage();
            }
        }

        /// <summary>
        /// Mirrors the else branch of Init. Home shows only Close.
        /// </summary>
        private void LoadMainPage()
        {
            if (MainPage == null)
                MainPage = new MainWindowView(new MainWindowViewModel());
            ViewToLoad = MainPage;

            PanelStep = PANELSTEP.Home;
        }

        /// <summary>
        /// Returns the first wrapper anywhere in the tree whose query name equals query.Name. It
        /// gives null when none matches or when the walk throws. Name checks on add and rename keep
        /// names unique, which makes the first match the only one.
        /// </summary>
        private BoardConnectorQueryWrapper GetQueryWrappedFromQuery(BoardConnectorQuery query)
        {
            try
            {
                foreach (var adapter in AdaptersList)
                {
                    foreach (var connection in adapter.Connections)
                    {
                        foreach (var queryWrapper in connection.Queries)
                        {
                            if (queryWrapper.Query.Name == query.Name)
                                return queryWrapper;
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
            return null;
        }
        #endregion

        #region "Events management"
        /// <summary>
        /// Both new-operation kinds, and their older aliases, create a fresh view and view model on
        /// each call, so no earlier input carries over. Other operation types change nothing.
        /// </summary>
        public void NewOperationRequest(NewOperationRequestMessage message)
        {
            switch (message.OperationType)
            {
                case BoardConnectorOperationType.Connection:
                case BoardConnectorOperationType.NewConnection:
                    // The create view model gets the whole tree, not only the selected adapter's
                    // part.
                    ViewToLoad = new CreateConnectionWindowView(new CreateConnectionWindowViewModel(AdaptersList));
                    PanelStep = PANELSTEP.NewConnection;
                    break;
                case BoardConnectorOperationType.Query:
                case BoardConnectorOperationType.NewXtract:
                    ViewToLoad = new CreateQueryWindowView(new CreateQueryWindowViewModel { Connections = Connections, Adapters = AdaptersList });
                    PanelStep = PANELSTEP.NewQuery;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds the wrapper to the container of SelectedAdapter and stamps it with CurrentAdapter's
        /// name. A duplicate name shows an error and returns false. A missing container makes First
        /// throw, which the catch turns into false.
        /// </summary>
        private Boolean AddNewConnection(BoardConnectorConnectionWrapper connWrapper)
        {
            bool toReturn = false;
            try
            {

                // The name check spans every adapter, not only the selected one.
                if (!IsConnectionAlreadyExisting(connWrapper.Connection.ConnectionName))
                {


                    connWrapper.AdapterName = CurrentAdapter.FriendlyName;
                    (AdaptersList.ToList().Where(x => x.Type == SelectedAdapter).First()).Connections.Add(connWrapper);
                    toReturn = true;
                }
                else
                {
                    BoardMessageBox.Show("Connection name already exist", "Error");
                }
            }
            catch (Exception)
            {
            }

            return toReturn;
        }

        /// <summary>
        /// Returns true when any connection in any adapter has exactly this name. Example: an
        /// existing REST connection named Sales blocks a new OData connection named Sales. Any
        /// exception during the walk yields false.
        /// </summary>
        private bool IsConnectionAlreadyExisting(string connectionName)
        {
            try
            {
                foreach (var adapter in AdaptersList)
                {
                    foreach (var conn in adapter.Connections)
                    {
                        if (conn.Connection.ConnectionName == connectionName)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns true when any query under any connection of any adapter has exactly this name.
        /// Query names are therefore unique across the whole tree.
        /// </summary>
        private bool IsQueryAlreadyExisting(string queryName)
        {
            try
            {
                foreach (var adapter in AdaptersList)
                {
                    foreach (var conn in adapter.Connections)
                    {
                        foreach (var query in conn.Queries)
                        {
                            if (query.Query.Name == queryName)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Edit path: a renamed connection passes the uniqueness check and has its queries
        /// repointed, and an unrenamed one has its object replaced. Both then broadcast the
        /// selected adapter's connections and select the new wrapper in the login view. New path:
        /// add, then select. A failed check returns before the list is reloaded.
        /// </summary>
        public void ApplyConnection(ApplyConnectionRequestedMessage message)
        {
            //Connessione non da creare, ma da modificare.
            if (!message.IsNewConnection)
            {
                BoardConnectorConnectionWrapper originalConnection, newConnection;
                originalConnection = message.OriginalConnectionWrapper;
                newConnection = message.NewConnectionWrapper;
                // Keeping the same name needs no uniqueness check, because the only match would be
                // the connection itself.
                if (originalConnection.Connection.ConnectionName != newConnection.Connection.ConnectionName)
                {
                    if (IsConnectionAlreadyExisting(newConnection.Connection.ConnectionName))
                    {
                        BoardMessageBox.Show("Connection name already exist", "Error");
                        return;
                    }
                    else
                    {
                        UpdateConnectionAndQueries(originalConnection, newConnection);
                    }
                }
                else
                {
                    UpdateConnection(newConnection);
                }
                // Sent only on the edit path. Its container and adapter are both those of
                // SelectedAdapter.
                base.MessengerInstance.Send<UpdateConnectionMessage>(new UpdateConnectionMessage { Adapter = (AdaptersList.ToList().Where(x => x.Type == SelectedAdapter).First()).Adapter, WrappedConnections = (AdaptersList.ToList().Where(x => x.Type == SelectedAdapter).First()).Connections });
                ((ConnectionWindowViewModel)BoardConnectorAdapterExtension.GetLoginView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).CurrentConnection = message.NewConnectionWrapper;
            }
            //Connessione nuova da creare.
            else
            {
                // On a duplicate name or a failed add, the method returns here and the create
                // panel stays in view.
                if (!AddNewConnection(message.NewConnectionWrapper))
                    return;

                ((ConnectionWindowViewModel)BoardConnectorAdapterExtension.GetLoginView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).CurrentConnection = message.NewConnectionWrapper;
            }
            // At this point PanelStep is still the edit step, so ArePendingChanges runs against
            // the panel that was just applied.
            LoadConnectionsList(true);
        }

        /// <summary>
        /// Looks only in the selected adapter's container and replaces the Connection object of the
        /// first wrapper with the same name. The queries' own Connection references are left as
        /// they are.
        /// </summary>
        private void UpdateConnection(BoardConnectorConnectionWrapper newConn)
        {
            try
            {
                foreach (var adapter in AdaptersList)
                {
                    if (adapter.Type == SelectedAdapter)
                    {
                        foreach (var connection in adapter.Connections)
                        {
                            if (connection.Connection.ConnectionName == newConn.Connection.ConnectionName)
                            {
                                connection.Connection = newConn.Connection;
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finds the wrapper by its old name, points every query at the new Connection, and then
        /// replaces the wrapper's Connection. Example: renaming A to B moves q1 and q2 to B. The
        /// save then writes queries whose connection name matches a saved connection, which is how
        /// GetWrappedAdapter regroups them on the next load.
        /// </summary>
        private void UpdateConnectionAndQueries(BoardConnectorConnectionWrapper originalConn, BoardConnectorConnectionWrapper newConn)
        {
            try
            {
                foreach (var adapter in AdaptersList)
                {
                    if (adapter.Type == SelectedAdapter)
                    {
                        foreach (var connection in adapter.Connections)
                        {
                            if (connection.Connection.ConnectionName == originalConn.Connection.ConnectionName)
                            {
                                foreach (var queryWrapper in connection.Queries)//modifico le query della connessione.
                                {
                                    queryWrapper.Query.Connection = newConn.Connection;
                                }
                                connection.Connection = newConn.Connection;//Riassegno la connessione
                                return;
                            }

                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Edit path: a rename passes the uniqueness check and goes to UpdateAndRenameQuery, and an
        /// unchanged name goes to UpdateQuery. New path: AddNewQuery. After any success, the
        /// selected adapter's query view selects the new connection and query before the query list
        /// is shown.
        /// </summary>
        public void ApplyQuery(ApplyQueryRequstedMessage message)
        {
            //Query non da creare, ma da modificare.
            if (!message.IsNewQuery)
            {
                BoardConnectorQueryWrapper originalQuery, newQuery;
                BoardConnectorConnectionWrapper originalConnection, newConnection;
                originalQuery = message.OriginalQueryWrapper;
                newQuery = message.NewQueryWrapper;
                originalConnection = message.OriginalConnection;
                newConnection = message.NewConnection;

                //Case 1: query da rinominare
                if (originalQuery.Query.Name != newQuery.Query.Name)
                {
                    if (IsQueryAlreadyExisting(newQuery.Query.Name))
                    {
                        BoardMessageBox.Show("Query name already exist", "Error");
                        return;
                    }
                    else
                    {
                        UpdateAndRenameQuery(originalQuery, newQuery, originalConnection, newConnection);
                    }
                }
                //Case 2: query da modificare
                else
                {
                    UpdateQuery(newQuery, originalConnection, newConnection);
                }
            }
            //Query nuova da creare.
            else
            {
                if (!AddNewQuery(message.NewQueryWrapper))
                    return;
            }

            ((QueryWindowViewModel)BoardConnectorAdapterExtension.GetAdapterView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).SelectedConnection = message.NewConnection;
            ((QueryWindowViewModel)BoardConnectorAdapterExtension.GetAdapterView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).SelectedQuery = message.NewQueryWrapper;
            LoadXtractsList(true);
        }

        /// <summary>
        /// Files the wrapper under the connection named by the query's own Connection inside the
        /// selected adapter's container. A duplicate name shows an error and returns false. A
        /// missing container or connection makes First throw, which also returns false.
        /// </summary>
        private bool AddNewQuery(BoardConnectorQueryWrapper queryWrapper)
        {
            bool toReturn = false;
            try
            {
                if (!IsQueryAlreadyExisting(queryWrapper.Query.Name))
                {
                    var connectionList = (AdaptersList.ToList().Where(x => x.Type == SelectedAdapter)).First().Connections;

                    var conn = connectionList.Where(y => y.Connection.ConnectionName == queryWrapper.Query.Connection.ConnectionName).First();
                    conn.Queries.Add(queryWrapper);
                    toReturn = true;
                }
                else
                {
                    BoardMessageBox.Show("Query name already exist", "Error");
                }

            }
            catch (Exception)
            {

            }
            return toReturn;
        }

        /// <summary>
        /// Same connection: every wrapper in it with this name gets the new Query object. Different
        /// connection: the new wrapper is added to the target connection unless it already has that
        /// name, and the wrapper with that name is removed from the original connection. Example:
        /// moving q1 from A to B leaves A without q1 and B with it.
        /// </summary>
        private void UpdateQuery(BoardConnectorQueryWrapper newQuery, BoardConnectorConnectionWrapper originalConnection, BoardConnectorConnectionWrapper newConnection)
        {
            try
            {
                //Aggiornamento query su stessa connessione
                if (originalConnection.Connection.ConnectionName == newConnection.Connection.ConnectionName)
                {
                    foreach (var adapter in AdaptersList)
                    {
                        // Containers are matched by AdapterName here, not by SelectedAdapter.
                        if (adapter.AdapterName == originalConnection.AdapterName)
                        {
                            foreach (var conn in adapter.Connections)
                            {
                                if (conn.Connection.ConnectionName == newConnection.Connection.ConnectionName)
                                {
                                    foreach (var queryWrapper in conn.Queries)
                                    {
                                        if (queryWrapper.Query.Name == newQuery.Query.Name)
                                        {
                                            queryWrapper.Query = newQuery.Query;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                //Aggiornamento query su nuova connessione
                else
                {
                    foreach (var adapter in AdaptersList)
                    {
                        if (adapter.AdapterName == newConnection.AdapterName)
                        {
                            foreach (var newConn in adapter.Connections)
                            {
                                if (newConn.Connection.ConnectionName == newConnection.Connection.ConnectionName)
                                {
                                    //aggiungo la query alla nuova connessione.
                                    if (newConn.Queries.Where(x => x.Query.Name == newQuery.Query.Name).FirstOrDefault() == null)
                                        newConn.Queries.Add(newQuery);
                                }
                                // Both checks run for every connection in the container, so the
                                // add and the remove are found in the same pass whatever order A
                                // and B are in.
                                if (newConn.Connection.ConnectionName == originalConnection.Connection.ConnectionName && newConn.Queries.Any())
                                {
                                    // If the original connection has queries but none with this
                                    // name, First throws. The catch then ends the whole update,
                                    // and later connections are not visited.
                                    if (newConn.Queries.Contains(newConn.Queries.Where(x => x.Query.Name == newQuery.Query.Name).First()))
                                        newConn.Queries.Remove(newConn.Queries.Where(x => x.Query.Name == newQuery.Query.Name).First());//Rimuovo la ex-query della vecchia connessione.
                                }
                            }
                        }
                    }

                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same connection: the wrapper with the old name keeps its place in the list and gets the
        /// renamed Query object. Different connection: the renamed wrapper is added to the target
        /// unless that name is already there, and the old-named wrapper is removed from the
        /// original connection.
        /// </summary>
        private void UpdateAndRenameQuery(BoardConnectorQueryWrapper originalQuery, BoardConnectorQueryWrapper newQuery, BoardConnectorConnectionWrapper originalConnection, BoardConnectorConnectionWrapper newConnection)
        {
            try
            {


                //Aggiornamento query su stessa connessione
                if (originalConnection.Connection.ConnectionName == newConnection.Connection.ConnectionName)
                {
                    foreach (var adapter in AdaptersList)
                    {
                        if (adapter.AdapterName == newConnection.AdapterName)
                        {
                            foreach (var conn in adapter.Connections)
                            {
                                if (conn.Connection.ConnectionName == newConnection.Connection.ConnectionName)
                                {
                                    foreach (var queryWrapper in conn.Queries)
                                    {
                                        if (queryWrapper.Query.Name == originalQuery.Query.Name)
                                        {
                                            queryWrapper.Query = newQuery.Query;
                                        }
                                    }
                                    // Stops after the single matching connection, and the outer
                                    // break after the single matching container.
                                    break;
                                }
                            }
                            break;
                        }
                    }
                    // Lets bindings on Connections re-read it. Each read rebuilds the list from
                    // the tree.
                    RaisePropertyChanged(() => Connections);
                }
                //Aggiornamento query su nuova connessione
                else
                {
                    foreach (var adapter in AdaptersList)
                    {
                        if (adapter.AdapterName == newConnection.AdapterName)
                        {
                            foreach (var newConn in adapter.Connections)
                            {
                                if (newConn.Connection.ConnectionName == newConnection.Connection.ConnectionName)
                                {
                                    //aggiungo la query alla nuova connessione.
                                    if (newConn.Queries.Where(x => x.Query.Name == newQuery.Query.Name).FirstOrDefault() == null)
                                        newConn.Queries.Add(newQuery);
                                }
                                if (newConn.Connection.ConnectionName == originalConnection.Connection.ConnectionName && newConn.Queries.Any())
                                {
                                    if (newConn.Queries.Contains(newConn.Queries.Where(x => x.Query.Name == originalQuery.Query.Name).First()))
                                        newConn.Queries.Remove(newConn.Queries.Where(x => x.Query.Name == originalQuery.Query.Name).First());//Rimuovo la ex-query della vecchia connessione.
                                }
                            }
                        }
                    }

                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A connection that still has queries is kept, and a message gives their count. Example:
        /// with 2 queries the text reads "This connection contains 2 queries." Otherwise it is
        /// removed, and the list panel gets the rebuilt list with no selection.
        /// </summary>
        public void DeleteConnection(DeleteConnectionRequestedMessage message)
        {
            try
            {
                BoardConnectorConnectionWrapper currConn = message.CurrentConnection;
                if (currConn.Queries.Count > 0)
                {
                    BoardMessageBox.Show("This connection contains " + currConn.Queries.Count + " queries. \n\nIt's not possible to delete a connection with queries assigned.", ConnectorMainViewModel.REFERENCE, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    RemoveConnection(currConn);
                    ((ConnectionWindowViewModel)ConnectionsListPanel.DataContext).Connections = Connections;
                    ((ConnectionWindowViewModel)ConnectionsListPanel.DataContext).CurrentConnection = null;
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Removes the first wrapper with the same name from the container whose AdapterName
        /// matches the wrapper's own.
        /// </summary>
        private void RemoveConnection(BoardConnectorConnectionWrapper connection)
        {
            try
            {


                foreach (var item in AdaptersList.ToList().Where(x => x.AdapterName == connection.AdapterName).First().Connections)
                {
                    if (item.Connection.ConnectionName == connection.Connection.ConnectionName)
                    {
                        AdaptersList.ToList().Where(x => x.AdapterName == connection.AdapterName).First().Connections.Remove(item);
                        // Needed because removing from the collection being enumerated makes the
                        // next loop step throw.
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The container comes from message.CurrentConnection's AdapterName, and the connection
        /// from the query's own Connection name. The query list is then rebuilt with nothing
        /// selected.
        /// </summary>
        public void DeleteQuery(DeleteQueryRequestedMessage message)
        {
            try
            {
                BoardConnectorQueryWrapper query = message.SelectedQuery;
                BoardConnectorConnection conn = query.Query.Connection;
                RemoveQuery(AdaptersList.ToList().Where(x => x.AdapterName == message.CurrentConnection.AdapterName).First(), query, conn);
                ((QueryWindowViewModel)QueriesListPanel.DataContext).Queries = Queries;
                ((QueryWindowViewModel)QueriesListPanel.DataContext).SelectedQuery = null;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Removes the first wrapper with the query's name from the matching connection. The
        /// immediate return keeps the enumeration from going on over a changed collection.
        /// </summary>
        private void RemoveQuery(BoardConnectorContainerWrapper adapter, BoardConnectorQueryWrapper query, BoardConnectorConnection connection)
        {
            try
            {


                foreach (var conn in adapter.Connections)
                {
                    if (conn.Connection.ConnectionName == connection.ConnectionName)
                    {
                        foreach (var record in conn.Queries)
                        {
                            if (record.Query.Name == query.Query.Name)
                            {
                                conn.Queries.Remove(record);
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Home and both lists show only Close. The customize steps show Cancel and OK. The create
        /// steps show only Cancel. Any other value leaves the buttons unchanged.
        /// </summary>
        private void ChangeButtonsVisibility()
        {
            switch (PanelStep)
            {
                case PANELSTEP.Home:
                case PANELSTEP.ListConnection:
                case PANELSTEP.ListQuery:
                    CloseBtnVisibility = Visibility.Visible;
                    CancelBtnVisibility = Visibility.Collapsed;
                    OkBtnVisibility = Visibility.Collapsed;
                    break;
                case PANELSTEP.CustomizeConnection:
                case PANELSTEP.CustomizeQuery:
                    CloseBtnVisibility = Visibility.Collapsed;
                    CancelBtnVisibility = Visibility.Visible;
                    OkBtnVisibility = Visibility.Visible;
                    break;
                case PANELSTEP.NewQuery:
                case PANELSTEP.NewConnection:
                    CloseBtnVisibility = Visibility.Collapsed;
                    CancelBtnVisibility = Visibility.Visible;
                    OkBtnVisibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a new collection each call, unlike Connections, keeping only connections whose
        /// runtime type fits SelectedAdapter. Example: SelectedAdapter REST with [ODataConnection
        /// A, RESTConnection B] gives [B]. Enum values with no case here give an empty list.
        /// </summary>
        private ObservableCollection<BoardConnectorConnectionWrapper> GetFilteredConnections()
        {
            ObservableCollection<BoardConnectorConnectionWrapper> tempObservableCollection = new ObservableCollection<BoardConnectorConnectionWrapper>();
            //Ripopolo la lista di connessioni della pagina delle queries, in modo da avere solo ed esclusivamente le connessioni dello stesso tipo della queries corrente.
            try
            {

                foreach (var item in Connections)
                {
                    // The switch is evaluated once per connection, though SelectedAdapter does not
                    // change during the loop.
                    switch (SelectedAdapter)
                    {
                        case BoardConnectorExtractionType.ODATA:
                            if (item.Connection is ODataConnection)
                                tempObservableCollection.Add(item);
                            break;
                        case BoardConnectorExtractionType.Salesforce:
                            if (item.Connection is SalesforceConnection)
                                tempObservableCollection.Add(item);
                            break;

                        case BoardConnectorExtractionType.REST:
                            if (item.Connection is RESTConnection)
                                tempObservableCollection.Add(item);
                            break;
                        case BoardConnectorExtractionType.Yahoo:
                            if (item.Connection is YahooConnection)
                                tempObservableCollection.Add(item);
                            break;
                        case BoardConnectorExtractionType.GoogleBigQuery:
                            if (item.Connection is GoogleBigQueryConnection)
                                tempObservableCollection.Add(item);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {

            }
            return tempObservableCollection;
        }

        /// <summary>
        /// Searches only containers whose type matches the query's adapter type. It returns the
        /// first connection wrapper holding a query with the same name, or null if none is found or
        /// the walk throws.
        /// </summary>
        private BoardConnectorConnectionWrapper GetConnectionFromQuery(BoardConnectorQueryWrapper query)
        {
            try
            {
                foreach (var adapter in AdaptersList)
                {
                    if (adapter.Type == query.Query.GetAdapterType())
                    {
                        foreach (var conn in adapter.Connections)
                        {
                            foreach (var queryWrapper in conn.Queries)
                            {
                                if (queryWrapper.Query.Name == query.Query.Name)
                                {
                                    return conn;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;

            }
            return null;
        }


        /// <summary>
        /// Yes only sends a save request and leaves the edit panel in view. No, or no pending
        /// edits, opens the create-connection panel.
        /// </summary>
        private void ShowNewConnectionPanel()
        {
            if (ArePendingChanges())
            {
                if (BoardMessageBox.Show("There are some pending changes.\n\nDo you want to save?", ConnectorMainViewModel.REFERENCE, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    ButtonOKAction();
                }
                else
                {
                    NewOperationRequest(new NewOperationRequestMessage { OperationType = BoardConnectorOperationType.Connection });
                }
            }
            else
            {
                NewOperationRequest(new NewOperationRequestMessage { OperationType = BoardConnectorOperationType.Connection });
            }
        }

        /// <summary>
        /// Same flow as ShowNewConnectionPanel, but it opens the create-query panel.
        /// </summary>
        private void ShowNewQueryPanel()
        {
            if (ArePendingChanges())
            {
                if (BoardMessageBox.Show("There are some pending changes.\n\nDo you want to save?", ConnectorMainViewModel.REFERENCE, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    ButtonOKAction();
                }
                else
                {
                    NewOperationRequest(new NewOperationRequestMessage { OperationType = BoardConnectorOperationType.Query });
                }
            }
            else
            {
                NewOperationRequest(new NewOperationRequestMessage { OperationType = BoardConnectorOperationType.Query });
            }
        }

        /// <summary>
        /// Selects the adapter owning the connection, gives that adapter's login view model the
        /// connection, the adapter and the database name, and then shows the login view. The edit
        /// step shows OK and Cancel.
        /// </summary>
        private void SwitchToConnectionPanel(SwitchToConnectionPanelMessage message)
        {
            BoardConnectorConnectionWrapper conn = message.connection;
            SelectedAdapter = (AdaptersList.ToList().Where(x => x.AdapterName == conn.AdapterName).ToList().First()).Type;
            ((ConnectionWindowViewModel)BoardConnectorAdapterExtension.GetLoginView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).CurrentConnection = conn;
            ((ConnectionWindowViewModel)BoardConnectorAdapterExtension.GetLoginView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).CurrentAdapter = GetAdapterFromExtractionType(SelectedAdapter);
            ((ConnectionWindowViewModel)BoardConnectorAdapterExtension.GetLoginView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).DbName = this._dbname;
            // CurrentAdapter was set by the SelectedAdapter assignment above.
            ViewToLoad = BoardConnectorAdapterExtension.GetLoginView(CurrentAdapter, CurrentAdapter.Service, CurrentAdapter.WrappedConnections);
            PanelStep = PANELSTEP.CustomizeConnection;
        }

        /// <summary>
        /// When the message carries no connection, or one without an adapter name, the connection
        /// is found from the query and written back into the message. The query view model then
        /// receives the adapter, the database name, the type-filtered connections, the connection
        /// and the query, in that order, before the view is shown.
        /// </summary>
        private void SwitchToQueryPanel(SwitchToQueryPanelMessage message)
        {
            BoardConnectorQueryWrapper conn = message.SelectedQuery;
            if (message.SelectedConnection == null || message.SelectedConnection.AdapterName == null)
                message.SelectedConnection = GetConnectionFromQuery(conn);
            // Throws if no container has the connection's AdapterName, because First is used and
            // this method has no catch.
            SelectedAdapter = (AdaptersList.ToList().Where(x => x.AdapterName == message.SelectedConnection.AdapterName).ToList().First()).Type;
            ((QueryWindowViewModel)BoardConnectorAdapterExtension.GetAdapterView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).CurrentAdapter = GetAdapterFromExtractionType(SelectedAdapter);
            ((QueryWindowViewModel)BoardConnectorAdapterExtension.GetAdapterView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).DbName = this._dbname;
            ((QueryWindowViewModel)BoardConnectorAdapterExtension.GetAdapterView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).Connections = GetFilteredConnections();
            ((QueryWindowViewModel)BoardConnectorAdapterExtension.GetAdapterView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).SelectedConnection = message.SelectedConnection;
            ((QueryWindowViewModel)BoardConnectorAdapterExtension.GetAdapterView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).SelectedQuery = conn;
            // The view is fetched again through CurrentAdapter, which now matches SelectedAdapter.
            ViewToLoad = BoardConnectorAdapterExtension.GetAdapterView(CurrentAdapter, CurrentAdapter.Service, CurrentAdapter.WrappedConnections);
            PanelStep = PANELSTEP.CustomizeQuery;
        }

        /// <summary>
        /// Only the two edit steps ask their panel for unsaved changes. Every other step reports
        /// none.
        /// </summary>
        private bool ArePendingChanges()
        {
            bool toReturn = false;
            switch (PanelStep)
            {
                case PANELSTEP.CustomizeConnection:
                            return ((ConnectionWindowViewModel)BoardConnectorAdapterExtension.GetLoginView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).AreConnectionChanges();
                case PANELSTEP.CustomizeQuery:
                            return ((QueryWindowViewModel)BoardConnectorAdapterExtension.GetAdapterView(this.GetAdapterFromExtractionType(this.SelectedAdapter), this.GetAdapterFromExtractionType(this.SelectedAdapter).Service, this.GetAdapterFromExtractionType(this.SelectedAdapter).WrappedConnections).DataContext).AreQueryChanges();
                default:
                    break;
            }
            return toReturn;
        }

        /// <summary>
        /// Sends a save request carrying CurrentAdapter for the edit step in view. Nothing in the
        /// tree or the shown panel changes here, and other steps do nothing.
        /// </summary>
        public void ButtonOKAction()
        {
            switch (PanelStep)
            {
                case PANELSTEP.CustomizeConnection:
                    base.MessengerInstance.Send<SaveConnectionRequestedMessage>(new SaveConnectionRequestedMessage { Adapter = this.CurrentAdapter });
                    break;
                case PANELSTEP.CustomizeQuery:
                    base.MessengerInstance.Send<SaveQueryRequestedMessage>(new SaveQueryRequestedMessage { Adapter = this.CurrentAdapter });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Edit steps first broadcast a restore request for the selected adapter, then return to
        /// their list. Create steps return without it. Passing false skips the save prompt on the
        /// way back.
        /// </summary>
        private void DoCancel()
        {
            switch (PanelStep)
            {
                case PANELSTEP.CustomizeConnection:
                    base.MessengerInstance.Send<RestoreOriginalValuesRequestedMessage>(new RestoreOriginalValuesRequestedMessage { SelectedAdapter = this.SelectedAdapter, OperationType = BoardConnectorOperationType.Connection });

                    LoadConnectionsList(false);
                    break;
                case PANELSTEP.NewConnection:
                    LoadConnectionsList(false);
                    break;
                case PANELSTEP.CustomizeQuery:

                    base.MessengerInstance.Send<RestoreOriginalValuesRequestedMessage>(new RestoreOriginalValuesRequestedMessage { SelectedAdapter = this.SelectedAdapter, OperationType = BoardConnectorOperationType.Query });

                    LoadXtractsList(false);
                    break;
                case PANELSTEP.NewQuery:
                    LoadXtractsList(false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only saves. This method does not close any window.
        /// </summary>
        private void DoClose()
        {
            DoSaveOnServer();
        }

        /// <summary>
        /// Flattens the whole tree into two flat lists and writes both to the server for _dbname.
        /// Every connection and query held in AdaptersList is sent, not only the edited ones, so
        /// whatever is missing from the tree is missing from what is written. Queries are written
        /// before connections. If either call throws, the user is shown the error, and neither the
        /// refresh message nor OnRefreshAction runs.
        /// </summary>
        private void DoSaveOnServer()
        {
            List<BoardConnectorQuery> newQueriesList = new List<BoardConnectorQuery>();
            List<BoardConnectorConnection> newConnectionsList = new List<BoardConnectorConnection>();
            try
            {
                // Example: a container with connection A holding q1 and q2, and connection B
                // holding q3, adds q1, q2, q3 to the query list and then A, B to the connection
                // list.
                foreach (var container in AdaptersList)//per ogni tipo adapter
                {
                    ObservableCollection<BoardConnectorConnectionWrapper> connections = container.Connections;//prendo tutte le connections
                    foreach (BoardConnectorConnectionWrapper conn in connections)
                    {
                        ObservableCollection<BoardConnectorQueryWrapper> queries = conn.Queries;//prendo le querie della connection
                        queries.ToList().ForEach((x) => { newQueriesList.Add(x.Query); });//Aggiunta a nuovaquerylist
                    }
                    connections.ToList().ForEach((x) => { newConnectionsList.Add(x.Connection); });//Aggiunta a nuovaconnectionlist
                }
                // Both calls take full lists for _dbname. If the query write succeeds and the
                // connection write throws, only the queries have been written.
                BoardServerInterface.BoardServerInterface.BoardConnector_SetQueries(_dbname, newQueriesList);
                BoardServerInterface.BoardServerInterface.BoardConnector_SetConnections(_dbname, newConnectionsList);
                // Broadcast before the optional callback, and only after both writes return.
                base.MessengerInstance.Send<RefreshConnectorListViewMessage>(new RefreshConnectorListViewMessage());
                if (OnRefreshAction != null)
                    OnRefreshAction();
            }
            catch (Exception ex)
            {
                BoardMessageBox.Show("Unable to save connections and queries on server.\n\n" + ex.Message, ConnectorMainViewModel.REFERENCE, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion


        /// <summary>
        /// ResultWindow comes from Init, so Init must have run before a non-null table arrives.
        /// </summary>
        private void ShowResultPanel(DataTable table)
        {
            if (table == null) 
            {
                return;
            }
            this.ResultWindow.ShowResult(table);
        }

        /// <summary>
        /// On a rebuild, detaches and cleans up the view models of the old adapters' views, drops
        /// the list and forces a collection. It then asks the factory for one adapter per
        /// extraction type. The first call, from the constructor, finds _adapterList null and skips
        /// the cleanup.
        /// </summary>
        public List<BoardConnectorAdapter> GetAdapterList()
        {

            if (_adapterList != null)
            {
                EmptiesAdapterList();
                AdapterList = null;
                GC.Collect();
            }
            _adapterList = new List<BoardConnectorAdapter>();

            // Enum.GetValues returns the values sorted by their underlying numbers, which sets the
            // order of adapters and containers.
            Array myEnumMemberCount = Enum.GetValues(typeof(BoardConnectorExtractionType));

            foreach (BoardConnectorExtractionType item in myEnumMemberCount)
            {
                var adapter = AdaptersFactoryForClient.GetAdapter(item);
                _adapterList.Add(adapter);
            }
            return _adapterList;
        }

        /// <summary>
        /// For each adapter, runs Cleanup on any view model behind the query view and the login
        /// view, then sets that DataContext to null. Null views and null contexts are skipped.
        /// </summary>
        private void EmptiesAdapterList()
        {
            foreach (var adapter in AdapterList)
            {   
                if (BoardConnectorAdapterExtension.GetAdapterView(adapter, adapter.Service, adapter.WrappedConnections) != null)
                {
                    if (BoardConnectorAdapterExtension.GetAdapterView(adapter, adapter.Service, adapter.WrappedConnections).DataContext != null)
                    {
                        ((BoardConnectorAdapterExtension.GetAdapterView(adapter, adapter.Service, adapter.WrappedConnections).DataContext as QueryWindowViewModel)).Cleanup();
                        BoardConnectorAdapterExtension.GetAdapterView(adapter, adapter.Service, adapter.WrappedConnections).DataContext = null;                        
                    }
                }
                if (BoardConnectorAdapterExtension.GetLoginView(adapter, adapter.Service, adapter.WrappedConnections) != null)
                {
                    if (BoardConnectorAdapterExtension.GetLoginView(adapter, adapter.Service, adapter.WrappedConnections).DataContext != null)
                    {
                        ((BoardConnectorAdapterExtension.GetLoginView(adapter, adapter.Service, adapter.WrappedConnections).DataContext as ConnectionWindowViewModel)).Cleanup();
                        BoardConnectorAdapterExtension.GetLoginView(adapter, adapter.Service, adapter.WrappedConnections).DataContext = null;
                    }
                }
            }
        }
     

        #region "Panel step"
        /// <summary>
        /// Each value names the panel in view. It decides the button set, whether unsaved edits are
        /// checked, and what OK and Cancel do.
        /// </summary>
        public enum PANELSTEP
        {
            Home,
            ListConnection,
            ListQuery,
            NewQuery,
            NewConnection,
            /// <summary>
            /// Editing an existing connection in the adapter's login view. ArePendingChanges checks
            /// its view model in this step.
            /// </summary>
            CustomizeConnection,
            /// <summary>
            /// Editing an existing query in the adapter's query view. ArePendingChanges checks its
            /// view model in this step.
            /// </summary>
            CustomizeQuery
        }

        #endregion

    }


}
