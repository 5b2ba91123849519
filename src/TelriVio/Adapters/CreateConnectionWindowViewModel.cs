/*
 * Offers the available adapter containers and, on command, builds a new connection wrapper from
 * the chosen one. The command parameter carries the container, and its adapter's GetNewConnection
 * supplies the connection. The result is announced first by ManageCurrentConnectionCommand and
 * then by SwitchToConnectionPanelMessage with the whole wrapper.
 */
using BoardSharedStructures;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;

namespace TelriVio.Adapters
{
	public class CreateConnectionWindowViewModel : AdapterViewModelBase
	{
		private List<BoardConnectorContainerWrapper> _adapters;

		public RelayCommand<object> NewConnectionCommand { get; private set; }

		public CreateConnectionWindowViewModel(List<BoardConnectorContainerWrapper> adapters)
		{
			this.Adapters = adapters;
			this.NewConnectionCommand = new RelayCommand<object>((o) => this.NewConnection(o));
		}

		public List<BoardConnectorContainerWrapper> Adapters
		{
			get
			{
				return _adapters;
			}
			set
			{
				_adapters = value;
			}
		}
		private void NewConnection(object o)
		{
			var selectedAdapter = o as BoardConnectorContainerWrapper;
			var wrapper = new BoardConnectorConnectionWrapper();
			wrapper.AdapterName = selectedAdapter.AdapterName;
			wrapper.Connection = selectedAdapter.Adapter.GetNewConnection();
			
			// Manage first and panel switch second is the reverse of the order in
			// ConnectionWindowViewModel's edit path.
			this.MessengerInstance.Send(
				new ManageCurrentConnectionCommand()
				{
					CurrentConnection = wrapper.Connection
				});

			this.MessengerInstance.Send(
					 new SwitchToConnectionPanelMessage()
					 {
						 connection = wrapper
					 });
		}
	}


}
