using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BoardSharedStructures;
using System.Windows;
using GalaSoft.MvvmLight;
using TelriVio.FastTrack.ViewModelUtils;
using BoardSharedStructures.FastTrack;
using GalaSoft.MvvmLight.CommandWpf;
using BoardBaseClasses;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio.FastTrack.ViewModel
{
    /// <summary>
    /// Contains all common functionality for query controls, i.e. SQLTable and NonSQLTable
    /// </summary>
    public abstract class QueryViewModelBase : FederatorViewModelBase
    {
        #region Members

        private SqlQuery _query;
        private bool _isExpanded;
        private string _connection;
        private string _activeConnection;
        private ObservableCollection<string> _availableTables;
        private string _tablesSearch;
        private ObservableCollection<string> _fieldNamesForEntities;
        private ObservableCollection<string> _fieldNamesForCubes;

        #endregion //Members

        #region Public Properties

        /// <summary>
        /// Gets the query.
        /// </summary>
        public SqlQuery Query
        {
            get { return _query; }
            private set
            {
                _query = value;
                RaisePropertyChanged("Query");
            }
        }

        /// <summary>
        /// Gets the fields.
        /// </summary>
        public ObservableCollection<FieldViewModel> Fields { get; private set; }

        public IEnumerable<FieldViewModel> FilteredFields
        {
            get
            {
                // Ignored fields are hidden only after ExcludeIgnoredFieldsCommand has run;
                // ShowAllFieldsCommand turns the filter off again.
                if (!ExcludeIgnoredFields)
                    return Fields;

                // Filtering is lazy: the result is evaluated against Fields whenever the binding
                // enumerates it.
                return Fields.Where(x => x.FieldTypeWrapper != FieldTypeWrapper.Ignore);
            }
        }

        /// <summary>
        /// Gets or sets a bool marking whether ignored fields should be excluded from the FilteredFields property
        /// </summary>
        private bool ExcludeIgnoredFields { get; set; }

        /// <summary>
        /// Gets a unique identifier for this query.
        /// </summary>
        public Guid Guid { get; private set; }

        /// <summary>
        /// Gets or sets the name of the query.
        /// </summary>
        public string Name { get { return Query.QueryTitle; } set { Query.QueryTitle = value; RaisePropertyChanged("Name"); } }

        /// <summary>
        /// Gets or sets a value indiciating whether this query is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return Query.IsSelected; }
            set { Query.IsSelected = value; RaisePropertyChanged("IsSelected"); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; RaisePropertyChanged("IsExpanded"); }
        }

        /// <summary>
        /// Gets the command for changing the fields mode
        /// </summary>
        public RelayCommand<FieldViewModel> ChangeFieldModeCommand { get; private set; }

        public RelayCommand ShowAllFieldsCommand { get; private set; }

        public RelayCommand ExcludeIgnoredFieldsCommand { get; private set; }

        /// <summary>
        /// Gets or sets a boolean value indicating whether the query will be executed in 
        /// test mode (i.e. will retrieve up to TestModeTop records for the query)
        /// </summary>
        public bool TestMode
        {
            get { return Query.Settings.SampleMode; }
            set { Query.Settings.SampleMode = value; RaisePropertyChanged("TestMode"); }
        }

        /// <summary>
        /// Gets or sets the top count to be used in test mode
        /// </summary>
        public int TestModeTop
        {
            get { return Query.Settings.SampleTopNr; }
            set { Query.Settings.SampleTopNr = value; RaisePropertyChanged("TestModeTop"); }
        }

        /// <summary>
        /// Gets or sets a bool indicating whether Entities are to be updated/created
        /// </summary>
        public bool LoadEntities
        {
            get { return Query.Settings.LoadEntities; }
            set { Query.Settings.LoadEntities = value; RaisePropertyChanged("LoadEntities"); }
        }

        /// <summary>
        /// Returns a bool value indicating whether In FactRowsAndDimensionCode mode hierarchies will be created for multiple
        /// dimension code fields of a query (true) or each dimension code column with be loaded as one single flat dimension (false).  
        /// </summary>
        public bool CreateHierarchies
        {
            get { return Query.Settings.CreateHierarchies; }
            set
            {
                Query.Settings.CreateHierarchies = value;
                RaisePropertyChanged("CreateHierarchies");
            }
        }

        /// <summary>
        /// Gets or sets the maximum item number multiplier used with in Fact Rows and Dimnension Codes mode. The maximum 
        /// item number is calculated by this factor times the number of fact rows.
        /// </summary>
        public double MaxItemNrMultiplier
        {
            get { return Query.Settings.MaxItemNrMultiplier; }
            set
            {
                Query.Settings.MaxItemNrMultiplier = value;
                RaisePropertyChanged("MaxItemNrMultiplier");
            }
        }

        /// <summary>
        /// Gets or sets current sparsity upper limit in percent (0 - 1.0)
        /// </summary>
        public double SparsityUpperLimit
        {
            get { return Query.Settings.SparsityUpperLimit; }
            set
            {
                Query.Settings.SparsityUpperLimit = value;
                RaisePropertyChanged("SparsityUpperLimit");
            }
        }

        /// <summary>
        /// Provides creation options for Fact Nodes
        /// </summary>
        public CubeVersionsCreationMode AggregatedVersions
        {
            get { return Query.Settings.AggregatedVersions; }
            set
            {
                Query.Settings.AggregatedVersions = value;
                RaisePropertyChanged("AggregatedVersions");
            }
        }

        /// <summary>
        /// Gets or sets a boolean value indicating whether sparsity shall be determined.
        /// </summary>
        public bool ScanForSparsity
        {
            get { return Query.Settings.ScanForSparsity; }
            set
            {
                Query.Settings.ScanForSparsity = value;
                RaisePropertyChanged("ScanForSparsity");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the query has an active connection.
        /// </summary>
        public bool IsConnected { get { return !String.IsNullOrWhiteSpace(Connection) && !String.IsNullOrWhiteSpace(ActiveConnection) && this.Connection == this.ActiveConnection; } }

        /// <summary>
        /// Gets a value indicating whether the query has a connection assigned, but the connection is not yet established.
        /// </summary>
        public bool CanConnect { get { return !IsConnected && this.Connection != null; } }

        /// <summary>
        /// Gets or sets the name of the connection to be used by the query.
        /// </summary>
        public string Connection
        {
            get
            {
                // The name stored on the query is adopted only if it is still among the available
                // connections, and only once: after that the cached value wins, even if it is
                // later set to null by a status message.
                if (this._connection == null && this.Query != null && this.Query.Connection != null && Main.AvailableConnections.Contains(this.Query.Connection.ConName))
                    _connection = this.Query.Connection.ConName;

                return _connection;
            }
            // IsConnected and CanConnect both depend on this value, so bindings to them are
            // notified here as well.
            set { this._connection = value; RaisePropertyChanged("Connection"); RaisePropertyChanged("IsConnected"); RaisePropertyChanged("CanConnect"); }
        }

        /// <summary>
        /// Gets or sets the name of the connection that is currently established for the query.
        /// </summary>
        public string ActiveConnection
        {
            get { return _activeConnection; }
            // Same dependency as Connection: IsConnected compares the two names, so both derived
            // flags must be re-raised.
            set { _activeConnection = value; RaisePropertyChanged("ActiveConnection"); RaisePropertyChanged("IsConnected"); RaisePropertyChanged("CanConnect"); }
        }

        /// <summary>
        /// Gets or sets the list of available tables (will only be populated for SQLTable)
        /// </summary>
        public ObservableCollection<string> AvailableTables
        {
            get { return _availableTables; }
            set { _availableTables = value; RaisePropertyChanged("AvailableTables"); RaisePropertyChanged("AvailableTablesFiltered"); }
        }

        /// <summary>
        /// Gets or sets the search text for the list of tables
        /// </summary>
	    public string TablesSearch
        {
            get { return _tablesSearch; }
            set { _tablesSearch = value; RaisePropertyChanged("TablesSearch"); RaisePropertyChanged("AvailableTablesFiltered"); }
        }

        /// <summary>
        /// Gets the available tables filtered with the search text (or all the tables if the search text is empty)
        /// </summary>
        public ObservableCollection<string> AvailableTablesFiltered
        {
            get
            {
                // Never returns null, so a binding before the first table list arrives gets an
                // empty list.
                if (this._availableTables == null)
                    return new ObservableCollection<string>();
                // With no search text the live AvailableTables collection itself is returned
                // rather than a copy.
                if (string.IsNullOrWhiteSpace(TablesSearch))
                    return AvailableTables;
                // Case-insensitive substring match; a fresh collection is returned on each read,
                // so items added to AvailableTables afterwards are not reflected until the search
                // text or the table list changes.
                return new ObservableCollection<string>(_availableTables.Where(t => t.ToLowerInvariant().Contains(TablesSearch.ToLowerInvariant())));
            }
        }

        /// <summary>
        /// Gets or sets the SQL Statement.
        /// </summary>
        public string SqlStatement
        {
            get { return Query.SQLCommand; }
            set
            {
                Query.SQLCommand = value;
                RaisePropertyChanged("SqlStatement");
            }
        }

        /// <summary>
        /// Gets the field names currently defined for this and all other queries and dimensions
        /// 
        /// This is used by the combo boxes that allow the user to pick existing fields for the
        /// dimension field definition
        /// </summary>
        public ObservableCollection<string> FieldNamesForEntities
        {
            get { return _fieldNamesForEntities; }
            set
            {
                _fieldNamesForEntities = value;
                RaisePropertyChanged("FieldNamesForEntities");
            }
        }

        /// <summary>
        /// Gets the measure field names currently defined for this and all other queries and dimensions
        /// 
        /// This is used by the combo boxes that allow the user to pick existing fields for the
        /// dimension field definition
        /// </summary>
        public ObservableCollection<string> FieldNamesForCubes
        {
            get { return _fieldNamesForCubes; }
            set
            {
                _fieldNamesForCubes = value;
                RaisePropertyChanged("FieldNamesForCubes");
            }
        }

        /// <summary>
        /// Gets the command that starts editing the connection.
        /// </summary>
        public RelayCommand EditConnectionCommand { get; private set; }

        /// <summary>
        /// Gets the command that creates a new connection.
        /// </summary>
        public RelayCommand CreateConnectionCommand { get; private set; }

        /// <summary>
        /// Gets the command that removes the query from the query list.
        /// </summary>
        public RelayCommand RemoveSelectedQueryCommand { get; private set; }

        /// <summary>
        /// Gets the command that runs a single query.
        /// </summary>
        public RelayCommand RunSingleQueryCommand { get; private set; }

        /// <summary>
        /// Gets the command that establishes the connection.
        /// </summary>
        public RelayCommand ConnectCommand { get; private set; }

        /// <summary>
        /// Gets the command that duplicate the query in the query list.
        /// </summary>
        public RelayCommand DuplicateQueryCommand { get; private set; }

        /// <summary>
        /// Gets the command that drags the query in the query list.
        /// </summary>
        public RelayCommand DragQueryCommand { get; private set; }

        #endregion //Public Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the QueryViewModelBase class.
        /// </summary>
        protected QueryViewModelBase(SqlQuery query, MainViewModel main)
            : base(main)
        {
            Query = query;

            // Settings must exist before any settings-backed property is read, because those
            // getters dereference Query.Settings without a null check.
            if (query.Settings == null)
                query.Settings = new QuerySettings();

            // A new Guid per instance is the address used by SqlManager replies; messages carrying
            // another Destination are ignored, so two view models over the same query do not share
            // replies.
            Guid = Guid.NewGuid();
            Fields = new ObservableCollection<FieldViewModel>();

            this.RemoveSelectedQueryCommand = new RelayCommand(() => Messenger.Default.Send(new RemoveQueryMessage(this)));
            this.DuplicateQueryCommand = new RelayCommand(() => Messenger.Default.Send(new DuplicateQueryMessage(this)));
            this.DragQueryCommand = new RelayCommand(() => Messenger.Default.Send(new DragQueryMessage(this)));
            // Runs only this view model's query, wrapped as a one-item list for the shared run
            // message.
            this.RunSingleQueryCommand = new RelayCommand(() => Messenger.Default.Send(new RunSelectedQueriesMessage(new List<SqlQuery>() { Query })));

            this.ExcludeIgnoredFieldsCommand = new RelayCommand(() =>
            {
                ExcludeIgnoredFields = true;
                RaisePropertyChanged("FilteredFields");
            });

            this.ShowAllFieldsCommand = new RelayCommand(() =>
            {
                ExcludeIgnoredFields = false;
                RaisePropertyChanged("FilteredFields");
            });

            // Editing is allowed only when a connection name is set; CreateConnectionCommand has
            // no such condition.
            this.EditConnectionCommand = new RelayCommand(() => Main.SqlManager.EditProtocol(Connection, Main.CurrentDatabase, Guid), () => !String.IsNullOrEmpty(Connection));

            this.CreateConnectionCommand = new RelayCommand(() => Main.SqlManager.CreateProtocol(Main.CurrentDatabase, Guid));

            this.ConnectCommand = new RelayCommand(() =>
            {
                // Whitespace-only names are not sent to SqlManager; the command stays enabled and
                // simply does nothing.
                if (!String.IsNullOrWhiteSpace(this.Connection))
                    Main.SqlManager.Connect(Main.CurrentDatabase, Connection, Guid);
            });

            // Cycles the field's mode on each click: measures and external ids toggle Included and
            // Info, properties rotate Included, Lookup, Sort and back. Any other field type, or a
            // mode outside that cycle, leaves the mode unchanged.
            this.ChangeFieldModeCommand = new RelayCommand<FieldViewModel>(e =>
            {
                switch (e.Field.FieldType)
                {
                    default:
                        return;
                    case FieldType.Measure:
                        switch (e.Mode)
                        {
                            case FieldMode.Included:
                                e.Mode = FieldMode.Info;
                                return;
                            case FieldMode.Info:
                                e.Mode = FieldMode.Included;
                                return;
                        }
                        return;
                    case FieldType.Property:
                        switch (e.Mode)
                        {
                            case FieldMode.Included:
                                e.Mode = FieldMode.Lookup;
                                return;
                            case FieldMode.Lookup:
                                e.Mode = FieldMode.Sort;
                                return;
                            case FieldMode.Sort:
                                e.Mode = FieldMode.Included;
                                return;
                        }
                        return;
                    case FieldType.ExternalId:
                        switch (e.Mode)
                        {
                            case FieldMode.Included:
                                e.Mode = FieldMode.Info;
                                return;
                            case FieldMode.Info:
                                e.Mode = FieldMode.Included;
                                return;
                        }
                        return;
                }
            });

            Messenger.Default.Register<StatusChangedMessage>(this, message =>
            {
                if (message.Destination == Guid)
                {
                    // The query model is updated first so that ExecuteStatement below and later
                    // commands see the connection from the message.
                    Query.Connection = message.Connection;
                    Connection = message.Connection == null ? null : message.Connection.ConName;
                    if (message.IsConnected)
                    {
                        // Setting ActiveConnection equal to Connection is what makes IsConnected
                        // true.
                        ActiveConnection = message.Connection == null ? null : message.Connection.ConName;

                        // If there is a SQL statement defined for the query, try to create a metadata representation for the table(s)
                        if (!String.IsNullOrWhiteSpace(SqlStatement))
                            Main.SqlManager.ExecuteStatement(Main.CurrentDatabase, SqlStatement, message.Connection, Guid, false);
                    }
                    else
                    {
                        // On disconnect the table list is emptied rather than set to null, keeping
                        // AvailableTablesFiltered bound to a collection.
                        ActiveConnection = null;
                        AvailableTables = new ObservableCollection<string>();
                    }
                    // The panel expands on connect and collapses on disconnect.
                    IsExpanded = message.IsConnected;
                }
            });

            Messenger.Default.Register<AvailableSqlTablesMessage>(this, message =>
            {
                if (message.Destination == Guid)
                    AvailableTables = new ObservableCollection<string>(message.Tables);
            });
        }

        #endregion //Constructors

        #region Overrides

        /// <summary>
        /// Called when this object is no longer needed.
        /// </summary>
        public override void Cleanup()
        {
            // Delete child objects
            if (Fields != null)
            {
                // Child view models are cleaned up before the list is cleared so their own
                // registrations are released.
                foreach (var field in Fields)
                    field.Cleanup();

                Fields.Clear();
            }

            base.Cleanup();

            // Unregistering stops the messenger from delivering replies to a disposed view model.
            Messenger.Default.Unregister<StatusChangedMessage>(this);
            Messenger.Default.Unregister<AvailableSqlTablesMessage>(this);
        }

        #endregion //Overrides

        /// <summary>
        /// Rebuilds both name lists from the data dictionary of the current database and from the
        /// fields of every query. Names are compared ignoring case, so "Sales" and "sales" appear
        /// once, and each list is sorted alphabetically.
        /// </summary>
        public void RefreshFieldNames()
        {
            // Collect the names of dimension and measure columns
            var currentDatabase = Main.CurrentDatabase;

            var entityNames = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            var cubeNames = new HashSet<String>(StringComparer.OrdinalIgnoreCase);

            // Add entity and cube extensions
            if (BoardContext.Current.AvailableDatabases.Contains(currentDatabase))
            {
                // Only databases known to the context are asked for a dictionary; a null
                // dictionary leaves only the query field names.
                var dataDictionary = BoardContext.Current.GetDataDictionary(currentDatabase);
                if (dataDictionary != null)
                {
                    foreach (var entity in dataDictionary.Entities_NormalAll)
                        entityNames.Add(entity.Extended);

                    foreach (var cube in dataDictionary.Cubes)
                        cubeNames.Add(cube.Extended);
                }
            }

            // Add measures and dims from all queries
            if (Main != null && Main.Queries != null)
            {
                // Null queries and null fields are skipped.
                foreach (var query in Main.Queries.Queries.Where(x => x != null))
                {
                    foreach (var field in query.Fields.Where(x => x != null))
                    {
                        // Name is based on AsName if possible and FieldName otherwise
                        if (!string.IsNullOrWhiteSpace(field.AsName))
                        {
                            // A non-blank AsName takes precedence; FieldName is used only when
                            // AsName is blank. Code fields feed the entity list, cube or ROLAP
                            // fields the cube list, all others neither.
                            if (field.IsCode)
                                entityNames.Add(field.AsName);
                            else if (field.IsCube || field.IsRolap)
                                cubeNames.Add(field.AsName);
                        }
                        else if (!string.IsNullOrWhiteSpace(field.FieldName))
                        {
                            if (field.IsCode)
                                entityNames.Add(field.FieldName);
                            else if (field.IsCube || field.IsRolap)
                                cubeNames.Add(field.FieldName);
                        }
                    }
                }
            }

            // Update observable lists
            FieldNamesForEntities = new ObservableCollection<string>(entityNames.OrderBy(x => x));
            // New collections are assigned rather than updated in place, so property-change
            // notifications are raised for the combo boxes.
            FieldNamesForCubes = new ObservableCollection<string>(cubeNames.OrderBy(x => x));
        }

        public override void OnDatabaseChanged()
        {
            base.OnDatabaseChanged();

            // Do we have a database at all?
            if (!string.IsNullOrWhiteSpace(Main.CurrentDatabase))
                RefreshFieldNames();
        }
    }
}
