/*
 * Drives an OData query builder. Choosing a connection logs in through ODataService, and
 * UpdateCurrentConnection loads the service's EntityContainer on a background worker. Choosing an
 * entity set and properties rebuilds Statement through BuildQuery, and changes to
 * SelectedProperties or ChunkValue run BuildQuery again; CommandQuery shows the connection URL
 * followed by Statement. Counting and browsing run the service on a dedicated thread while the
 * caller waits on a handle, then read CountValue or TableResult from the service. Saving and
 * restoring leave and arrive as messenger messages.
 */
using BoardSharedStructures;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using BoardServerInterface;
using BoardSharedStructures.BoardConnector.Services;
using BoardSharedStructures.Odata;
using BoardSharedStructures.Odata.Model;
using TelriVio.Adapters;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.Command;
using Telerik.Windows.Data;

namespace TelriVio.Odata.ViewModel
{
	public class MainViewModel : QueryViewCommands
	{
		#region === private fields ===

		private BoardSharedStructures.BoardConnector.Services.ODataService _ODataService;
		private ODataQuery _currentQuery;
		private string _statement;
        private EntitySet _selectedEntitySet;
		/// <summary>
		/// Kept as text because the view binds to it; BuildQuery parses it, and "0" means no $top.
		/// </summary>
		private string _chunkValue = "0";
		private string _countButtonContent = "...";
		private string _commandQuery = "";

		private List<IEntityTypeProperty> _selectedProperties = new List<IEntityTypeProperty>();
		private ObservableCollection<IEntityTypeProperty> _allProperties = new ObservableCollection<IEntityTypeProperty>();

		private EntityContainer _container = new EntityContainer();
		/// <summary>
		/// Stays -1 until a connection is matched by name, which is also what FindIndex returns
		/// when nothing matches.
		/// </summary>
		private int _currentConnectionIndex = -1;
		#endregion

		#region === Commands ===

		public RelayCommand<Collection<object>> PropertiesSelectedClick { get; private set; }
		public RelayCommand ButtonCountClick { get; private set; }
		public RelayCommand ConnectButtonClick { get; private set; }
		public RelayCommand BrowseDataCommandClick { get; set; }


		#endregion

		#region === constructor ===
		public MainViewModel(ODataService odataService, ObservableCollection<BoardConnectorConnectionWrapper> connections,
		   BoardConnectorAdapter value, string dbName, BoardConnectorConnectionWrapper selectedConnection, BoardConnectorQueryWrapper selectedQuery)
		   : base(value, dbName, selectedConnection, selectedQuery)
		{
			ButtonCountClick = new RelayCommand(() => ExecuteCount());
			ConnectButtonClick = new RelayCommand(() => DoConnect());
			PropertiesSelectedClick =
				new RelayCommand<Collection<object>>(o => PropertiesSelected(o));
			BrowseDataCommandClick = new RelayCommand(() => StartBrowseData());

			MessengerInstance.Register<UpdateConnectionMessage>(this, UpdateConnections);
			MessengerInstance.Register<RestoreOriginalValuesRequestedMessage>(this, RestoreQueryParams);


			ODataService = odataService;
			Connections = connections;
			// Connected starts false and becomes true only when a connection worker completes.
			Connected = false;
		}

        #endregion
        #region === Properties ===

        public override BoardConnectorConnectionWrapper SelectedCurrentConnection
        {
            get => _selectedCurrentConnection;
            set
            {
                // With no connections the selection is left unchanged and no notification is
                // raised.
                if (!Connections.Any())
                {
                    return;
                }
                // Logs in whenever a different, non-null connection is chosen.
                if (value != null && SelectedCurrentConnection != value)
                {
                    // The login happens before the field is updated, because the comparison uses
                    // the old SelectedCurrentConnection; choosing the same wrapper again does not
                    // log in twice.
                    ODataService.Login(value.Connection as ODataConnection, BoardServerInterface.BoardServerInterface.Login);
                }
                _selectedCurrentConnection = value;

                if (value != null)
                {
                    // Matches by ConnectionName, so the index points at the first wrapper with
                    // that name, or is -1 when Connections holds none.
                    CurrentConnectionIndex = Connections.ToList().FindIndex(x => x.Connection.ConnectionName == SelectedCurrentConnection.Connection.ConnectionName);
                }

                RaisePropertyChanged(() => SelectedCurrentConnection);
                RaisePropertyChanged(() => IsConnectionSelected);
            }
        }

		public int CurrentConnectionIndex
		{
			get => _currentConnectionIndex;
			set
			{
				_currentConnectionIndex = value;
				RaisePropertyChanged(() => CurrentConnectionIndex);
				RaisePropertyChanged(() => SelectedCurrentConnection);
			}
		}

		public EntityContainer Container
		{
			get => _container;
			set
			{
				_container = value;
				RaisePropertyChanged(() => Container);
				RaisePropertyChanged(() => IsContainerLoaded);
			}
		}

		public ODataService ODataService
		{
			get => _ODataService;
			set { _ODataService = value; }
		}

		public string Statement
		{
			get => _statement;
			set
			{
				_statement = value;
				RaisePropertyChanged(() => Statement);
				RaisePropertyChanged(() => IsQueryLoaded);
				RaisePropertyChanged(() => CommandQuery);
			}
		}

		public string CommandQuery
		{
			get
			{
				if (SelectedCurrentConnection != null)
				{
					// Joins the connection URL and Statement with nothing in between, so any
					// separator must already end the URL; without a connection the result is
					// empty.
					return (((ODataConnection) SelectedCurrentConnection.Connection).Url + Statement);
				}
				return "";
			}
			set
			{
				_commandQuery = ((ODataConnection) SelectedCurrentConnection.Connection).Url + value;
				RaisePropertyChanged(() => CommandQuery);
			}
		}

		public string ChunkValue
		{
			get => _chunkValue;
			set
			{
				// The equality check avoids rebuilding Statement when the same text is set again,
				// for example when ResetFields writes "0" over "0".
				if (_chunkValue == value)
				{
					return;
				}

				_chunkValue = value;
				Statement = BuildQuery();
				RaisePropertyChanged(() => ChunkValue);
			}
		}

		public string CountButtonContent
		{
			get => _countButtonContent;
			set
			{
				_countButtonContent = value;
				RaisePropertyChanged(() => CountButtonContent);
			}
		}

		public bool IsEntitySetSelected
		{
			get
			{
				if (SelectedEntitySet == null)
					return false;
				return true;
			}
		}

		public bool IsContainerLoaded => Container.EntitySets.Any();

		public bool IsConnectionSelected
		{
			get
			{
				if (SelectedCurrentConnection == null)
					return false;
				else return true;
			}
		}

		public bool IsQueryLoaded
		{
			get
			{
				if (!string.IsNullOrEmpty(Statement))
					return true;
				else return false;
			}
		}

		public EntitySet SelectedEntitySet
		{
			get => _selectedEntitySet;
			set
			{
				_selectedEntitySet = value;
				// The field is set before ResetFields, so BuildQuery, reached through the
				// ChunkValue setter, already sees the new set. After the reset Statement is just
				// the set name, for example "Orders", and CountButtonContent shows that name in
				// place of the reset prompt.
				ResetFields();

				if (value != null)
				{
					AllProperties = value.EntityType.AllProperties;
					CountButtonContent = SelectedEntitySet.Name;
				}
				else
				{
					AllProperties = null;
				}
				Statement = BuildQuery();

				RaisePropertyChanged(() => SelectedEntitySet);
				RaisePropertyChanged(() => IsEntitySetSelected);
			}
		}

		public ObservableCollection<IEntityTypeProperty> AllProperties
		{
			// The getter derives the list from SelectedEntitySet and returns null when no set is
			// selected.
			get
			{
				if (SelectedEntitySet == null)
					return null;
				else
					return SelectedEntitySet.EntityType.AllProperties;
			}
			set
			{
				_allProperties = value;
				RaisePropertyChanged(() => AllProperties);
			}
		}

		public List<IEntityTypeProperty> SelectedProperties
		{
			get => _selectedProperties;
			set
			{
				_selectedProperties = value;
			}
		}

		#endregion

		#region === Methods ===

		private void PropertiesSelected(Collection<object> selectedProperties)
		{
			// Replaces the whole selection with the items the view passed, keeping only
			// IEntityTypeProperty instances. An empty collection leaves no properties, and
			// Statement reverts to the set name alone.
			SelectedProperties.Clear();

			if (selectedProperties.Any())
			{
				SelectedProperties.AddRange(selectedProperties.OfType<IEntityTypeProperty>());
			}

			Statement = BuildQuery();
		}

		private void UpdateConnections(UpdateConnectionMessage message)
		{
			// Only connection lists that come from the OData adapter replace Connections.
			if (message.Adapter is ODataAdapter)
			{
				Connections = message.WrappedConnections;
			}
		}

		public void LoadData()
		{
			try
			{
				// Resetting first clears the entity set, properties and container, so a failed
				// load leaves an empty container rather than the previous connection's sets.
				ResetAll();
                Container = ODataService.LoadData(SelectedCurrentConnection.Connection, BoardServerInterface.BoardServerInterface.GetAllTables);
            }
			catch (System.Exception exception)
			{
				BoardMessageBox.Show(exception.Message);
			}
		}

		private void DoConnect()
		{
			// Connecting goes down the same path as an outside connection change, using the
			// current selection; SelectedCurrentConnection must be non-null here.
			UpdateCurrentConnection(new ConnectionChangedMessage
			{
				CurrentConnection = SelectedCurrentConnection.Connection
			});
		}

		private void RestoreQueryParams(RestoreOriginalValuesRequestedMessage message)
		{
			if (message.SelectedAdapter == BoardConnectorExtractionType.ODATA &&
				message.OperationType == BoardConnectorOperationType.Query)
			{
				// Only OData query restores are handled. Reassigning through the setter logs in
				// again when SelectedConnection differs from the current selection.
				SelectedCurrentConnection = SelectedConnection;
			}
		}

		private void ExecuteCount()
		{
			var tableName = SelectedEntitySet.Name;
			// A manual-reset handle stays set once signalled, so WaitOne returns even if the
			// signal arrives before the wait starts.
			var waitH = new EventWaitHandle(false, EventResetMode.ManualReset);
			IsLoading = true;

			var th = new Thread(() => {
                // The service receives this thread's own dispatcher, and Dispatcher.Run then keeps
                // the thread pumping messages until that dispatcher shuts down. IsBackground lets
                // the process exit while the thread still runs.
                ODataService.ExecuteCount(SelectedCurrentConnection.Connection, new ODataQuery(SelectedCurrentConnection.Connection, QueryName, tableName), waitH, BoardServerInterface.BoardServerInterface.ExecuteCount, System.Windows.Threading.Dispatcher.CurrentDispatcher);
				System.Windows.Threading.Dispatcher.Run();
			}) {IsBackground = true, Priority = ThreadPriority.AboveNormal};
			th.Start();
			// Blocks the calling thread until the handle is set; only then is CountValue read,
			// giving for example "Orders (120)" for a count of 120.
			waitH.WaitOne();
			CountButtonContent = SelectedEntitySet.Name + " (" + ODataService.CountValue + ")";
			IsLoading = false;
		}

		private void ResetFields()
		{
			SelectedProperties.Clear();
			Statement = "";
			ChunkValue = "0";
			CountButtonContent = Localize.Capsule("Select an EntitySet");
		}

		private void ResetAll()
		{
			ResetFields();
			// Setting SelectedEntitySet to null runs ResetFields again through its setter and
			// leaves Statement empty; the new empty container makes IsContainerLoaded false.
			SelectedEntitySet = null;
			Container = new EntityContainer();
		}

		/// <summary>
		/// Example: set "Orders", navigation property "Customer", structural properties "Id" and
		/// "Total", and ChunkValue "10" give
		/// "Orders?$expand=Customer&amp;$select=Id,Total&amp;$top=10". The first option gets '?'
		/// and later ones get '&amp;', tracked by moreThenOne. Without an entity set the result is
		/// empty.
		/// </summary>
		private string BuildQuery()
		{
			var chunkValue = 0;
			bool moreThenOne = false;
			string result = "";
			if (SelectedEntitySet != null)
			{
				result = SelectedEntitySet.Name;

				if (SelectedProperties.OfType<EntityTypeNavigationProperty>().ToList().Count > 0)
				{
					result = result + (moreThenOne ? '&' : '?') + "$expand=";
					moreThenOne = true;
					SelectedProperties.OfType<EntityTypeNavigationProperty>().ToList().ForEach(item =>
					{
						result = result + item.Name + ",";
					});
					// Drops the trailing comma left by the loop; the branch runs only with at
					// least one name, so a comma is always there to drop.
					result = result.Substring(0, result.Length - 1);
				}
				if (SelectedProperties.OfType<EntityTypeStructuralProperty>().ToList().Count > 0)
				{
					result = result + (moreThenOne ? '&' : '?') + "$select=";
					moreThenOne = true;
					SelectedProperties.OfType<EntityTypeStructuralProperty>().ToList().ForEach(
						selectedItem =>
						{
							result = result + selectedItem.Name + ",";
						});
					result = result.Substring(0, result.Length - 1);
				}
				// A non-numeric, zero or negative ChunkValue adds no $top.
				if (int.TryParse(ChunkValue, out chunkValue))
				{
					if (chunkValue > 0)
					{
						result = result + (moreThenOne ? '&' : '?') + "$top=" + ChunkValue;
						moreThenOne = true;
					}
				}
			}
			return result;
		}

		private void StartBrowseData()
		{
			var selectedQuery = new BoardConnectorQueryWrapper(new ODataQuery(SelectedCurrentConnection.Connection, QueryName, Statement));
			BrowseData(
				new BrowseDataRequestedMessage
				{
					SelectedQuery = selectedQuery,
					MaxItemNumber = 50
				});
		}

		protected override void BrowseData(BrowseDataRequestedMessage message)
		{
			// Prefers the selected connection and falls back to the query's own. A null result
			// skips the query but still clears IsLoading.
			var conn = (SelectedCurrentConnection == null) ? message.SelectedQuery.Query.Connection as ODataConnection : SelectedCurrentConnection.Connection as ODataConnection;

			var returnedTable = new DataTable();
			var initialWaitH = new EventWaitHandle(false, EventResetMode.ManualReset);

			if (string.IsNullOrEmpty(Statement))
			{
				Statement = message.SelectedQuery.Query.Statement;
			}

			if (conn != null)
			{
				IsLoading = true;
				StatusMessage = "Browsing data started...";

				// A statement without its own $top reads at most the message's number of rows.
				var query = message.SelectedQuery.Query as ODataQuery;
				// For example, "Orders?$select=Id" becomes "Orders?$select=Id&$top=50" and
				// "Orders" becomes "Orders?$top=50"; a MaxItemNumber of 0 or an empty statement
				// leaves the query as it is.
				if (query != null && message.MaxItemNumber != 0 && !string.IsNullOrEmpty(query.Statement) && query.Statement.IndexOf("$top") < 0)
					query = new ODataQuery(query.Connection, query.Name, query.Statement + (query.Statement.Contains("?") ? "&" : "?") + "$top=" + message.MaxItemNumber);
				var th = new Thread(() =>
				{
					ODataService.ExecuteQuery(conn, query, initialWaitH, BoardServerInterface.BoardServerInterface.ExecuteQuery, System.Windows.Threading.Dispatcher.CurrentDispatcher);
					System.Windows.Threading.Dispatcher.Run();
				}) { IsBackground = true, Priority = ThreadPriority.AboveNormal };
				th.Start();
				initialWaitH.WaitOne();
				// TableResult is read only after the handle is set. A null table produces the
				// status text rather than a ShowDataRequestedMessage.
				returnedTable = ODataService.TableResult;

				if (returnedTable != null)
				{
					StatusMessage = "Browsing data ended.";
					MessengerInstance.Send(
						new ShowDataRequestedMessage
						{
							Data = returnedTable
						});
				}
				else
				{
					StatusMessage = "This query returned and empty recordset";
				}
			}
			IsLoading = false;
		}

		/// <summary>
		/// True when the connection name, query name or statement differs from the saved query.
		/// SelectedConnection, SelectedCurrentConnection and SelectedQuery must all be non-null.
		/// </summary>
		public override bool AreQueryChanges()
		{
			var areQueryChanges = false;
			areQueryChanges |= SelectedConnection.Connection.ConnectionName != SelectedCurrentConnection.Connection.ConnectionName;
			areQueryChanges |= QueryName != SelectedQuery.Query.Name;
			areQueryChanges |= Statement != SelectedQuery.Query.Statement;
			return areQueryChanges;
		}

		protected override void SaveQuery(SaveQueryRequestedMessage message)
		{
			if (message.Adapter is ODataAdapter)
			{
				if (SelectedCurrentConnection == null)
					BoardMessageBox.Show("Connection is mandatory.\n\nPlease select a connection.", "OData Extract Query");
				else if (!string.IsNullOrEmpty(QueryName))
				{
					var originalConnectionWrapper = SelectedConnection;

					var selectedConnWrapper = SelectedCurrentConnection;

					var originalQueryWrapper = SelectedQuery;

					// A query whose saved name is the empty string is treated as new.
					var isNewQuery = (SelectedQuery.Query.Name == "") ? true : false;

					ODataQuery query = new ODataQuery(selectedConnWrapper.Connection, QueryName, Statement);
					var newWrappedQuery = new BoardConnectorQueryWrapper(query);

					MessengerInstance.Send(new ApplyQueryRequstedMessage
					{
						NewConnection = selectedConnWrapper,
						NewQueryWrapper = newWrappedQuery,
						OriginalConnection = originalConnectionWrapper,
						OriginalQueryWrapper = originalQueryWrapper,
						IsNewQuery = isNewQuery
					});

					// The saved connection then becomes the baseline, so AreQueryChanges no longer
					// reports the connection switch.
					SelectedConnection = SelectedCurrentConnection;
				}
				else
				{
					BoardMessageBox.Show("Extract Query Name is mandatory.\n\nPlease insert an Extract Query Name.", "OData Extract Query");
				}

			}
		}

		protected override void UpdateCurrentQuery(QueryChangedMessage message)
		{
			_currentQuery = message.CurrentQuery.Query as ODataQuery;
			// Non-OData queries are ignored. Setting SelectedCurrentConnection may log in, and
			// Statement is assigned directly rather than rebuilt, so the stored text is kept as it
			// was saved.
			if (_currentQuery == null)
			{
				return;
			}

			SelectedQuery = message.CurrentQuery;
			SelectedCurrentConnection = message.CurrentConnection;
			Statement = _currentQuery.Statement;
			QueryName = _currentQuery.Name;
			StatusMessage = "Query loaded";
		}

		protected override void UpdateCurrentConnection(ConnectionChangedMessage message)
		{
			// DoWork runs on a thread-pool thread, so login and LoadData do not block the caller;
			// errors inside it are caught and shown from there.
			var worker = new BackgroundWorker();
			worker.DoWork += (s, e) =>
			{
				StatusMessage = "Getting tables information...";
				IsLoading = true;
				Connected = false;
				try
				{
					var selectedQueryName = (SelectedQuery != null) ? SelectedQuery.Query.Name : "";
					var query = new ODataQuery(message.CurrentConnection, selectedQueryName, "");

					// Without a connection the work ends early, without logging in or loading.
					if (query.Connection == null)
					{
						return;
					}

					foreach (var conn in Connections)
					{
						foreach (var item in conn.Queries)
						{
							if (item.Query.Name == query.Name)
							{
								SelectedConnection = conn;
							}
						}
					}
					SelectedConnection = _selectedCurrentConnection;

					// Tables are loaded only after a successful login. LoadData's own reset is
					// followed by ResetFields, so the count prompt and chunk start fresh.
					if (ODataService.Login(SelectedConnection.Connection as ODataConnection, BoardServerInterface.BoardServerInterface.Login))
					{
						LoadData();
						ResetFields();
					}
				}
				catch (System.Exception ex)
				{
					StatusMessage = "Error getting table informations!";

					var detailsException = string.IsNullOrWhiteSpace(ex.Message) ? "Unable to get table info" : ex.Message;
					BoardMessageBox.Show(detailsException, "An error has occurred", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			};

			// RunWorkerCompleted runs however DoWork ended, including after the early return and
			// the caught exception, and always sets Connected to true.
			worker.RunWorkerCompleted += (s, e) =>
			{
				StatusMessage = "Tables informations retrieved";
				IsLoading = false;
				Connected = true;
			};

			worker.RunWorkerAsync();
		}

		#endregion
	}
}
