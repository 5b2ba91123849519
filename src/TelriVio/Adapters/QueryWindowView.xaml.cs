/*
 * Binds the query list to its view model: a selection change sets SelectedQuery, and a
 * double-click passes the selected item to SelectQuery.
 */
using System.Windows.Controls;
using BoardSharedStructures;
using System.Windows.Input;

namespace TelriVio.Adapters
{
	/// <summary>
	/// Interaction logic for QueryWindowView.xaml
	/// </summary>
	public partial class QueryWindowView: UserControl
	{
		public QueryWindowView(QueryWindowViewModel model)
			: base()
		{
			InitializeComponent();
			DataContext = model;
		}

		private void DataListViewConnector_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var listView = sender as ListView;
			var item = listView.SelectedItem;
			// A double-click with no item selected does nothing.
			if (item != null)
			{
				((QueryWindowViewModel)DataContext).SelectQuery(item);
			}
		}

		private void DataListViewConnector_MouseDown(object sender, SelectionChangedEventArgs e)
		{
			var listView = sender as ListView;
			var item = listView.SelectedItem as BoardConnectorQueryWrapper;
			// An empty selection, or an item that is not a BoardConnectorQueryWrapper, leaves
			// SelectedQuery as it was.
			if (item != null)
			{
				((QueryWindowViewModel)DataContext).SelectedQuery = item;
			}
		}
	}
}
