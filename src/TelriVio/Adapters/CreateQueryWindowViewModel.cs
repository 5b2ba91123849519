/*
 * Starts a query from a chosen connection. Setting SelectedConnection to a non-null wrapper looks
 * up the adapter container with the same AdapterName and asks its adapter for a new query on that
 * connection. The new query is sent twice, first as SwitchToQueryPanelMessage and then as
 * QueryChangedMessage, both carrying the chosen connection. A null assignment sends nothing.
 */
using BoardSharedStructures;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace TelriVio.Adapters
{
	public class CreateQueryWindowViewModel : AdapterViewModelBase
	{
		private ObservableCollection<BoardConnectorConnectionWrapper> _connections;
		private BoardConnectorConnectionWrapper _selectedConnection;
		private List<BoardConnectorContainerWrapper> _adapters;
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
		public ObservableCollection<BoardConnectorConnectionWrapper> Connections
		{
			get
			{
				return _connections;
			}
			set
			{
				_connections = value;
			}
		}

		public BoardConnectorConnectionWrapper SelectedConnection
		{
			get
			{
				return _selectedConnection;
			}
			set
			{
				if (value != null)
				{
					BoardConnectorQueryWrapper newQueryWrapper = null;

					newQueryWrapper = new BoardConnectorQueryWrapper(
					  this.Adapters.ToList().Where(x => x.AdapterName == value.AdapterName).First().Adapter.GetNewQuery(value.Connection));

					this.MessengerInstance.Send(
						new SwitchToQueryPanelMessage()
						{
							SelectedQuery = newQueryWrapper,
							SelectedConnection = value
						});
					this.MessengerInstance.Send(
						new QueryChangedMessage()
						{
							CurrentConnection = value,
							CurrentQuery = newQueryWrapper
						});
				}
			}
		}
	}
}
