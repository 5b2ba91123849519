/*
 * Holds the connection list state for a connector adapter and turns the new, edit and delete
 * commands into messenger messages instead of acting on connections itself. CurrentConnection is
 * the shared selection: the view sets it on a selection change, SelectConnection sets it on a
 * double click, and EditConnection and DeleteConnection read it. Editing sends two messages in
 * order: first a switch to the connection panel, then a ManageCurrentConnectionCommand carrying
 * the inner Connection rather than the wrapper.
 */
using BoardSharedStructures;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace TelriVio.Adapters
{
	public class ConnectionWindowViewModel : ExtendedViewModelBase
	{
		private BoardConnectorAdapter _currentAdapter;
		private BoardConnectorConnectionWrapper _currentConnection;
		protected ObservableCollection<BoardConnectorConnectionWrapper> _connections;
		private string _dbName;
		private UserControl _connectionPanel;

		public RelayCommand EditConnectionCommand { get; private set; }
		public RelayCommand DeleteConnectionCommand { get; private set; }
		public RelayCommand NewConnectionCommand { get; private set; }

		/// <summary>
		/// Returns false here; a subclass override replaces this result to report pending
		/// connection edits.
		/// </summary>
		public virtual bool AreConnectionChanges()
		{
			return false;
		}

		public UserControl ConnectionPanel
		{
			get
			{
				return _connectionPanel;
			}
			set
			{
				_connectionPanel = value;
				this.RaisePropertyChanged(() => this.ConnectionPanel);
			}
		}
		public BoardConnectorConnectionWrapper CurrentConnection
		{
			get
			{
				return _currentConnection;
			}
			set
			{
				_currentConnection = value;
				this.RaisePropertyChanged(() => this.CurrentConnection);
				// IsSelectedConnection is computed from CurrentConnection, so its change notice is
				// raised here; bindings to it would otherwise not refresh.
				this.RaisePropertyChanged(() => this.IsSelectedConnection);
			}
		}
		public string DbName
		{
			get
			{
				return _dbName;
			}
			set
			{
				_dbName = value;
			}
		}

		public ConnectionWindowViewModel(BoardConnectorAdapter value, string dbName, BoardConnectorConnectionWrapper selectedConnection)
		{
			this.CurrentAdapter = value;
			this.DbName = dbName;
			this.CurrentConnection = selectedConnection;
			this.NewConnectionCommand = new RelayCommand(() => this.NewConnection());
			this.EditConnectionCommand = new RelayCommand(() => this.EditConnection());
			this.DeleteConnectionCommand = new RelayCommand(() => this.DeleteConnection());
		}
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
		public BoardConnectorAdapter CurrentAdapter
		{
			get
			{
				return _currentAdapter;
			}
			set
			{
				_currentAdapter = value;
				this.RaisePropertyChanged(() => this.CurrentAdapter);
			}
		}

		/// <summary>
		/// Posts a delete request with the current selection, which may be null. Nothing is removed
		/// from Connections here.
		/// </summary>
		private void DeleteConnection()
		{
			this.MessengerInstance.Send(
				new DeleteConnectionRequestedMessage()
				{
					CurrentConnection = this.CurrentConnection
				});
		}
		private void EditConnection()
		{
			if (this.CurrentConnection == null)
			{
				return;
			}
			this.SendCommandEditConnection(this.CurrentConnection);
		}
		private void NewConnection()
		{
			this.MessengerInstance.Send(
				new NewOperationRequestMessage()
				{
					OperationType = BoardConnectorOperationType.NewConnection
				});
		}
		/// <summary>
		/// The view calls this on double click with the list's selected item. An object that is not
		/// a wrapper becomes null through the as cast and is stored as the selection.
		/// </summary>
		public void SelectConnection(object o)
		{

			var connection = o as BoardConnectorConnectionWrapper;
			this.CurrentConnection = connection;
			this.SendCommandEditConnection(connection);
		}
		private void SendCommandEditConnection(BoardConnectorConnectionWrapper connection)
		{
			this.MessengerInstance.Send(
				new SwitchToConnectionPanelMessage()
				{
					connection = connection
				});

			this.MessengerInstance.Send(
				new ManageCurrentConnectionCommand()
				{
					CurrentConnection = connection.Connection
				});
		}

		public bool IsSelectedConnection
		{
			get
			{
				return this.CurrentConnection != null;
			}
		}
	}
}
