/*
 * A folder chooser that fetches the remote capsule tree from the server once, at construction, and
 * shows it in FPicker. Path raises PropertyChanged on every set. Double-clicking an item and
 * pressing OK both run the same check: the path must be non-empty and the picker must not have a
 * file selected. When the check fails, the OK Click event is marked handled.
 */
namespace TelriVio
{
	using System.Windows;
	using System.Windows.Controls;
	using BoardUtilities;
	using BoardClientLibrary;
	using BoardSharedStructures;

	/// <summary>
	/// Interaction logic
	///	</summary>
	public partial class PickFolderDialog : UserControl, System.ComponentModel.INotifyPropertyChanged
	{
		public string Path
		{
			get { return this._path; }
			set
			{
				this._path = value;
				this.NotifyPropertyChanged("Path");
			}
		}

		public Button OkButton
		{
			get { return this.ButtonOk; }
		}

		public Button CancelButton
		{
			get { return this.ButtonCancel; }
		}

		#region Constructors
		public PickFolderDialog()
		{
			this.InitializeComponent();

			// The tree is fetched from the server here, after InitializeComponent, because FPicker
			// must already exist to receive it on the next line.
			this._remoteStructure = BoardServerInterface.BoardServerInterface.GetCapsulesTreeIgnorePreferences();
			this.FPicker.SetRemoteMode(this._remoteStructure, false);
		}
		#endregion



		#region Event Handlers
		private void FPicker_ItemDoubleClicked(object sender, RoutedEventArgs e)
		{
			// This test matches IsDataValid's, so a double-click on a file or an empty selection
			// is dropped quietly instead of showing the warning box.
			if (string.IsNullOrEmpty(this.Path) || this.FPicker.IsFileSelected)
			{
				// Ignore it
				e.Handled = true;
				return;
			}

			// Raising Click on ButtonOk runs every Click handler on that button, including
			// ButtonOk_Click, so a valid double-click behaves exactly like pressing OK.
			this.ButtonOk.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
		}

		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			if (!this.IsDataValid())
			{
				e.Handled = true;
			}
		}
		#endregion



		#region Private Methods
		/// <summary>
		/// Checks that a folder, not a file, has been selected.
		/// </summary>
		/// <returns>True if the Path is a valid folder.</returns>
		private bool IsDataValid()
		{
			// An empty path and a selected file are both rejected, and the same message is shown
			// for either.
			if (string.IsNullOrEmpty(this.Path) || this.FPicker.IsFileSelected)
			{
				BoardMessageBox.Show("Please select a folder.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
				return false;
			}

			return true;
		}
		#endregion

		#region Private Members
		private FullSelectableDirectory _remoteStructure;
		private string _path;
		#endregion Private Members
		#region INotifyPropertyChanged Implementation
		/// <summary>
		/// PropertyChanged event implementation
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Notifies the changes of the prop.
		/// </summary>
		/// <param name="info">Property of interest.</param>
		protected virtual void NotifyPropertyChanged(string info)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
		}
		#endregion
	}
}
