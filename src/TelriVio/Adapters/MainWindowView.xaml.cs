/*
 * Binds the main window's markup to the view model it is given, and adds no logic of its own.
 */
using System.Windows.Controls;
using BoardSharedStructures;
using TelriVio.Adapters;

namespace TelriVio.Adapters
{
	/// <summary>
	/// Interaction logic for MainWindowView.xaml
	/// </summary>
	public partial class MainWindowView: UserControl
	{
		public MainWindowView(MainWindowViewModel model)
			: base()
		{
			InitializeComponent();
			DataContext = model;
		}
	}
}
