/*
 * Code-behind that builds the create-connection control and binds it to the view model passed in.
 */
using BoardSharedStructures;
using System.Windows;
using System.Windows.Controls;

namespace TelriVio.Adapters
{
	/// <summary>
	/// Interaction logic for CreateConnectionWindowView.xaml
	/// </summary>
	public partial class CreateConnectionWindowView : UserControl
    {
		public CreateConnectionWindowView(CreateConnectionWindowViewModel model)
		{
			InitializeComponent();
			this.DataContext = model;
		}
	}
}
