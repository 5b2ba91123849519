/*
 * A WPF panel that edits one security profile: its name, capsule folders, database-to-profile
 * mappings, language, licences and the folder profiles assigned to it. The host supplies Profile,
 * AllFolderProfiles and AllProfiles as dependency properties. The folder profile list shows
 * ProxyAllFolderProfiles, which DoSearch rebuilds from AllFolderProfiles or from the profile's
 * assigned ids and filters by the search text. Lists inside Profile are changed in place, so each
 * edit is followed by Profile.NotifyChanged and an Items.Refresh to make bound views redraw.
 * ProfileNameChanged and ProfileLicenseChanged let the host react to renames and licence choices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using BoardClientLibrary;
using BoardClientLibrary.Utilities;
using BoardProcedures;
using BoardServerInterface;
using BoardSharedStructures.Security;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for ProfilePanel.xaml
    /// </summary>
    public partial class ProfilePanel : BoardBaseClasses.BoardBindableUserControl
    {
        /// <summary>
        /// When a new profile is assigned, ProfilePropertyChanged re-announces ProfileName and
        /// drops the cached culture list, so the name and language fields follow the new profile.
        /// </summary>
        public static DependencyProperty ProfileProperty = DependencyProperty.Register("Profile"
                                                                                       , typeof(BoardSecurityProfile)
                                                                                       , typeof(ProfilePanel)
                                                                                       ,
                                                                                       new PropertyMetadata(new
                                                                                                            PropertyChangedCallback(ProfilePropertyChanged)));

        /// <summary>
        /// Shares the Profile callback. Re-announcing ProfileName makes a binding reread its
        /// getter, which calls DoSearch, so a newly assigned collection also gets a rebuilt
        /// displayed list.
        /// </summary>
        public static DependencyProperty AllFolderProfilesProperty = DependencyProperty.Register("AllFolderProfiles"
                                                            , typeof(ObservableCollection<FolderProfile>)
                                                            , typeof(ProfilePanel)
                                                            , new PropertyMetadata(
                                                                  new PropertyChangedCallback(ProfilePropertyChanged)));

        /// <summary>
        /// Has no change callback; the ProfileName setter reads it only to reject duplicate names.
        /// </summary>
        public static DependencyProperty AllProfilesProperty = DependencyProperty.Register("AllProfiles"
                                                                                       , typeof(ObservableCollection<BoardSecurityProfile>)
                                                                                       , typeof(ProfilePanel));
        /// <summary>
        /// Raised with the old and new name, only after a rename passes validation and is stored.
        /// </summary>
        public event ProfileRenamed ProfileNameChanged;
        /// <summary>
        /// Raised with empty EventArgs by both licence selection handlers.
        /// </summary>
        public event EventHandler ProfileLicenseChanged;

        /// <summary>
        /// Bound per folder profile row; toggles that profile's id in Profile.FolderProfiles
        /// through IsFolderProfileSelected.
        /// </summary>
        public RelayCommand<FolderProfile> IsFolderProfileSelectedCommand { get; set; }
        public BoardSecurityProfile Profile
        {
            get
            {
                return (BoardSecurityProfile)GetValue(ProfileProperty);
            }

            set
            {
                SetValue(ProfileProperty, value);
            }
        }
        public ObservableCollection<BoardSecurityProfile> AllProfiles
        {
            get { return (ObservableCollection<BoardSecurityProfile>)GetValue(AllProfilesProperty); }
            set { SetValue(AllProfilesProperty, value); }
        }


        public ObservableCollection<FolderProfile> AllFolderProfiles
        {
            get
            {
                return (ObservableCollection<FolderProfile>)GetValue(AllFolderProfilesProperty);
            }
            set
            {
                SetValue(AllFolderProfilesProperty, value);
            }
        }

        private ObservableCollection<FolderProfile> _proxyAllFolderProfiles;
        /// <summary>
        /// The collection the folder profile list shows. DoSearch and the Loaded handler replace it
        /// as a whole instead of editing it, and the setter announces each replacement. When the
        /// field is null, the getter substitutes an empty collection.
        /// </summary>
        public ObservableCollection<FolderProfile> ProxyAllFolderProfiles
        {
            get { return _proxyAllFolderProfiles ?? (_proxyAllFolderProfiles = new ObservableCollection<FolderProfile>()); }
            set
            {
                _proxyAllFolderProfiles = value;
                NotifyPropertyChanged("ProxyAllFolderProfiles");
            }
        }

        /// <summary>
        /// Defaults to Visible.
        /// </summary>
        public static DependencyProperty ProfileNameVisibilityProperty = DependencyProperty.Register("ProfileNameVisibility"
                                                                                       , typeof(Visibility)
                                                                                       , typeof(ProfilePanel)
                                                                                       ,
                                                                                       new PropertyMetadata(
                                                                                           Visibility.Visible));
        public Visibility ProfileNameVisibility
        {
            get
            {
                return (Visibility)GetValue(ProfileNameVisibilityProperty);
            }
            set
            {
                SetValue(ProfileNameVisibilityProperty, value);
            }
        }

        private bool _isSecurityFolderProfileEnabled;
        /// <summary>
        /// Kept in sync by the UpdateSecurityFolderProfileEnabled messenger registration made in
        /// the constructor.
        /// </summary>
        public bool IsSecurityFolderProfileEnabled
        {
            get
            {
                return _isSecurityFolderProfileEnabled;
            }
            set
            {
                _isSecurityFolderProfileEnabled = value;
                NotifyPropertyChanged("IsSecurityFolderProfileEnabled");
            }
        }

        private ObservableCollection<object> _allCultures;
        /// <summary>
        /// Built lazily, once, from SecurityUtils.GetAllLanguages, passing the profile's
        /// CapsuleLanguage, or an empty string when no profile is set. It stays cached until
        /// ResetCultures clears the field.
        /// </summary>
        public ObservableCollection<object> AllCultures
        {
            get
            {
                return _allCultures ?? 
                    (_allCultures = new ObservableCollection<object>(SecurityUtils.GetAllLanguages(Profile == null ? "" : Profile.CapsuleLanguage)));
            }
        }

        public string ProfileName
        {
            get
            {
                // Without a profile this returns null. Otherwise every read also runs DoSearch
                // before returning the name, so the displayed folder list is rebuilt whenever a
                // binding rereads the name.
                if (Profile == null) return null;
                DoSearch();
                return Profile.ProfileName;
            }
            set
            {
                // The value is trimmed first, so a whitespace-only name counts as empty and is
                // rejected by the exception below.
                if (value != null) value = value.Trim();
                if (string.IsNullOrEmpty(value))
                {
                    throw new Exception(Localize.Me("The profile name cannot be empty."));
                }
                string oldName = Profile.ProfileName;
                // Compares the trimmed new name with every other profile's trimmed name, using
                // exact case. For example, "Sales" clashes with an existing " Sales ", but "sales"
                // does not clash with "Sales".
                if (AllProfiles != null && value != null)
                {
                    foreach (BoardSecurityProfile secProfile in AllProfiles)
                    {
                        // Skips the profile being edited, so saving the same name again is not
                        // treated as a duplicate.
                        if (secProfile != Profile && secProfile.ProfileName != null && secProfile.ProfileName.Trim() == value)
                        {
                            throw new Exception(Localize.Me("A profile with this name already exists."));
                        }
                    }
                }
                Profile.ProfileName = value;
                NotifyPropertyChanged("ProfileName");
                // The old name was captured before the assignment, so listeners receive both the
                // old and the new name.
                if (ProfileNameChanged != null)
                {
                    ProfileNameChanged(oldName,value);
                }
            }
        }
        public ProfilePanel()
        {
            InitializeComponent();
            // The database mapping rows are pairs sorted by their First member, the database name,
            // in ascending order.
            ListViewDbProfs.Items.SortDescriptions.Clear();
            ListViewDbProfs.Items.SortDescriptions.Add(new SortDescription("First", ListSortDirection.Ascending));
            ListViewDbProfs.Items.Refresh();
            // Each of these setters calls DoSearch, which returns at once while AllFolderProfiles
            // is still unset.
            ShowAllFolderProfiles = true;
            ShowSelectedFolderProfiles = false;
            IsFolderProfileSelectedCommand = new RelayCommand<FolderProfile>(IsFolderProfileSelected);
            // Every broadcast UpdateSecurityFolderProfileEnabled message overwrites
            // IsSecurityFolderProfileEnabled with the message's IsEnabled value.
            Messenger.Default.Register<UpdateSecurityFolderProfileEnabled>(this, 
                (mess) => { IsSecurityFolderProfileEnabled = mess.IsEnabled; });
        }

        /// <summary>
        /// Removes the id if the profile already has it, otherwise adds it. The displayed list is
        /// not rebuilt here; it changes on the next DoSearch.
        /// </summary>
        private void IsFolderProfileSelected(FolderProfile fp)
        {
            if (Profile.FolderProfiles.Contains(fp.Id))
            {
                Profile.FolderProfiles.Remove(fp.Id);
                return;
            }
            Profile.FolderProfiles.Add(fp.Id);
        }
        /// <summary>
        /// DoSearch reads only ShowAllFolderProfiles, so this flag's setter simply triggers a
        /// rebuild.
        /// </summary>
        public bool ShowSelectedFolderProfiles
        {
            get
            {
                return _showSelectedFolderProfiles;
            }
            set
            {
                _showSelectedFolderProfiles = value;
                NotifyPropertyChanged("ShowSelectedFolderProfiles");
                DoSearch();
            }
        }
        /// <summary>
        /// True shows every folder profile; false shows only those assigned to the profile, through
        /// GetFilteredFolderProfileList.
        /// </summary>
        public bool ShowAllFolderProfiles
        {
            get
            {
                return _showAllFolderProfiles;
            }
            set
            {
                _showAllFolderProfiles = value;
                NotifyPropertyChanged("ShowAllFolderProfiles");
                DoSearch();
            }
        }

        private bool _showSelectedFolderProfiles;
        private bool _showAllFolderProfiles;


        /// <summary>
        /// Static change callback shared by ProfileProperty and AllFolderProfilesProperty.
        /// </summary>
        public static void ProfilePropertyChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs dpe)
        {
            ProfilePanel profilePanel = dpo as ProfilePanel;
            if (profilePanel != null)
            {
                profilePanel.NotifyPropertyChanged("ProfileName");
                profilePanel.ResetCultures();
            }
        }

        /// <summary>
        /// The delete button's Tag carries the folder path. A missing tag or an unknown path is
        /// ignored.
        /// </summary>
        private void DeleteCpsFolder_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            var del = sender as DeleteButton;
            if (del == null) return;

            string folder = del.Tag as string;
            if (string.IsNullOrEmpty(folder)) return;
            if (!Profile.CapsulesFolders.Contains(folder)) return;
            Profile.CapsulesFolders.Remove(folder);
            
            //Below two lines so as to notify the binding
            Profile.NotifyChanged("CapsulesFolders");
            // The list was changed in place, so the change is announced and the view refreshed
            // explicitly.
            cpsFoldersListView.Items.Refresh();
        }

        /// <summary>
        /// On OK, the picked path is trimmed and lowercased before storing, and the list is
        /// re-sorted afterwards. For example, "C:\Data " is stored as "c:\data", and picking
        /// "C:\DATA" later is silently ignored as a duplicate. An empty or blank path is ignored
        /// too.
        /// </summary>
        private void ButtonAddCpsFolder_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (b == null) return;
            
            var dlg = new PickFolderDialog();
            var modalWindow = new BoardModalWindow(dlg, new[] { dlg.ButtonOk, dlg.ButtonCancel });
            modalWindow.WindowClosed += ((sender2, args2) =>
                                             {
                                                 if (args2.ClickedClosingButton == dlg.OkButton)
                                                 {

                                                     if (string.IsNullOrEmpty(dlg.Path) || string.IsNullOrEmpty(dlg.Path.Trim())
                                                         || Profile.CapsulesFolders.Contains(dlg.Path.ToLower().Trim()))
                                                     {
                                                         return;
                                                     }
                                                     Profile.CapsulesFolders.Add(dlg.Path.ToLower().Trim());
                                                     Profile.CapsulesFolders.Sort();

                                                     //below two lines so as to notify the binding
                                                     Profile.NotifyChanged("CapsulesFolders");
                                                     cpsFoldersListView.Items.Refresh();
                                                 }
                                             });
            modalWindow.ShowDialog(250, 400.0, true);
        }

        /// <summary>
        /// Validation runs in the WindowClosed handler, after the dialog has closed. A rejected
        /// entry shows a message and is discarded, so nothing is stored. On success the key is the
        /// trimmed database name and the value is the trimmed, uppercased profile: database " Sales
        /// " with profile " reader " becomes "Sales" mapped to "READER".
        /// </summary>
        private void ButtonAddDbProfile_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (b == null) return;
            var dlg = new NewDbProfileDialog(Profile, null);
            var modalWindow = new BoardModalWindow(dlg, new[] { dlg.ButtonOk, dlg.ButtonCancel });
            modalWindow.WindowClosed += ((sender2, args2) =>
                                             {
                                                 if (args2.ClickedClosingButton == ((NewDbProfileDialog)args2.DialogContent).OkButton)
                                                 {
                                                     if (string.IsNullOrEmpty(dlg.Db) || string.IsNullOrEmpty(dlg.Db.Trim()))
                                                     {
                                                         BoardMessageBox.Show("Please select a database.");
                                                         return;
                                                     }
                                                     if (string.IsNullOrEmpty(dlg.DbProfile) || string.IsNullOrEmpty(dlg.DbProfile.Trim()))
                                                     {
                                                         BoardMessageBox.Show("Please enter a profile.");
                                                         return;
                                                     }
                                                     if (Profile.DatabaseProfiles != null && Profile.DatabaseProfiles.ContainsKey(dlg.Db.Trim()))
                                                     {
                                                         BoardMessageBox.Show("There is already a profile defined for this database.");
                                                         return;
                                                     }
                                                     Profile.DatabaseProfiles.Add(dlg.Db.Trim(), dlg.DbProfile.ToUpper().Trim());

                                                     //These two lines so as to notify the binding.
                                                     Profile.NotifyChanged("DatabaseProfiles");
                                                     // Both the dictionary and its DatabaseProfilesList
                                                     // view are announced, then the list view is
                                                     // refreshed, because the dictionary was edited in
                                                     // place.
                                                     Profile.NotifyChanged("DatabaseProfilesList");
                                                     ListViewDbProfs.Items.Refresh();
                                                 }
                                             });
            modalWindow.ShowDialog();
        }

        /// <summary>
        /// The Tag is the row's pair; First is the database key that gets removed.
        /// </summary>
        private void DeleteDbProfile_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            var del = sender as DeleteButton;
            if (del == null) return;

            TypedPair<string, string> data = del.Tag as TypedPair<string, string>;
            if (data == null) return;
            Profile.DatabaseProfiles.Remove(data.First);

            //below two lines so as to notify the binding
            Profile.NotifyChanged("DatabaseProfiles");
            Profile.NotifyChanged("DatabaseProfilesList");
            ListViewDbProfs.Items.Refresh();
        }
        /// <summary>
        /// The dialog is opened with the existing pair.
        /// </summary>
        private void EditDbProfile_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            var edit = sender as EditButton;
            if (edit == null) return;

            TypedPair<string, string> data = edit.Tag as TypedPair<string, string>;
            if (data == null) return;

            var dlg = new NewDbProfileDialog(Profile, data);
            var modalWindow = new BoardModalWindow(dlg, new[] { dlg.ButtonOk, dlg.ButtonCancel });
            modalWindow.WindowClosed += ((sender2, args2) =>
                                         {
                                             if (args2.ClickedClosingButton == ((NewDbProfileDialog)args2.DialogContent).OkButton)
                                             {
                                                 if (string.IsNullOrEmpty(dlg.Db) || string.IsNullOrEmpty(dlg.Db.Trim()))
                                                 {
                                                     BoardMessageBox.Show("Please select a database.");
                                                     return;
                                                 }
                                                 if (string.IsNullOrEmpty(dlg.DbProfile) || string.IsNullOrEmpty(dlg.DbProfile.Trim()))
                                                 {
                                                     BoardMessageBox.Show("Please enter a profile.");
                                                     return;
                                                 }
                                                 // When editing, the mapping being edited is dropped
                                                 // and re-added with the new profile. Choosing a
                                                 // database that already has another mapping is
                                                 // refused.
                                                 if (Profile.DatabaseProfiles != null && dlg.Db.Trim() != data.First && Profile.DatabaseProfiles.ContainsKey(dlg.Db.Trim()))
                                                 {
                                                     BoardMessageBox.Show("There is already a profile defined for this database.");
                                                     return;
                                                 }
                                                 if (Profile.DatabaseProfiles != null && Profile.DatabaseProfiles.ContainsKey(data.First))
                                                 {
                                                     Profile.DatabaseProfiles.Remove(data.First);
                                                 }
                                                 Profile.DatabaseProfiles.Add(dlg.Db.Trim(), dlg.DbProfile.ToUpper().Trim());

                                                 //below two lines so as to notify the binding
                                                 Profile.NotifyChanged("DatabaseProfiles");
                                                 Profile.NotifyChanged("DatabaseProfilesList");
                                                 ListViewDbProfs.Items.Refresh();
                                             }
                                         });
            modalWindow.ShowDialog();
        }
        /// <summary>
        /// Clears the selection whenever it changes, so rows never stay selected. The second
        /// SelectionChanged raised by setting -1 finds nothing selected and changes nothing more.
        /// </summary>
        private void ListView_SelectionChangedStop(object sender, SelectionChangedEventArgs e)
        {
            var listView = sender as ListView;
            if (listView != null) listView.SelectedIndex = -1;
        }
        private void ComboBoxLicense_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ProfileLicenseChanged != null)
            {
                ProfileLicenseChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// Raises the same event as the licence combo box, so the host handles both controls alike.
        /// </summary>
        private void ListboxAssignLicense_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ProfileLicenseChanged != null)
            {
                ProfileLicenseChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// Rebuilds the displayed folder list on every keystroke.
        /// </summary>
        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            DoSearch();
        }

        /// <summary>
        /// Used for search box.
        /// </summary>
        private void DoSearch()
        {
            // With no host collection there is nothing to show, so the current proxy is left as it
            // is. A missing search box is handled like empty text.
            if (AllFolderProfiles == null) return;
            if (SearchTextBox == null || string.IsNullOrEmpty(SearchTextBox.Text))
            {
                if (ShowAllFolderProfiles)
                {
                    ProxyAllFolderProfiles = new ObservableCollection<FolderProfile>(AllFolderProfiles);
                }
                else
                {
                    ProxyAllFolderProfiles = GetFilteredFolderProfileList();
                }
                return;
            }
            // Filtering is a case-insensitive substring match on the trimmed name, and names that
            // are null are dropped. For example, "sal" matches "Sales Team". Whitespace-only
            // search text trims to "", which matches every named profile but still drops the
            // unnamed ones.
            if (ShowAllFolderProfiles)
            {
                ProxyAllFolderProfiles =
                    new ObservableCollection<FolderProfile>(AllFolderProfiles.Where(
                                                                folderProfile =>
                                                                folderProfile.Name != null &&
                                                                folderProfile.Name.Trim().ToLower().Contains(
                                                                    SearchTextBox.Text.Trim().ToLower())));   
            }
            else
            {
                ProxyAllFolderProfiles =
                    new ObservableCollection<FolderProfile>(GetFilteredFolderProfileList().Where(
                                                                folderProfile =>
                                                                folderProfile.Name != null &&
                                                                folderProfile.Name.Trim().ToLower().Contains(
                                                                    SearchTextBox.Text.Trim().ToLower())));
            }

        }

        /// <summary>
        /// Recomputed on every read; assigned values are ignored.
        /// </summary>
        public ObservableCollection<FolderProfile> SelectedFolderProfiles
        {
            get { return GetFilteredFolderProfileList(); }
            set { }
        }

        /// <summary>
        /// Returns the profile's assigned folder profiles in the order of Profile.FolderProfiles.
        /// Ids with no match in AllFolderProfiles are skipped, and the result is empty when no
        /// profile is set.
        /// </summary>
        private ObservableCollection<FolderProfile> GetFilteredFolderProfileList()
        {
            ObservableCollection<FolderProfile> result = new ObservableCollection<FolderProfile>();
            if (Profile != null)
            {
                foreach (Guid fpId in Profile.FolderProfiles)
                {
                    FolderProfile fp = AllFolderProfiles.FirstOrDefault(folderProfile => folderProfile.Id == fpId);
                    
                    if (fp != null)
                    {
                        result.Add(fp);
                    }
                }
            }
            return result;
        }

        private void ProfilePanel_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Shows the host collection itself, not a copy, ignoring the search text and toggles
            // until the next DoSearch.
            ProxyAllFolderProfiles = AllFolderProfiles;
        }

        private void UIElement_OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Rebuilds only when the element becomes enabled; disabling leaves the list as it is.
            if ((bool)e.NewValue)
            {
                DoSearch();
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //forcing the language field to be empty when there is no value selected in the combobox
            if (Profile != null && string.IsNullOrEmpty(Profile.CapsuleLanguage))
            {
                // Rebuilding the cultures passes an empty language to GetAllLanguages, matching
                // the profile's empty CapsuleLanguage.
                ResetCultures();
            }
        }

        public void ResetCultures()
        {
            // Clearing the cache makes the next AllCultures read rebuild the list from the current
            // profile's CapsuleLanguage.
            _allCultures = null;
            NotifyPropertyChanged("AllCultures");//cannot use .Refresh() because the itemsSource binding is to AllCultures
        }
    }
}
