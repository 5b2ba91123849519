/*
 * Lets a user edit access profiles per database. Picking a database first writes the outgoing
 * database's edited profile list back into a two-level cache (database name, then profile name).
 * It then switches CurrentDb, which fetches that database's profiles from the server once and
 * exposes them as an observable collection. Selecting a profile builds a sorted, read-only list of
 * cube access rows from the database's data dictionary. Edits from the cube combos and the
 * apply-to-all button are written both into those rows and into the profile's CubesProfiles map.
 * Bound controls re-read values when NotifyPropertyChanged is raised.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq;
using System.Collections.Generic;
using BoardUtilities;
using BoardSharedStructures;
using System.ComponentModel;
using BoardSharedStructures.Security;
using BoardUtilities.Globalization;
using BoardSelectionConfigurator;
using BoardClientLibrary;
using BoardServerInterface;

namespace TelriVio
{
	public partial class DbProfilesPanel
	{
		/// <summary>
		/// One row of the cube list: a cube name, its access mode and its assigned position.
		/// CompareTo orders rows by Position only, so List.Sort puts them in ascending position.
		/// </summary>
		public class BindableCubeAccess : IComparable
		{
			private string _cubeName;
			public string CubeExtended
			{
				// Looked up again on every read from the data dictionary of the stored database.
				// The cube search filter reads this value.
				get
				{ return BoardBaseClasses.BoardContext.Current.GetDataDictionary(_dbName).GetCube(_cubeName).Extended; }
			}
			public string CubeName
			{
				get { return _cubeName; }
				set { _cubeName = value; }
			}
			private string _dbName;

			/// <summary>
			/// Changed in place by the combo handler and the apply-to-all loop, and copied into the
			/// profile's CubesProfiles by UpdateProfileAccessMode.
			/// </summary>
			private BoardSharedStructures.Security.CubeAccessMode _accessMode;
			public BoardSharedStructures.Security.CubeAccessMode AccessMode
			{
				get { return _accessMode; }
				set { _accessMode = value; }
			}
			private int _position;
			public int Position
			{
				get { return _position; }
				set { _position = value; }
			}

			public BindableCubeAccess(string dbName, string cubeName, BoardSharedStructures.Security.CubeAccessMode accessMode, int position)
			{
				_dbName = dbName;
				_cubeName = cubeName;
				AccessMode = accessMode;
				Position = position;
			}

			/// <summary>
			/// Compare position of the obj with this instance.
			/// Returns: 0: cubes are equal; -1: this cube before obj; 1: this cube after obj;
			/// </summary>
			/// <param name="obj">
			/// A <see cref="BindableCubeAccess"/>
			/// </param>
			/// <returns>
			/// A <see cref="System.Int32"/>
			/// </returns>
			public int CompareTo(object obj)
			{
				// If this and the object is the same cube, that's ok.
				if (obj == this)
					return 0;

				// If no cube is specified, this cube comes after it.
				if (obj == null || !(obj is BindableCubeAccess))
					return 1;

				// Names play no part in the order. Positions 3 and 7 give -1, and two cubes that
				// both sit at position 5 compare as 0.
				if (Position < ((BindableCubeAccess)obj).Position)
					return -1;
				if (((BindableCubeAccess)obj).Position == Position)
					return 0;

				return 1;
			}
		}

		/// <summary>
		/// Profile cache keyed by database name, then by profile name. A null inner table records a
		/// failed fetch, so CurrentDbProfiles shows the privilege message without calling the
		/// server again.
		/// </summary>
		GenericSerializableHashtable<string, GenericSerializableHashtable<string, BoardDbProfile>> _allDbProfilesHashtable;
		private ObservableCollection<string> _availableDatabases;
		private string _currentDb;
		private ObservableCollection<BoardDbProfile> _currentDbProfiles;
		/// <summary>
		/// Built lazily by the CurrentDbProfileCubes getter for the selected profile. A change of
		/// profile selection sets it to null so it is rebuilt.
		/// </summary>
		private ReadOnlyCollection<BindableCubeAccess> _currentDbProfileCubes;
		private string _messageLabelText;

		public ObservableCollection<string> IsProfileManagerStrings
		{
			get
			{
				// A new collection is returned on every read, holding the two localized labels in
				// this fixed order.
				return new ObservableCollection<string>() { Localize.Me("Access denied"), Localize.Me("Builder") };
			}
		}

		public ObservableCollection<string> AvailableDatabases
		{
			get
			{
				return _availableDatabases;
			}
			set
			{
				_availableDatabases = value;
				// CurrentDb and CurrentDbProfiles are raised too, so controls bound to them
				// re-read after the list of databases changes.
				NotifyPropertyChanged("AvailableDatabases");
				NotifyPropertyChanged("CurrentDb");
				NotifyPropertyChanged("CurrentDbProfiles");
			}
		}
		public string CurrentDb
		{
			get
			{ return _currentDb; }
			set
			{
				_currentDb = value;
				// Dropping the built collection makes the next read of CurrentDbProfiles rebuild
				// it from the cache, or from the server, for the new database.
				_currentDbProfiles = null;
				NotifyPropertyChanged("CurrentDb");
				NotifyPropertyChanged("CurrentDbProfiles");
			}
		}
		public GenericSerializableHashtable<string, GenericSerializableHashtable<string, BoardDbProfile>> AllDbProfilesHashtable
		{
			get
			{
				// Created empty on demand, so Reset can set the table to null to drop every cached
				// database.
				if (_allDbProfilesHashtable == null)
					_allDbProfilesHashtable = new GenericSerializableHashtable<string, GenericSerializableHashtable<string, BoardDbProfile>>(false);

				return _allDbProfilesHashtable;
			}
			set { _allDbProfilesHashtable = value; }
		}

		public string CurrentDbProfileName
		{
			get
			{
				var selectedProf = DbProfilesListView.SelectedItem as BoardDbProfile;
				if (selectedProf == null)
					return null;
				return selectedProf.ProfileName;
			}
			set
			{
				// Nothing happens when no profile is selected. A blank name throws. The stored
				// name is trimmed and upper-cased, so " sales " becomes "SALES" and is checked
				// against the other profiles' trimmed names.
				BoardDbProfile selectedProf = DbProfilesListView.SelectedItem as BoardDbProfile;
				if (selectedProf == null)
					return;
				if (value == null || string.IsNullOrEmpty(value.Trim()))
					throw new Exception(Localize.Me("Profile name cannot be empty."));
				string trimmedValue = value.Trim().ToUpper();

				foreach (var prof in CurrentDbProfiles)
				{
					if (prof != selectedProf && prof.ProfileName.Trim() == trimmedValue)
					{
						throw new Exception(Localize.Me("A profile with this name already exists."));
					}
				}
				selectedProf.ProfileName = trimmedValue;
				NotifyPropertyChanged("CurrentDbProfileName");
			}
		}

		public ObservableCollection<BindableCubeAccess> CurrentDbProfileCubesProxy
		{
			get
			{
				// A fresh collection is built on every read. With no search text it holds the
				// whole cube list. Otherwise it keeps cubes whose extended name contains the text,
				// ignoring case and outer spaces, so " sal" matches "Sales Cube".
				if (CubeSearch == null || string.IsNullOrEmpty(CubeSearch.Text))
				{
					if (CurrentDbProfileCubes != null)
						// Return a new Collection, using the value of CurrentDbProfileCubes.
						return new ObservableCollection<BindableCubeAccess>(CurrentDbProfileCubes);
					else
						return new ObservableCollection<BindableCubeAccess>();
				}
				else
				{
					// Filter CurrentDbProfileCubes based on the search content.
					var filteredList = from prof in CurrentDbProfileCubes where prof.CubeExtended != null && prof.CubeExtended.Trim().ToLower().Contains(CubeSearch.Text.Trim().ToLower()) select prof;
					return new ObservableCollection<BindableCubeAccess>(filteredList);
				}
			}
		}

		public ReadOnlyCollection<BindableCubeAccess> CurrentDbProfileCubes
		{
			get
			{
				BoardDbProfile selectedProf = DbProfilesListView.SelectedItem as BoardDbProfile;
				if (selectedProf == null)
					return null;

				if (_currentDbProfileCubes == null)
				{
					//Reconstruct a List of cube access modes.
					var cubeAccessList = new List<BindableCubeAccess>();

					// One row is made per cube in the data dictionary. A cube with no entry in
					// CubesProfiles defaults to AccessDenied, so every cube is listed even if the
					// profile never names it.
					System.Collections.Generic.List<Cube> cubes = BoardBaseClasses.BoardContext.Current.GetDataDictionary(CurrentDb).Cubes;
					foreach (var cube in cubes)
					{
						if (selectedProf.CubesProfiles != null && selectedProf.CubesProfiles.ContainsKey(cube.Name))
						{
							// CubesProfiles contain a definition for this cube.
							cubeAccessList.Add(new BindableCubeAccess(CurrentDb, cube.Name, selectedProf.CubesProfiles[cube.Name], cube.AssignedPosition));
						}
						else
						{
							// CubesProfiles does not contain a definition for this cube.
							cubeAccessList.Add(new BindableCubeAccess(CurrentDb, cube.Name, CubeAccessMode.AccessDenied, cube.AssignedPosition));
						}
					}
					// Uses BindableCubeAccess.CompareTo, which gives ascending AssignedPosition.
					cubeAccessList.Sort();
					// Readonly conversion to return the list.
					_currentDbProfileCubes = new ReadOnlyCollection<BindableCubeAccess>(cubeAccessList);
				}
				return _currentDbProfileCubes;
			}
			set
			{
				// The proxy is derived from this list, so both names are raised. Setting null
				// forces the next read to rebuild.
				_currentDbProfileCubes = value;
				NotifyPropertyChanged("CurrentDbProfileCubesProxy");
				NotifyPropertyChanged("CurrentDbProfileCubes");
			}
		}
		public ObservableCollection<BoardDbProfile> CurrentDbProfiles
		{
			get
			{ 

				// Built once per database. A blank but non-null CurrentDb returns null without
				// touching the cache.
				if (_currentDbProfiles == null && CurrentDb != null)
				{
					string currentDb = CurrentDb;
					if (string.IsNullOrEmpty(currentDb))
					{
						return null;
					}
					if (!AllDbProfilesHashtable.ContainsKey(currentDb))
					{
						GenericSerializableHashtable<string, BoardDbProfile> dbProfiles = null;
						try
						{
							// Any exception from the server call is turned into a null table,
							// which later reads treat as missing privileges.
							dbProfiles = BoardServerInterface.BoardServerInterface.GetDbProfiles(currentDb);
						}
						catch
						{
							dbProfiles = null;
						}
						// The null result is cached as well, so the fetch is not retried until
						// Reset clears the cache.
						AllDbProfilesHashtable.Add(currentDb, dbProfiles);
					}
					if (AllDbProfilesHashtable[currentDb] == null)
					{
						this.MessageLabelText = Localize.Me("You do not have sufficient privileges to administer this database.");
						return null;
					}
					// The collection holds the same profile objects as the cache. Property edits
					// therefore reach the cache at once, but added or removed profiles only reach
					// it through SaveCurrentDbChanges.
					_currentDbProfiles = new ObservableCollection<BoardDbProfile>();
					foreach (BoardDbProfile profile in AllDbProfilesHashtable[currentDb].Values)
					{
						_currentDbProfiles.Add(profile);
					}
				}
				return _currentDbProfiles;
			}
		}

		public string MessageLabelText
		{
			get { return _messageLabelText; }
			set { _messageLabelText = value; NotifyPropertyChanged("MessageLabelText"); }
		}

		/// <summary>
		/// Sort direction for the initial ProfileName sort applied to the profiles list.
		/// </summary>
		ListSortDirection _lastProfilesDirection = ListSortDirection.Ascending;


		public DbProfilesPanel()
		{
			this.InitializeComponent();
			// Assigned through the property so its change notifications fire.
			this.AvailableDatabases = BoardBaseClasses.BoardContext.Current.AvailableDatabases;
			this.MessageLabelText = Localize.Me("Please select a database.");

			DbProfilesListView.Items.SortDescriptions.Clear();
			DbProfilesListView.Items.SortDescriptions.Add(new SortDescription("ProfileName", _lastProfilesDirection));
			DbProfilesListView.Items.Refresh();
		}

		private void DatabaseComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Flushes the outgoing database's edits before CurrentDb changes. Setting CurrentDb
			// drops the current collection, so added or deleted profiles would otherwise be lost.
			SaveCurrentDbChanges();
			ComboBox cb = sender as ComboBox;

			// A missing or non-string selection clears the database and shows the prompt again.
			if (cb == null || cb.SelectedItem == null || !(cb.SelectedItem is string))
			{
				CurrentDb = null;
				MessageLabelText = Localize.Me("Please select a database.");
				return;
			}

			CurrentDb = cb.SelectedItem as string;

			// Async preload of metadata.
			BoardBaseClasses.BoardContext.Current.PreloadDataDictionaryAsync(CurrentDb, null, null, null, null);
		}

		/// <summary>
		/// Save the current database and its profiles to the local _allDbProfilesHashtable Hashtable.
		/// </summary>
		public void SaveCurrentDbChanges()
		{
			// The inner table is rebuilt from the current collection. If two profiles share a
			// name, the first one is kept. A database whose fetch failed (null entry) is skipped.
			if (!string.IsNullOrEmpty(CurrentDb))
			{
				if (AllDbProfilesHashtable[CurrentDb] != null)
				{
					AllDbProfilesHashtable[CurrentDb].Clear();
					foreach (BoardDbProfile profile in CurrentDbProfiles)
					{
						if (!AllDbProfilesHashtable[CurrentDb].ContainsKey(profile.ProfileName))
						{
							AllDbProfilesHashtable[CurrentDb].Add(profile.ProfileName, profile);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reset all fields to require reload.
		/// </summary>
		public void Reset()
		{
			// Both the cache and the current collection are dropped, so the next read of
			// CurrentDbProfiles fetches from the server again. CurrentDb itself is kept.
			_currentDbProfiles = null;
			AllDbProfilesHashtable = null;

			NotifyPropertyChanged("CurrentDb");
			NotifyPropertyChanged("CurrentDbProfiles");
		}

		private void txtDbSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Keep track of search string of the CurrentDbProfiles control.
			TextBox txt = sender as TextBox;
			// Empty text leaves the selection alone. Otherwise the first profile, in collection
			// order, whose name starts with the text (ignoring case and outer spaces) is selected
			// and scrolled into view.
			if (txt == null || string.IsNullOrEmpty(txt.Text))
				return;
			foreach (BoardDbProfile prof in CurrentDbProfiles)
			{
				if (prof.ProfileName != null && prof.ProfileName.Trim().ToLower().StartsWith(txt.Text.Trim().ToLower()))
				{
					// Name found in Current Db Profiles.
					DbProfilesListView.SelectedItem = prof;
					DbProfilesListView.ScrollIntoView(DbProfilesListView.SelectedItem);
					return;
				}
			}
		}

		/// <summary>
		/// Filter the cubes to be displayed.
		/// </summary>
		/// <param name="sender">
		/// A <see cref="System.Object"/>
		/// </param>
		/// <param name="e">
		/// A <see cref="TextChangedEventArgs"/>
		/// </param>
		private void txtCubeSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			NotifyPropertyChanged("CurrentDbProfileCubesProxy");
		}

		private void ButtonAddDbProfileDefinition_Click(object sender, RoutedEventArgs e)
		{
			string defaultName = Localize.Me("NEW DB PROFILE");
			// Tries the default name first, then adds " 1", " 2" and so on until a name is unused.
			// If "NEW DB PROFILE" and "NEW DB PROFILE 1" both exist, the result is "NEW DB PROFILE
			// 2". The comparison is exact and case-sensitive.
			string nameProposition = defaultName;
			int nameIndex = 0;
			bool found = true;

			while (found)
			{
				found = false;
				// Check if this name is used.
				foreach (BoardDbProfile prof in CurrentDbProfiles)
				{
					if (prof.ProfileName == nameProposition)
					{
						found = true;
						break;
					}
				}

				// If the proposed name is used, try again.
				if (!found)
					break;
				else
				{
					nameIndex++;
					nameProposition = defaultName + " " + nameIndex;
				}
			}

			BoardDbProfile newProf = new BoardDbProfile(nameProposition);
			// The first profile created in an empty database gets administration access and
			// profile-manager rights.
			if (CurrentDbProfiles.Count == 0)
			{
				// First profile created, give it default settings.
				newProf.DbAccessMode = DatabaseAccessMode.Administration;
				newProf.IsProfileManager = true;
			}
			CurrentDbProfiles.Add(newProf);

			//Set the new Db Profile as selected.
			DbProfilesListView.Items.Refresh();
			DbProfilesListView.SelectedItem = newProf;
			DbProfilesListView.ScrollIntoView(DbProfilesListView.SelectedItem);
		}

		private void DeleteDbProfileDefinition_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
		{
			DeleteButton btn = sender as DeleteButton;
			if (btn == null)
				return;

			BoardDbProfile profileToDelete = btn.Tag as BoardDbProfile;

			if (profileToDelete == null)
				return;

			// Removed only from the current collection. The cache reflects the removal after
			// SaveCurrentDbChanges runs.
			CurrentDbProfiles.Remove(profileToDelete);

			DbProfilesListView.Items.Refresh();

			//Set an existing Db Profile as selected.	
			if (DbProfilesListView.Items != null && DbProfilesListView.Items.Count > 0)
			{
				// Index 0 is the first item in the view's ProfileName sort order.
				DbProfilesListView.SelectedIndex = 0;
				DbProfilesListView.ScrollIntoView(DbProfilesListView.SelectedItem);
			}
		}

		private void DbProfilesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Must refresh both Cube definitions and name.
			CurrentDbProfileCubes = null;
			NotifyPropertyChanged("CurrentDbProfileName");
		}

		private void ComboBoxCube_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			if (comboBox == null)
				return;

			//The Tag must contain the name of the Cube, 
			//and the selected access mode must be a CubeAccessMode.
			if (comboBox.Tag == null || !(comboBox.Tag is BindableCubeAccess)
				|| comboBox.SelectedValue == null || !(comboBox.SelectedValue is CubeAccessMode))
				return;

			// The Tag holds the row's BindableCubeAccess, which gives the cube name and is updated
			// together with the profile.
			string cubeName = ((BindableCubeAccess)comboBox.Tag).CubeName;
			CubeAccessMode newAccessMode = (CubeAccessMode)comboBox.SelectedValue;
			if (DbProfilesListView.SelectedItem == null)
				return;

			// Save the access mode. The Tag should be a BindableCubeAccess, containing a Cube, and an Access Mode.
			BoardDbProfile profileToModify = DbProfilesListView.SelectedItem as BoardDbProfile;
			BindableCubeAccess cubeAccessDefinition = (BindableCubeAccess)comboBox.Tag;

			// Update Access Mode.
			UpdateProfileAccessMode(cubeName, newAccessMode, profileToModify, cubeAccessDefinition);

			// Update Current Db Profiles Cubes.
			NotifyPropertyChanged("CurrentDbProfileCubes");
		}
		/// <summary>
		/// Writes the new mode into the row object, then into the profile's CubesProfiles map. The
		/// map is created if missing, and the entry is added or overwritten. The row is updated
		/// even when no profile is given.
		/// </summary>
		private void UpdateProfileAccessMode(string cubeName, CubeAccessMode accessMode, BoardDbProfile prof, BindableCubeAccess cubeAccessDefinition)
		{
			// Update the accessMode in the current combo control.
			cubeAccessDefinition.AccessMode = accessMode;

			if (prof == null)
				return;
			// Update the CubesProfiles definition
			if (prof.CubesProfiles == null)
				prof.CubesProfiles = new GenericSerializableHashtable<String, CubeAccessMode>();
			if (!prof.CubesProfiles.ContainsKey(cubeName))
				prof.CubesProfiles.Add(cubeName, accessMode);
			else
				prof.CubesProfiles[cubeName] = accessMode;
		}

		/// <summary>
		/// Hack used to stop selection on listview.
		/// </summary>
		/// <param name="sender">A <see cref="System.Object"/></param>
		/// <param name="e">A <see cref="System.Windows.Controls.SelectionChangedEventArgs"/></param>
		private void ListView_SelectionChangedStop(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// This reset the selection after it has been set. Must be used to stop
			// selection on a listview.
			ListView list = sender as ListView;
			// Clearing the index inside the selection handler leaves the list with nothing
			// selected after each click.
			if (list != null)
				list.SelectedIndex = -1;
		}
		private void ButtonSelect_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
		{
			ActiproSoftware.Windows.Controls.Ribbon.Controls.Button btn = sender as ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;
			if (btn == null)
				return;

			BoardDbProfile prof = btn.Tag as BoardDbProfile;
			if (prof == null)
				return;

			if (prof.UserSelection == null)
				prof.UserSelection = new List<UserSelection>();

			// The profile's selections are wrapped in a ClientFilters keyed by the current
			// database, which is the form the selection dialog edits.
			var formerFilters = new ClientFilters();
			formerFilters.Selections.Add(CurrentDb, prof.UserSelection);
			SelectionConfigurationWindow sw = new SelectionConfigurationWindow(false, formerFilters, CurrentDb, null, false, false);
			sw.CanExclude = false;
			BoardModalWindow win = new BoardModalWindow(sw, new System.Windows.Controls.Button[] { sw.OkButton, sw.CancelButton });

			win.WindowClosed += delegate(object sender2, DialogCloseEventArgs args2)
			{
				// Only the OK button applies changes. An empty result is stored as null, the same
				// state that ButtonClearSelect_Click produces.
				if (args2.ClickedClosingButton == sw.OkButton)
				{
					// Apply the user modifications.
					prof.UserSelection = sw.ClientFilters.Selections[CurrentDb];
					if (prof.UserSelection == null || prof.UserSelection.Count == 0)
						prof.UserSelection = null;
				}
			};

			win.ShowDialog(668, 700, true);
		}

		private void ButtonClearSelect_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
		{
			ActiproSoftware.Windows.Controls.Ribbon.Controls.Button btn = sender as ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;
			if (btn == null)
				return;

			BoardDbProfile prof = btn.Tag as BoardDbProfile;
			if (prof != null)
			{
				prof.UserSelection = null;
			}
		}

		private void TxtDbProfileName_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Refreshing the default view re-applies the ProfileName sort after a name edit.
				// Any exception is ignored.
				if (DbProfilesListView.ItemsSource != null)
					CollectionViewSource.GetDefaultView(DbProfilesListView.ItemsSource).Refresh();
			}
			catch (Exception)
			{ }
		}

		private void SetGlobalApplyAccessMode_Click(object sender, RoutedEventArgs e)
		{
			// Needs a chosen mode and a selected profile, because CurrentDbProfileCubes is null
			// when no profile is selected.
			if (ComboApplyToAll.SelectedItem == null || CurrentDbProfileCubes == null)
				return;

			if (BoardMessageBox.Show("You are applying the same access type to all cubes.\r\nDo you want to continue?",
				"Question",
				System.Windows.MessageBoxButton.YesNo,
				System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
			{
				// Walks the full cube list rather than the filtered proxy, so cubes hidden by the
				// search are changed too.
				foreach (BindableCubeAccess cubeAccess in CurrentDbProfileCubes)
				{
					cubeAccess.AccessMode = (CubeAccessMode)ComboApplyToAll.SelectedItem;
					UpdateProfileAccessMode(cubeAccess.CubeName, (CubeAccessMode)ComboApplyToAll.SelectedItem, DbProfilesListView.SelectedItem as BoardDbProfile, cubeAccess);
				}
				// BindableCubeAccess raises no change events, so the cube list is refreshed to
				// show the new modes.
				CubesListView.Items.Refresh();
			}
		}
	}
}
