/*
 * Hosts a connector screen whose behaviour lives in a ConnectorMainViewModel set as the
 * DataContext. The constructor stores a refresh callback and hooks Unloaded. Init records the
 * database name in the static AdaptersFactoryForClient.DatabaseName, builds the view model with
 * that callback, and hands it the query and result viewer. The two link handlers turn clicks into
 * connection or query operation requests on the view model, so Init must run before either link is
 * clicked. On unload the view model is cleaned up and detached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoardSharedStructures;
using BoardClientLibrary;

namespace TelriVio.Adapters
{
    /// <summary>
    /// Interaction logic for BoardConnectorView
    /// </summary>
    public partial class BoardConnectorView : UserControl
    {
        private string _dbName;
        private BoardConnectorQuery _query;

        /// <summary>
        /// Passed unchanged to every view model that Init creates.
        /// </summary>
        private Action OnRefreshAction;
        
        public BoardConnectorQuery Query
        {
            get { return _query; }
            set { _query = value; }
        }

        public Button CloseButton
        {
            get { return ButtonClose; }
        }

        public BoardConnectorView(Action onRefreshAction)
        {
            OnRefreshAction = onRefreshAction;
            InitializeComponent();

            // Releasing the view model depends on this subscription, since nothing else here calls
            // Cleanup.
            this.Unloaded += new RoutedEventHandler(BoardConnectorView_Unloaded);
        }

        /// <summary>
        /// Cleans up the view model and drops the DataContext when the view leaves the tree. If
        /// there is no view model (Init not run, or already unloaded), only the DataContext is cleared.
        /// </summary>
        private void BoardConnectorView_Unloaded(object sender, RoutedEventArgs e)
        {
            ConnectorMainViewModel viewModel = this.DataContext as ConnectorMainViewModel;
            if (viewModel != null) viewModel.Cleanup();
            this.DataContext = null;
            
            // Forces a full garbage collection each time the view unloads.
            System.GC.Collect();
        }

        public void Init(string dbName, BoardConnectorQuery query, IBoardResultViewer resultWindow)
        {
            _dbName = dbName;
            _query = query;
            // A static setting shared by all views, so whichever view called Init last decides its
            // value.
            AdaptersFactoryForClient.DatabaseName = dbName;
            // Each call replaces the DataContext with a new view model, so calling Init again
            // starts from fresh state.
            this.DataContext = new ConnectorMainViewModel(OnRefreshAction);
            (this.DataContext as ConnectorMainViewModel).Init(_dbName, query, resultWindow);
        }

        private void NewConnectionLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as ConnectorMainViewModel).NewOperationRequest(new NewOperationRequestMessage() { OperationType = BoardConnectorOperationType.Connection});
        }

        private void NewQueryLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as ConnectorMainViewModel).NewOperationRequest(new NewOperationRequestMessage() { OperationType = BoardConnectorOperationType.Query });
        }
    }
}
