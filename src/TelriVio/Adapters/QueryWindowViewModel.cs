/*
 * Holds the query window state: the current adapter, the connections with their queries, the
 * selected connection and query, and the loading flag and status text pushed in by messages. The
 * edit, delete, new and browse commands only send messenger messages. A query is tied to its
 * connection by name: GetConnectionFromQuery searches Connections for a query with the same
 * Query.Name, and SelectQuery and SendCommandEditQuery use it to set SelectedConnection before
 * announcing the query.
 */
using BoardClientLibrary;
using BoardSharedStructures;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;

namespace TelriVio.Adapters
{
	public class QueryWindowViewModel : AdapterViewModelBase
	{
		private BoardConnectorAdapter _currentAdapter;
		private BoardConnectorConnectionWrapper _selectedConnection;
		private BoardConnectorQueryWrapper _selectedQuery;
		/// <summary>
		/// Starts as an empty collection, so GetConnectionFromQuery can loop before a list is
		/// assigned.
		/// </summary>
		protected ObservableCollection<BoardConnectorConnectionWrapper> _connections = new ObservableCollection<BoardConnectorConnectionWrapper>();
		protected string _queryName;
		private ObservableCollection<BoardConnectorQueryWrapper> _queries;
		protected BoardConnectorConnectionWrapper _selectedCurrentConnection;
		private string _dbName;
		private string _message;
		private bool _isLoading;

		public RelayCommand DeleteQueryButtonClick { private set; get; }
		public RelayCommand EditQueryCommand { get; private set; }
		public RelayCommand DeleteQueryCommand { get; private set; }
		public RelayCommand BrowseDataCommand { get; private set; }
		public RelayCommand NewQueryCommand { get; private set; }
		public RelayCommand<object> SelectedQueryDoubleClick { get; private set; }

		public virtual bool AreQueryChanges()
		{
			return false;
		}

		/// <summary>
		/// Every SelectedConnection assignment is copied here; because it is virtual, a subclass
		/// override sees each change.
		/// </summary>
		public virtual BoardConnectorConnectionWrapper SelectedCurrentConnection { get; set; }

		public ObservableCollection<BoardConnectorConnectionWrapper> Connections
		{
			get
			{
				return _connections;
			}
			set
			{
				_connections = value;
				this.RaisePropertyChanged(() => this.Connections);
			}
		}

		public string QueryName
		{
			get
			{
				// The name is read from SelectedQuery only while the stored value is null or
				// empty, and is then kept. For example, with no stored name and a selected query
				// named Q1, the first read stores and returns Q1, and later reads return Q1 until
				// the setter assigns another value.
				if (string.IsNullOrEmpty(_queryName))
				{
					if (this.SelectedQuery != null)
					{
						_queryName = this.SelectedQuery.Query.Name;
						return _queryName;
					}
					// With no stored name and no selected query, an empty string is returned and
					// nothing is stored.
					return "";
				}
				else
					return _queryName;
			}
			set
			{
				_queryName = value;
				this.RaisePropertyChanged(() => this.QueryName);
			}
		}
		public string DbName
		{
			get
			{
				return _dbName;
			}
			set { _dbName = value; }
		}
		public string Message
		{
			get { return _message; }
			set { _message = value; this.RaisePropertyChanged("Message"); }
		}
		public bool Loading
		{
			get { return _isLoading; }
			set { _isLoading = value; this.RaisePropertyChanged("Loading"); }
		}

		public BoardConnectorConnectionWrapper SelectedConnection
		{
			get
			{
				return _selectedConnection;
			}
			set
			{
				_selectedConnection = value;
				this.SelectedCurrentConnection = value;
				this.RaisePropertyChanged("SelectedConnection");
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
				this.RaisePropertyChanged("SelectedQuery");
				// IsQuerySelected is derived from SelectedQuery, so its change notice is raised
				// alongside.
				this.RaisePropertyChanged("IsQuerySelected");
			}
		}
		public ObservableCollection<BoardConnectorQueryWrapper> Queries
		{
			get
			{
				return _queries;
			}
			set
			{
				_queries = value;
			}
		}

		public QueryWindowViewModel(BoardConnectorAdapter value, string dbName, BoardConnectorConnectionWrapper selectedConnection,
		  BoardConnectorQueryWrapper selectedQuery)
		{

			this.CurrentAdapter = value;
			this.DbName = dbName;
			this.SelectedConnection = selectedConnection;
			this.SelectedQuery = selectedQuery;

			// Loading and Message follow IsLoadingChangedMessage and StatusMessageChangedMessage,
			// and both setters raise change notices.
			this.MessengerInstance.Register<IsLoadingChangedMessage>(this, (message) => { this.Loading = message.IsLoading; });
			this.MessengerInstance.Register<StatusMessageChangedMessage>(this, (message) => { this.Message = message.Message; });
			this.EditQueryCommand = new RelayCommand(() => EditQuery());
			this.DeleteQueryCommand = new RelayCommand(() => DeleteQuery());
			this.BrowseDataCommand = new RelayCommand(() => this.BrowseDataRequest());
			this.NewQueryCommand = new RelayCommand(() => NewQuery());
		}

		public BoardConnectorAdapter CurrentAdapter
		{
			get
			{

				// Every read, including a binding's, sends the current connection and query as a
				// QueryChangedMessage before returning the adapter.
				this.MessengerInstance.Send(
					new QueryChangedMessage()
					{
						CurrentConnection = this.SelectedConnection,
						CurrentQuery = this.SelectedQuery
					});

				return _currentAdapter;
			}
			set
			{
				_currentAdapter = value;
				this.RaisePropertyChanged("CurrentAdapter");
			}
		}

		private void SelectedAdapterChanged(BoardConnectorExtractionType value)
		{
			CurrentAdapter = AdaptersFactoryForClient.GetAdapter(value);
		}

		private void DeleteQuery()
		{
			// The connection is looked up again from the query name instead of being taken from
			// SelectedConnection.
			this.MessengerInstance.Send(
				new DeleteQueryRequestedMessage()
				{
					CurrentConnection = this.GetConnectionFromQuery(this.SelectedQuery),
					SelectedQuery = this.SelectedQuery
				});
		}
		private void EditQuery()
		{
			this.SendCommandEditQuery(this.SelectedQuery);
		}
		private void NewQuery()
		{
			this.MessengerInstance.Send(
				new NewOperationRequestMessage()
				{
					OperationType = BoardConnectorOperationType.NewXtract
				});
		}
		public void SelectQuery(object o)
		{
			var query = o as BoardConnectorQueryWrapper;
			this.SelectedConnection = this.GetConnectionFromQuery(query);
			this.SelectedQuery = query;
			this.SendCommandEditQuery(query);
		}
		private BoardConnectorConnectionWrapper GetConnectionFromQuery(BoardConnectorQueryWrapper query)
		{
			// Returned when no connection holds a query with the given name, so callers get an
			// empty wrapper rather than null.
			var wrapper = new BoardConnectorConnectionWrapper();
			foreach (var item in Connections)
			{
				foreach (var subItem in item.Queries)
				{
					// Names are compared across all connections and the first match in list order
					// wins, so two queries sharing a name map to the earlier connection.
					if (subItem.Query.Name == query.Query.Name)
						return item;
				}
			}
			return wrapper;
		}
		private void SendCommandEditQuery(BoardConnectorQueryWrapper query)
		{
			// Resolving the connection first makes both messages carry the connection that owns
			// the query by name.
			this.SelectedConnection = this.GetConnectionFromQuery(query);
			this.MessengerInstance.Send(
					new SwitchToQueryPanelMessage()
					{
						SelectedQuery = query,
						SelectedConnection = this.SelectedConnection
					});
			this.MessengerInstance.Send(
				new QueryChangedMessage()
				{
					CurrentConnection = this.SelectedConnection,
					CurrentQuery = query
				});
		}
		public bool IsQuerySelected
		{
			get
			{
				return this.SelectedQuery != null;
			}
		}
		private void BrowseDataRequest()
		{
			// Sends the selected query with a fixed MaxItemNumber of 50.
			this.MessengerInstance.Send(
					new BrowseDataRequestedMessage()
					{
						SelectedQuery = this.SelectedQuery,
						MaxItemNumber = 50
					});
		}
	}
}
