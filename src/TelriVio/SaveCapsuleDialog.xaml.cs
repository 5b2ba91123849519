using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoardBaseClasses;
using BoardCapsuleManager;
using BoardServerInterface;
using BoardUtilities;
using System.IO;

namespace TelriVio
{
	/// <summary>
	/// Interaction logic for SaveCapsuleDialog.xaml.  Dialog to use when saving a capsule.  This dialog will understand the difference between a remote site and a local site.
	/// 
	/// This can also show rename database panel to save as a new database.  "ShowAdvancedPanel" is a public property that will do this.  Tools->Capsule Diagnostics uses this dialog with "ShowAdvancedPanel" set to true.
	/// </summary>
	public partial class SaveCapsuleDialog : UserControl
	{
		#region public properties

		/// <summary>
		/// The folder tree of the capsules on the server, loaded on first use.
		/// </summary>
		public FullSelectableDirectory remoteStructure;

		/// <summary>
		///  DependencyProperty for CpsOverwrite.  Indicates whether an existing capsule is overwritten.
		/// </summary>
		public static DependencyProperty CpsOverwriteProperty = DependencyProperty.Register("CpsOverwrite", typeof(bool), typeof(SaveCapsuleDialog));

		/// <summary>
		/// Set only by IsDataValid, after the user agrees to replace an existing capsule; it is
		/// never reset to false here.
		/// </summary>
		public bool CpsOverwrite
		{
			get { return (bool)GetValue(CpsOverwriteProperty); }
			set { SetValue(CpsOverwriteProperty, value); }
		}

		/// <summary>
		/// DependencyProperty for CpsName.  Equal to the name of the selected capsule.
		/// </summary>
		public static DependencyProperty CpsNameProperty = DependencyProperty.Register("CpsName", typeof(string), typeof(SaveCapsuleDialog));

		public string CpsName
		{
			get { return (string)GetValue(CpsNameProperty); }
			set { SetValue(CpsNameProperty, value); }
		}

		/// <summary>
		/// DependencyProperty for CpsPath.  Equal to the full name (with extension) and path of the selected capsule
		/// </summary>

		public static DependencyProperty CpsPathProperty = DependencyProperty.Register("CpsPath", typeof(string), typeof(SaveCapsuleDialog));
		/// <summary>
		/// Built by IsDataValid as folder plus name plus ".cpsx", so it is only meaningful after OK
		/// has passed validation.
		/// </summary>
		public string CpsPath
		{
			get { return (string)GetValue(CpsPathProperty); }
			set { SetValue(CpsPathProperty, value); }
		}

		protected static DependencyProperty CpsFolderProperty = DependencyProperty.Register("CpsFolder", typeof(string), typeof(SaveCapsuleDialog));

		/// <summary>
		/// Null means no folder has been picked yet, which IsDataValid rejects.
		/// </summary>
		protected string CpsFolder
		{
			get { return (string)GetValue(CpsFolderProperty); }
			set { SetValue(CpsFolderProperty, value); }
		}

		/// <summary>
		/// DependencyProperty for Location.  Equal to the location of the capsule (Local or Remote)
		/// </summary>
		public static DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(LocationEnum), typeof(SaveCapsuleDialog), new PropertyMetadata(LocationEnum.Remote, LocationChanged));

		public LocationEnum Location
		{
			get { return (LocationEnum)GetValue(LocationProperty); }
			set { SetValue(LocationProperty, value); }
		}

		/// <summary>
		/// An observable collection together that contains all databases that will renamed in the current capsule's temporary database.
		/// </summary>
		public ObservableCollection<RenameDatabaseName> RenameDatabaseNames
		{
			get { return changeDatabaseNameCtrl.RenameDatabaseNames; }
		}


		/// <summary>
		/// Indicates whether the database renaming panel is also shown.
		/// </summary>
		public bool ShowAdvancedPanel { get; set; }

		public Button OkButton
		{
			get { return ButtonOk; }
		}

		public Button CancelButton
		{
			get { return ButtonCancel; }
		}

		#endregion

		#region  constructors

		public SaveCapsuleDialog()
			: this(false)
		{
			// forward
		}

		/// <summary>
		/// ShowAdvancedPanel and CpsName are set before InitializeComponent so the bindings read
		/// these values when the XAML is loaded.
		/// </summary>
		public SaveCapsuleDialog(bool showAdvancedPanel)
		{
			this.ShowAdvancedPanel = showAdvancedPanel;
			CpsName = "MyCapsule";
			this.InitializeComponent();
		}

		#endregion

		#region event handlers

		/// <summary>
		/// calls the default behavior of the Initialized event but also focuses on CpsNameTextBox and selects all text
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// Focus and select-all let the user overwrite the default name by typing straight
			// away.
			this.CpsNameTextBox.Focus();
			this.CpsNameTextBox.SelectAll();
		}

		private void FPicker_Loaded(object sender, RoutedEventArgs e)
		{
			// The picker's initial mode comes from here, because the Location default (Remote)
			// raises no change callback. Not connected, it starts local: there is no server tree.
			if(!BoardContext.Current.IsConnected)
				Location = LocationEnum.Local;
			else if(Location == LocationEnum.Local)
				FPicker.SetLocalMode();
			else
				SetRemoteMode();
		}

		/// <summary>
		/// Checks whether data is in a valid state
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			BoardUtilities.MouseManager.SetWait();

			// Marking the click handled stops the OK click from going on to close the dialog when
			// validation fails.
			if(!IsDataValid())
			{
				e.Handled = true;
			}
			// The wait cursor is cleared on both paths, but an exception in IsDataValid would
			// leave it set.
			BoardUtilities.MouseManager.SetToNull();
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
		}

		private void FPicker_ItemDoubleClicked(object sender, RoutedEventArgs e)
		{
		}

		private void FPicker_SelectedItemChanged(object sender, RoutedEventArgs e)
		{
			// Selecting a folder changes neither the name nor the folder; only a file selection
			// fills both.
			if(FPicker.IsFileSelected)
			{
				CpsName = Path.GetFileNameWithoutExtension(FPicker.Path);
				CpsFolder = Path.GetDirectoryName(FPicker.Path);
			}
		}
		#endregion

		#region private methods

		public bool IsDataValid()
		{
			// The name rule runs through the binding, so a binding error here means
			// CpsNameValidationRule failed.
			if(CpsNameTextBox.GetBindingExpression(TextBox.TextProperty).HasError)
			{
				BoardMessageBox.Show(CpsNameTextBox.GetBindingExpression(TextBox.TextProperty).ValidationError.ErrorContent.ToString(), false);
				return false;
			}

			if(CpsFolder == null)
			{
				BoardMessageBox.Show("Please select a destination folder.");
				return false;
			}

			// The separator is added only when it is missing, so "C:\Caps" and "C:\Caps\" both
			// give "C:\Caps\MyCapsule.cpsx"; an empty folder leaves a bare file name.
			if(CpsFolder != string.Empty && !CpsFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				CpsFolder = CpsFolder + Path.DirectorySeparatorChar;
			}
			// CpsPath is rebuilt on every OK, so a changed name or folder is picked up each time.
			CpsPath = CpsFolder + CpsName + ".cpsx";

			//make sure that the opened capsule is not to be overwritten.  This would cause the file lock to be removed.
			if(BoardContext.Current.CurrentCapsule != null && BoardContext.Current.CurrentCapsule.Path != null && BoardContext.Current.CurrentCapsule.Location == Location && BoardContext.Current.CurrentCapsule.Path == CpsPath)
			{
				BoardMessageBox.Show("You cannot overwrite the opened capsule.", "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return false;
			}

			// check for overwrite
			if((Location == LocationEnum.Remote && FPicker.ContainsPath(CpsPath)) || (Location == LocationEnum.Local && File.Exists(CpsPath)))
			{
				// Any answer other than Yes cancels the save and leaves CpsOverwrite unchanged.
				if(BoardMessageBox.Show("Do you want to overwrite the existing capsule?", "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
				{
					return false;
				}
				else
				{
					CpsOverwrite = true;
				}
			}
			return true;
		}

		/// <summary>
		/// When Location changes, FPicker will switch to local or remote mode.
		/// </summary>
		/// <param name="dpo"></param>
		/// <param name="e"></param>
		private static void LocationChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
		{
			// The callback is static and shared, so it casts the sender back to the dialog before
			// using it.
			if(((SaveCapsuleDialog)dpo) == null)
			{
				return;
			}

			// Local mode needs no server tree; every other value falls through to remote mode.
			if((LocationEnum)e.NewValue == LocationEnum.Local)
			{
				((SaveCapsuleDialog)dpo).FPicker.SetLocalMode();
				return;
			}

			((SaveCapsuleDialog)dpo).SetRemoteMode();
		}

		private void SetRemoteMode()
		{
			// The server tree is fetched only once per dialog and reused on later switches back to
			// remote.
			if(remoteStructure == null)
			{
				remoteStructure = BoardServerInterface.BoardServerInterface.GetCapsulesTree();
			}

			FPicker.SetRemoteMode(remoteStructure, remoteStructure.IsSelectable);
		}

		private void CreateFolder_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ISelectableDirectory selectableDirectory = e.Parameter as ISelectableDirectory;
			// Context menus pass the target item as the parameter; keyboard or toolbar use falls
			// back to the picker's selection, and nothing happens if neither exists.
			if(selectableDirectory == null)
			{
				if(FPicker.SelectedItem == null)
				{
					return;
				}

				selectableDirectory = FPicker.SelectedItem;
			}

			DialogUtils.CreateFolder(selectableDirectory, Location, FPicker);
		}

		private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ISelectableDirectory selectableDirectory = e.Parameter as ISelectableDirectory;
			if(selectableDirectory == null)
			{
				if(FPicker.SelectedItem == null)
				{
					return;
				}

				selectableDirectory = FPicker.SelectedItem;
			}

			DialogUtils.DeleteFileOrDir(selectableDirectory, Location, FPicker, Dispatcher);
		}

		private void Rename_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ISelectableDirectory selectableDirectory = e.Parameter as ISelectableDirectory;
			if(selectableDirectory == null)
			{
				if(FPicker.SelectedItem == null) return;

				selectableDirectory = FPicker.SelectedItem;
			}

			DialogUtils.RenameFileOrDir(selectableDirectory, Location, FPicker);
		}

		private void SetFavorite_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ISelectableDirectory selectableDirectory = e.Parameter as ISelectableDirectory;
			if(selectableDirectory == null)
			{
				if(FPicker.SelectedItem == null) return;

				selectableDirectory = FPicker.SelectedItem;
			}

			FPicker.SaveFavoriteFolder(selectableDirectory);
		}
		#endregion
	}

	#region validation rules

	/// <summary>
	/// Very simple validation rules to check for implicitly wrong capsule names.  EG: No names which consist of white spaces or names consisting of wrong chars.
	/// Does not imply any space checks or character range checks.
	/// </summary>
	public class CpsNameValidationRule : ValidationRule
	{
		public string ErrorMessage { get; set; }

		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			ValidationResult result = new ValidationResult(true, null);

			// A null value is rejected before the cast, which would otherwise hand a null string
			// to the checks below.
			if(value == null)
			{
				ErrorMessage = BoardUtilities.Globalization.Localize.Me("Please enter a name for the capsule.");
				return new ValidationResult(false, ErrorMessage);
			}

			string screenName = (string)value;

			if(screenName.Length == 0)
			{
				ErrorMessage = BoardUtilities.Globalization.Localize.Me("Please enter a name for the capsule.");
				result = new ValidationResult(false, ErrorMessage);
			}
			else if(screenName.StartsWith(" ") || screenName.StartsWith("."))
			{
				ErrorMessage = BoardUtilities.Globalization.Localize.Me("Capsule name cannot start with a space or a period.");
				result = new ValidationResult(false, ErrorMessage);
			}
			else
			{
				// checking for invalid characters
				foreach(char c in System.IO.Path.GetInvalidFileNameChars())
				{
					if(screenName.Contains(c.ToString()))
					{
						ErrorMessage = BoardUtilities.Globalization.Localize.Me("Capsule name contains invalid characters.");
						result = new ValidationResult(false, ErrorMessage);
						break;
					}
				}
			}

			return result;
		}
	}
	#endregion
}
