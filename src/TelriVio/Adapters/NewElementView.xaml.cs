/*
 * Binds the new-element form to its view model and makes its cancel button available to outside
 * code.
 */
using System.Windows.Controls;
using BoardClientLibrary;
using BoardSharedStructures;
using System.Windows;
using BoardUtilities.Globalization;

namespace TelriVio.Adapters
{
	/// <summary>
	/// Interaction logic for NewElementView.xaml
	/// </summary>
	public partial class NewElementView: UserControl
	{
		public NewElementView(NewElementViewModel model)
			: base()
		{
			InitializeComponent();
			DataContext = model;
		}

		/// <summary>
		/// Returns the btnCancel control declared in the markup.
		/// </summary>
		public Button CloseButton
		{
			get
			{
				return btnCancel;
			}
		}

	}
}
