/*
 * Code-behind for the connection list that takes its view model through the constructor and
 * forwards list events to it. A double click opens the selected item through SelectConnection,
 * while a selection change only updates CurrentConnection.
 */
using BoardSharedStructures;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelriVio.Adapters
{
	public partial class ConnectionWindowView : UserControl
    {
		public ConnectionWindowView(ConnectionWindowViewModel model)
		{
			InitializeComponent();
			this.DataContext = model;
		}

		private void DataListViewConnector_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			ListView list = sender as ListView;
			object o = list.SelectedItem;
			if (o != null)
			{
        ((ConnectionWindowViewModel)this.DataContext).SelectConnection(o);

			}
		}
		/// <summary>
		/// Takes SelectionChangedEventArgs. A cleared selection, or an item that is not a
		/// BoardConnectorConnectionWrapper, leaves CurrentConnection unchanged.
		/// </summary>
		private void DataListViewConnector_MouseDown(object sender, SelectionChangedEventArgs e)
		{
			var listView = sender as ListView;
			var o = listView.SelectedItem as BoardConnectorConnectionWrapper;
			if (o != null)
			{
        ((ConnectionWindowViewModel)this.DataContext).CurrentConnection = o;
			}
		}
	}
}
