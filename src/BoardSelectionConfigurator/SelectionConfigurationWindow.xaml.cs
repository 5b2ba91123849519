using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Interfaces;

namespace BoardSelectionConfigurator
{
    /// <summary>
    /// Builds a selection on one or more databases, one tab each. It edits a copy of the given filters,
    /// which the caller reads from ClientFilters once OK closes the window.
    /// </summary>
    public partial class SelectionConfigurationWindow : BoardBindableUserControl, IBoardBaseWindow
    {
        private bool _canExclude = true;
        private bool _isOfficeAddIn;

        public SelectionConfigurationWindow(bool considerUserView, ClientFilters clientFilters, string databaseName)
            : this(considerUserView, clientFilters, databaseName, null)
        {
        }

        /// <param name="doShowTemporalEntities">Whether the time entities can be selected.</param>
        /// <param name="executeInitialSelection">Whether the active elements are computed at once, rather than when first needed.</param>
        public SelectionConfigurationWindow(bool considerUserView, ClientFilters clientFilters, string databaseName, ServerFilters serverFilters,
            bool doShowTemporalEntities = true, bool executeInitialSelection = true)
        {
            InitializeComponent();
            ClientFilters = Cloner.Clone(clientFilters) ?? new ClientFilters();
            ServerFilters = serverFilters;
            if (!string.IsNullOrEmpty(databaseName) && (!ClientFilters.Selections.ContainsKey(databaseName) || ClientFilters.Selections[databaseName] == null))
                ClientFilters.Selections[databaseName] = new List<UserSelection>();
            foreach (var database in ClientFilters.Selections.Keys.ToList())
            {
                GenericSerializableHashtable<int, int> activeCount;
                ClientFilters.ActiveCountSelection.TryGetValue(database, out activeCount);
                List<FilterParams> filters = null;
                if (ServerFilters != null)
                    ServerFilters.Selections.TryGetValue(database, out filters);
                var tab = new SelectionConfigurationTab(considerUserView, ClientFilters.Selections[database], database, activeCount, this, filters, doShowTemporalEntities);
                SelectionTabControl.Items.Add(new TabItem { Header = database, Content = tab, IsSelected = database == databaseName });
            }
            if (executeInitialSelection)
                ExecuteInitialSelection();
        }

        public ClientFilters ClientFilters { get; set; }

        /// <summary>The active elements of each entity, as the server last computed them.</summary>
        public ServerFilters ServerFilters { get; set; }

        public Button OkButton
        {
            get { return Button_Ok; }
        }

        public Button CancelButton
        {
            get { return Button_Cancel; }
        }

        private IEnumerable<SelectionConfigurationTab> Tabs
        {
            get { return SelectionTabControl.Items.Cast<TabItem>().Select(t => (SelectionConfigurationTab)t.Content); }
        }

        /// <summary>Whether elements may be excluded (else only selected).</summary>
        public bool CanExclude
        {
            get { return _canExclude; }
            set
            {
                _canExclude = value;
                foreach (var tab in Tabs)
                    tab.CanExclude = value;
                NotifyPropertyChanged("CanExclude");
            }
        }

        public bool IsOfficeAddIn
        {
            get { return _isOfficeAddIn; }
            set
            {
                _isOfficeAddIn = value;
                foreach (var tab in Tabs)
                    tab.IsOfficeAddIn = value;
                NotifyPropertyChanged("IsOfficeAddIn");
            }
        }

        /// <summary>
        /// Runs a database's selection on the server and keeps the result. A selection "to" an entity
        /// (focus) replaces the selections of the entity's hierarchy with the elements of that entity
        /// they leave active.
        /// </summary>
        public SelectResponse ExecuteSelections(string databaseName, List<UserSelection> userSelection, bool isSelectionTo, int entityIdxTo, bool useSparsity)
        {
            var filters = new ClientFilters();
            filters.Selections[databaseName] = userSelection ?? new List<UserSelection>();
            var response = BoardServerInterface.BoardServerInterface.ExecuteSelection(filters, databaseName);
            if (isSelectionTo && entityIdxTo >= 0)
            {
                var dd = BoardContext.Current.GetDataDictionary(databaseName);
                int tree = dd.GetEntity(entityIdxTo).Tree;
                var active = response.ServerFilters.Selections[databaseName].First(f => f.EntityIdx == entityIdxTo);
                var focused = filters.Selections[databaseName].Where(s => s.EntityIdx != entityIdxTo && (tree == 0 || dd.GetEntity(s.EntityIdx).Tree != tree)).ToList();
                if (active.FilterMode == FiltersTypeEnum.FILTER)
                {
                    var selection = new UserSelection(entityIdxTo, UserSelectionMode.Include);
                    selection.ElementsList.AddRange(active.ElementIdxList.Select(i => new UserSelectionElement(i)));
                    focused.Add(selection);
                }
                filters.Selections[databaseName] = focused;
                response = BoardServerInterface.BoardServerInterface.ExecuteSelection(filters, databaseName);
            }
            ClientFilters.Selections[databaseName] = response.ClientFilters.Selections[databaseName];
            ClientFilters.ActiveCountSelection[databaseName] = response.ClientFilters.ActiveCountSelection[databaseName];
            ClientFilters.IsInitialized = true;
            if (ServerFilters == null)
                ServerFilters = new ServerFilters();
            ServerFilters.Selections[databaseName] = response.ServerFilters.Selections[databaseName];
            ServerFilters.IsInitialized = true;
            return response;
        }

        /// <summary>Computes the active elements of the selections the window was opened with.</summary>
        public void ExecuteInitialSelection()
        {
            foreach (var tab in Tabs)
                tab.ExecuteSelection(tab.CurrentUserSelection, false);
        }
    }

    /// <summary>The content of the dynamic selection dialogs: the selection made, or null to drop it.</summary>
    public interface IDynamicSelectionConfigurationDialog : IOkCancelDialog
    {
        DynamicUserSelection NewUserSelection { get; }
    }
}
