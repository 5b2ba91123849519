/*
 * Keeps the security profiles from the server in an observable collection that the profile grid
 * and the rest of the security dialog work on. Each time the collection is replaced, or profiles
 * are added or removed, ProfilesUpdated is raised with the whole collection. Deletions and renames
 * are passed on as ProfileDeleted and ProfileRenamed, and a license change asks the owner's users
 * panel to recount licenses. GetProfilesHashtable turns the collection back into a table keyed by
 * profile name.
 */
namespace TelriVio
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using BoardClientLibrary;
	using BoardSharedStructures;
	using BoardSharedStructures.Security;
	using BoardUtilities;
	using BoardUtilities.Globalization;
	using Infragistics.Windows.DataPresenter;
	using BoardBaseClasses;

	/// <summary>
	/// Lists the security profiles and lets them be added, deleted, renamed and searched.
	/// </summary>
	public partial class ProfilesPanel : BoardBindableUserControl
	{
		#region Events
		/// <summary>
		/// This event fires when the profiles are changed and the users panel needs to be updated.
		/// </summary>
		public event ProfilesUpdatedDelegate ProfilesUpdated;
		#endregion Events

		#region Public Members

		#region Properties

		public SecurityConfigurator Owner
		{
			get { return _owner; }
			set { _owner = value; }
		}
		SecurityConfigurator _owner;

		public ObservableCollection<BoardSecurityProfile> Profiles
		{
			get { return _profiles; }
			set
			{
				// The new collection is subscribed so that later adds and removes raise
				// ProfilesUpdated again. Setting null skips the subscription but still raises the
				// event with null.
				_profiles = value;
				if (_profiles != null)
					_profiles.CollectionChanged += Profiles_CollectionChanged;

				NotifyPropertyChanged("Profiles");
				// When this runs from the constructor, no handler can be attached yet, so the null
				// check skips the event.
				if (this.ProfilesUpdated != null)
					this.ProfilesUpdated(_profiles);
			}
		}
		ObservableCollection<BoardSecurityProfile> _profiles;

		/// <summary>
		/// This is the master list of all folder profiles that any BoardSecurityProfile may access while in the Security Dialog.
		/// Only one master list will be created, and will remain here in ProfilesPanel.
		/// </summary>
		public ObservableCollection<FolderProfile> AllFolderProfiles
		{
			get
			{
				return _allFolderProfiles;
			}
			set
			{
				_allFolderProfiles = value;
				NotifyPropertyChanged("AllFolderProfiles");
			}
		}

		ObservableCollection<FolderProfile> _allFolderProfiles;
		
		#endregion

		#region Constructor
		public ProfilesPanel()
		{
			var profiles = BoardServerInterface.BoardServerInterface.GetSecurityProfiles();
			
			// Profiles is filled before InitializeComponent, so the grid's bindings start with the
			// full list. Each Add also raises CollectionChanged, which has no listeners yet.
			Profiles = new ObservableCollection<BoardSecurityProfile>();

			foreach( var kv in profiles.Values )
			{
				Profiles.Add( kv );
			}

			InitializeComponent();
		}
		#endregion

		public void SetAllFolderProfiles(ObservableCollection<FolderProfile> allfolderProfiles)
		{
			this.AllFolderProfiles = allfolderProfiles;
		}
		#endregion Public Members

		#region Private Methods

		#region Event Handlers
		void ThisDlg_Initialized(object sender, EventArgs e)
		{
		}

		void TxtProfilesSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox tb = sender as TextBox;
			// Empty search text changes nothing, so the current selection stays.
			if (tb == null || string.IsNullOrEmpty(tb.Text))
				return;

			foreach (BoardSecurityProfile bup in Profiles)
			{
				// The match is a case-insensitive prefix test on trimmed text, and the first
				// profile in collection order wins. For example, typing "adm" selects " Admin".
				if (bup.ProfileName != null && bup.ProfileName.Trim().ToLower().StartsWith(tb.Text.Trim().ToLower()))
				{
					SelectProfile(bup);
					return;
				}
			}
		}
		#endregion Event Handlers
		
		#region Profile Management
		/// <summary>
		/// Handles the Add Profile button's click event.
		/// </summary>
		private void ButtonAddProfile_Click(object sender, RoutedEventArgs e)
		{
			BoardSecurityProfile newProfile = new BoardSecurityProfile();
			newProfile.AllowValet = true;
			// The default name is unique among the current profiles, so adding twice gives "New
			// Profile" and then "New Profile 1".
			newProfile.ProfileName = GetFreshProfileName();
			
			AddProfile(newProfile);			
		}

		private void DeleteProfile_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
		{
			var sendButton = sender as ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;
			if (sendButton == null)
				return;

			var profileToDelete = sendButton.Tag as BoardSecurityProfile;
			if (profileToDelete == null)
				return;

			// The removal raises ProfilesUpdated through CollectionChanged before ProfileDeleted
			// reports the name.
			Profiles.Remove(profileToDelete);

			if (this.ProfileDeleted != null)
				this.ProfileDeleted(profileToDelete.ProfileName);
		}

		private void ProfilePanel_profileNameChanged(string oldName, string newName)
		{
			NotifyPropertyChanged("Profiles");

			if (ProfilesDataGrid != null && ProfilesDataGrid.FieldLayouts.Count > 0)
			{
				// Make the first column - profile name - be the sort column
				var s = new FieldSortDescription();
				s.Direction = System.ComponentModel.ListSortDirection.Ascending;
				s.FieldName = "ProfileName";

				// Clearing first leaves ProfileName ascending as the only sort, so a renamed
				// profile moves to its new place.
				ProfilesDataGrid.FieldLayouts[0].SortedFields.Clear();
				ProfilesDataGrid.FieldLayouts[0].SortedFields.Add(s);
			}

			if (this.ProfileRenamed != null)
				this.ProfileRenamed(oldName, newName);
		}

		private void ProfilePanel_profileLicenseChanged(object sender, EventArgs e)
		{
			// Both the owner and its users panel may be missing, and then nothing is recounted.
			if (Owner != null && Owner.usersPanel != null)
			{
				Owner.usersPanel.UpdateUsedLicenses();
			}
		}
		void Profiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (this.ProfilesUpdated != null)
				this.ProfilesUpdated(Profiles);
		}
		#endregion



		#endregion Methods

		#region Public Methods
		/// <summary>
		/// Gets the next unused 'New Profile' name
		/// </summary>
		public string GetFreshProfileName()
		{
			string newProfileString = Localize.Me("New Profile");
			string newProfileName = newProfileString;
			int iNew = 0;
			// The comparison is exact and case-sensitive. If "New Profile" and "New Profile 1"
			// exist, iNew 0 and 1 are taken, so "New Profile 2" is returned.
			while (true)
			{
				bool found = false;
				foreach (BoardSecurityProfile profile in Profiles)
				{
					if (profile.ProfileName == newProfileName)
					{
						found = true;
						break;
					}
				}
				if (!found)
					break;
				iNew++;
				newProfileName = newProfileString + " " + iNew.ToString();
			}

			return newProfileName;
		}

		public void AddProfile(BoardSecurityProfile newProfile)
		{
			this.Profiles.Add(newProfile);

			this.SelectProfile(newProfile);
		}

		/// <summary>
		/// Included to support find functionality in the parent window
		/// </summary>
		/// <param name="ProfileName"></param>
		public void SelectProfile(string ProfileName)
		{
			// Names are compared exactly, and only the first profile with that name is selected.
			foreach (BoardSecurityProfile prof in Profiles)
			{
				if (prof.ProfileName == ProfileName)
				{
					// Found the profile in question, get selected
					SelectProfile(prof);
					return;
				}
			}
		}

		public void SelectProfile(BoardSecurityProfile prof)
		{
			// This sets the active record and scrolls it into view, but does not touch the search
			// box.
			ProfilesDataGrid.ActiveRecord = ProfilesDataGrid.GetRecordFromDataItem(prof, false);
			ProfilesDataGrid.BringDataItemIntoView(prof, false);
		}

		public GenericSerializableHashtable<string, BoardSharedStructures.Security.BoardSecurityProfile> GetProfilesHashtable()
		{
			GenericSerializableHashtable<string, BoardSharedStructures.Security.BoardSecurityProfile> ret =
				new GenericSerializableHashtable<string, BoardSharedStructures.Security.BoardSecurityProfile>(false);
			// A null collection is replaced with an empty one. This goes through the setter, so it
			// also raises ProfilesUpdated and returns an empty table.
			if (Profiles == null)
				Profiles = new ObservableCollection<BoardSecurityProfile>();
			foreach (BoardSecurityProfile aPro in Profiles)
			{
				// Entries are keyed by ProfileName, so profile names act as the keys of the
				// returned table.
				ret.Add(aPro.ProfileName, aPro);
			}
			return ret;
		}

		#endregion Public Methods
		/// <summary>
		/// ProfileRenamed is raised after the grid is re-sorted, and ProfileDeleted after the
		/// profile has left the collection.
		/// </summary>
		public event ProfileRenamed ProfileRenamed;
		public event ProfileDeleted ProfileDeleted;

	}
}
