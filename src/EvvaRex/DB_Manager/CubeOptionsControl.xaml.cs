/*
 * Provides dialog content for one cube's options, with its `DataContext` set to itself so the XAML
 * binds to `Versions` and `CubeCheckSumDictionary`. On first load it runs the cube analysis
 * against the named database's data dictionary. The footer offers Align All, Verify and Close, and
 * each version row carries Extract and Align commands that need a Yes in a confirmation box before
 * the procedure runs. Verify calls the server on a background worker and replaces the checksum
 * dictionary with the result, raising a property change so bound views refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using BoardSharedStructures;
using TelriVio;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using Button = System.Windows.Controls.Button;

namespace EvvaRex.DB_Manager
{
	public partial class CubeOptionsControl : AbstractDBManagerControl
	{
		#region Fields

		/// <summary>
		/// When this is null, `DataDictionary` returns null, and that null is what the first-load
		/// analysis receives.
		/// </summary>
		private string _dbName;
		private Cube _cube;
		private GenericSerializableHashtable<int, double> _cubeCheckSumDictionary;

		private Button _alignAllButton;
		private Button _verifyButton;
		private Button _quitButton;

		#endregion
		#region Properties

		/// <summary>
		/// Created empty on first read, so bindings see an empty table rather than null before
		/// Verify has run.
		/// </summary>
		public GenericSerializableHashtable<int, double> CubeCheckSumDictionary
		{
			get
			{
				if (_cubeCheckSumDictionary == null)
				{
					_cubeCheckSumDictionary = new GenericSerializableHashtable<int, double>();
				}
				return _cubeCheckSumDictionary;
			}
			// Private because only the Verify completion replaces the table, and it replaces it
			// whole; the notification is what makes bound views refresh.
			private set
			{
				_cubeCheckSumDictionary = value;
				NotifyPropertyChanged("CubeCheckSumDictionary");
			}
		}

		/// <summary>
		/// Builds a fresh copy of `_cube.Version` on every read, so later changes to the cube only
		/// appear on the next read; a null `_cube` makes this getter throw.
		/// </summary>
		public ObservableCollection<CubeVersion> Versions
		{
			get
			{
				ObservableCollection<CubeVersion> cubeVersions = new ObservableCollection<CubeVersion>();
				foreach (CubeVersion cubeVersion in _cube.Version)
				{
					cubeVersions.Add(cubeVersion);
				}
				return cubeVersions;
			}
		}

		/// <summary>
		/// Looked up from the current context on each read instead of being cached.
		/// </summary>
		public DataDictionary DataDictionary
		{
			get
			{
				if (_dbName != null)
				{
					return BoardBaseClasses.BoardContext.Current.GetDataDictionary(_dbName);
				}
				return null;
			}
		}

		#endregion

		public CubeOptionsControl(string dbName, Cube cube)
		{
			this.Loaded += new RoutedEventHandler(CubeOptionsControl_Loaded);

			_dbName = dbName;
			_cube = cube;

			InitializeComponent();

			// Self as `DataContext` lets the XAML bind straight to this control's properties.
			this.DataContext = this;
		}

		private void CubeOptionsControl_Loaded(object sender, RoutedEventArgs e)
		{
			// `Loaded` can fire again when the control re-enters the visual tree, so unhooking
			// first keeps the analysis to a single run.
			this.Loaded -= CubeOptionsControl_Loaded;
			BoardClientLibrary.CubeAnalyzer.RunAnalysis(DataDictionary, _cube, false);
		}



		#region Socks Voodoo

		public override Button[] GetFooterButtons()
		{
			return new Button[] { _alignAllButton, _verifyButton, _quitButton };
		}

		public override Button[] GetClosingButtons()
		{
			// Only Close ends the dialog; Align All and Verify leave it open.
			return new Button[] { _quitButton };
		}

		protected override void InitializeButtons()
		{
			_alignAllButton = new Button() { Content = BoardUtilities.Globalization.Localize.Me(@"Align All") };
			_alignAllButton.Click += new RoutedEventHandler(_alignAllButton_Click);

			_verifyButton = new Button() { Content = BoardUtilities.Globalization.Localize.Me(@"Verify") };
			_verifyButton.Click += new RoutedEventHandler(_verifyButton_Click);

			// Close has no Click handler; `IsDefault` and `IsCancel` let Enter and Escape press
			// it, and it closes the dialog as the closing button.
			_quitButton = new Button() { Content = BoardUtilities.Globalization.Localize.Me(@"Close"), IsDefault = true, IsCancel = true, Width = 60 };
		}

		/// <summary>
		/// Only the two action buttons are toggled, so Close stays usable while work is disabled.
		/// </summary>
		protected override void EnableGUI()
		{
			_alignAllButton.IsEnabled = true;
			_verifyButton.IsEnabled = true;
		}

		protected override void DisableGUI()
		{
			_alignAllButton.IsEnabled = false;
			_verifyButton.IsEnabled = false;
		}

		#endregion
		#region QuickAccess Button Clicks

		/// <summary>
		/// The row's `CubeVersion` travels in the sender's `Tag`; any other tag is ignored without
		/// a message.
		/// </summary>
		private void ExtractClick(object sender, ExecuteRoutedEventArgs e)
		{
			if (((FrameworkElement)sender).Tag is CubeVersion)
			{
				CubeVersion cubeVersion = (CubeVersion)((FrameworkElement)sender).Tag;
				MessageBoxResult? msgBoxResult = BoardMessageBox.Show("Are you sure you want to extract this version?", "Extract", MessageBoxButton.YesNo, MessageBoxImage.Question);
				// `Show` returns a nullable result; a dismissed box gives null, which is not equal
				// to Yes, so nothing runs.
				if (MessageBoxResult.Yes.Equals(msgBoxResult))
				{
					Procedures.Action.AutomaticProcedureGenerator.ExecuteCubeExtractionProcedure(_cube, cubeVersion.VersionNumber, _dbName, true);
				}
			}
		}

		/// <summary>
		/// Same pattern as Extract, but aligns only the tagged version, by its `VersionNumber`.
		/// </summary>
		private void AlignClick(object sender, ExecuteRoutedEventArgs e)
		{
			if (((FrameworkElement)sender).Tag is CubeVersion)
			{
				CubeVersion cubeVersion = (CubeVersion)((FrameworkElement)sender).Tag;
				MessageBoxResult? msgBoxResult = BoardMessageBox.Show("Are you sure you want to align this version?", "Align", MessageBoxButton.YesNo, MessageBoxImage.Question);
				if (MessageBoxResult.Yes.Equals(msgBoxResult))
				{
					Procedures.Action.AutomaticProcedureGenerator.ExecuteCubeAlignmentProcedure(_cube, cubeVersion.VersionNumber, _dbName);
				}
			}
		}

		#endregion
		#region Element Button Clicks

		private void _verifyButton_Click(object sender, RoutedEventArgs e)
		{
			// The server call runs off the UI thread, and only the completion delegate touches the
			// bound property.
			BoardDoWorkEventHandler<object, GenericSerializableHashtable<int, double>> backgroundWork = delegate(object o, DoWorkEventArgs<object, GenericSerializableHashtable<int, double>> workEvents)
			{
				workEvents.Result = BoardServerInterface.BoardServerInterface.DBManagement_CubeVerify(_dbName, _cube);
			};

			RunWorkerCompletedDelegate<GenericSerializableHashtable<int, double>> runWorkerCompleted = delegate(GenericSerializableHashtable<int, double> result)
			{
				CubeCheckSumDictionary = result;
			};

			LaunchBackgroundWorker(backgroundWork, runWorkerCompleted, null);
		}

		private void _alignAllButton_Click(object sender, RoutedEventArgs e)
		{
			MessageBoxResult? msgBoxResult = BoardMessageBox.Show("Are you sure you want to align this cube?", "Align All", MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (MessageBoxResult.Yes.Equals(msgBoxResult))
			{
				// Version number 0 is passed here, where the per-row Align passes the row's own
				// `VersionNumber`.
				Procedures.Action.AutomaticProcedureGenerator.ExecuteCubeAlignmentProcedure(_cube, 0, _dbName);
			}
		}

		#endregion
		#region Event Handlers

		/// <summary>
		/// Keeps the version list unselectable: any selection is cleared at once. Clearing raises
		/// `SelectionChanged` again with no added items, and the count check stops that from
		/// looping.
		/// </summary>
		private void RowSelected(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0)
			{
				_versionsListView.SelectedIndex = -1;
				e.Handled = true;
			}
		}

		#endregion
	}
}
