/*
 * Binds the create-query form to its view model and copies the connection chosen in the combo box
 * into it.
 */
using System.Windows.Controls;
using BoardClientLibrary;
using BoardSharedStructures;

namespace TelriVio.Adapters
{
	/// <summary>
	/// Interaction logic for CreateQueryWindowView.xaml
	/// </summary>
	public partial class CreateQueryWindowView: UserControl
	{
		public CreateQueryWindowView(CreateQueryWindowViewModel model)
			: base()
		{
			InitializeComponent();
			DataContext = model;
		}

		/// <summary>
		/// An empty selection, or an item that is not a connection wrapper, sets SelectedConnection
		/// to null.
		/// </summary>
		private void ConnectionsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			((CreateQueryWindowViewModel)DataContext).SelectedConnection = ((AutocompleteComboBox)sender).SelectedItem as BoardConnectorConnectionWrapper;
		}
	}
}
