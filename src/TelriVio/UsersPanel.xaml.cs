/*
 * Lets an administrator edit the server's users and Windows groups, the security profile each one
 * uses, and the licences those profiles take up. The initialization handler loads the users from
 * the server into Users and fetches the licence allowance. It then builds one counter panel per
 * licence kind, plus one for MS Office. Every later edit goes through Users, and a change to it
 * rebuilds the search-filtered ProxyUsers copy. Profile assignments are matched by name against
 * the Owner's profiles panel, and UpdateUsedLicenses recounts usage from those matches. The
 * licence tables must exist before that recount, so InitLicenses has to run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using BoardUtilities;
using Infragistics.Windows.DataPresenter;
using BoardClientLibrary;
using Microsoft.Win32;
using System.IO;
using BoardClientLibrary.Utilities;
using BoardSilverlightSharedStructures;
using BoardUtilities.Globalization;
using BoardBaseClasses;
using BoardSelectionConfigurator;
using System.Security.Authentication;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for UsersPanel.xaml
    /// </summary>
    public partial class UsersPanel : BoardBindableUserControl
    {
        #region Properties

        /// <summary>
        /// Master list of every user and group being edited. It is created on first read, so
        /// callers never see null through the getter.
        /// </summary>
        private ObservableCollection<BoardAuthenticationObject> _users = null;
        public ObservableCollection<BoardAuthenticationObject> Users
        {
            get { return _users ?? (_users = new ObservableCollection<BoardAuthenticationObject>()); }
            set
            {
                _users = value;
                NotifyPropertyChanged("Users");
            }
        }

        /// <summary>
        /// Filtered copy of Users shown to the grid. UpdateSearch replaces it with a new collection
        /// instead of editing it, and the setter then raises the change notification.
        /// </summary>
        private ObservableCollection<BoardAuthenticationObject> _proxyUsers = null;
        public ObservableCollection<BoardAuthenticationObject> ProxyUsers
        {
            get { return _proxyUsers ?? (_proxyUsers = new ObservableCollection<BoardAuthenticationObject>()); }
            set
            {
                _proxyUsers = value;
                NotifyPropertyChanged("ProxyUsers");
            }
        }

        /// <summary>
        /// Profile names offered in each user's profile combo. SetProfiles fills it with a leading
        /// null entry that stands for "no profile".
        /// </summary>
        private ObservableCollection<string> _profiles;
        public ObservableCollection<string> Profiles
        {
            get { return _profiles; }

            set
            {
                _profiles = value;
                NotifyPropertyChanged("Profiles");
            }
        }

        /// <summary>
        /// Gives access to the profiles panel and panel navigation. Setting it after initialization
        /// recounts licences straight away, because the licence tables already exist by then.
        /// </summary>
        private SecurityConfigurator _owner;
        public SecurityConfigurator Owner
        {
            get { return _owner; }

            set
            {
                _owner = value;
                if (this.IsInitialized)
                    UpdateUsedLicenses();
            }
        }

        /// <summary>
        /// Key for the MS Office counter. It shares the same maps as the integer values of
        /// LicenseType, so it must not collide with any of them.
        /// </summary>
        private const int MSOFFICELICENSE = -10;
        /// <summary>
        /// Counter panel for each licence key. The MS Office key is missing when the allowance is
        /// unlimited, because only a text label is shown in that case.
        /// </summary>
        private GenericSerializableHashtable<int, LicenseMiniPanel> _licenseLabels = null;
        /// <summary>
        /// Licences allowed per key, as reported by the server. A value of -1 is treated as having
        /// no cap.
        /// </summary>
        private GenericSerializableHashtable<int, int> _availableLicenses = null;
        /// <summary>
        /// Licences in use per key, rebuilt from scratch on every UpdateUsedLicenses call.
        /// </summary>
        private GenericSerializableHashtable<int, int> _usedLicenses = null;

        private string _dbSelected;
        public string DBSelected
        {
            get { return _dbSelected; }
            set
            {
                _dbSelected = value;
                NotifyPropertyChanged("DBSelected");
            }
        }

        #endregion
        #region UserCode

        public UsersPanel()
        {
            InitializeComponent();
        }




        /// <summary>
        /// The "never expires" option is hidden when the security service does not manage
        /// passwords.
        /// </summary>
        public Visibility PwdNeverExpiresVisibility
        {
            get
            {
                return !ServiceLocator.SecurityService.ManagePassword ?
                                                   Visibility.Collapsed :
                                                   Visibility.Visible;
            }
        }

        /// <summary>
        /// Empty when passwords are not managed, so no caption shows beside the hidden option.
        /// </summary>
        public string PwdNeverExpiresLabel
        {
            get
            {
                return !ServiceLocator.SecurityService.ManagePassword ?
                                                   string.Empty :
                                                   Localize.Me("Pwd Never Expires");
            }
        }

        /// <summary>
        /// Loads users and licence allowances. If the server refuses the licence query, the panel
        /// is disabled, but it still builds counters from an empty response.
        /// </summary>
        void UsersPanel_Initialized(object sender, EventArgs e)
        {
            var users = BoardServerInterface.BoardServerInterface.GetUsers();

            foreach (var user in users.Values)
            {
                Users.Add(user);
            }

            // The first filtered copy is taken directly. The change handler is attached only after
            // the initial fill, so loading does not run a search for every user added.
            ProxyUsers = new ObservableCollection<BoardAuthenticationObject>(Users);

            this.Users.CollectionChanged += Users_CollectionChanged;

            RefreshSort();

            GetAvailableLicensesResponse availableLicenses = null;
            try
            {
                availableLicenses = BoardServerInterface.BoardServerInterface.GetAvailableLicenses();
            }
            catch (Exception exc)
            {
                // Moves to the innermost exception, so the message shows the root cause rather
                // than a wrapper's text.
                while (exc.InnerException != null)
                {
                    exc = exc.InnerException;
                }

                string message = string.Format("Cannot manage users: {0}.", exc.Message);
                if (exc is BoardServerException)
                {
                    // Server exceptions can carry an extended description. It is appended only
                    // when it is non-empty.
                    string extDesc = ((BoardServerException)exc).GetExtendedDescription();
                    if (!string.IsNullOrEmpty(extDesc))
                        message += " Reason: " + extDesc;
                }

                BoardMessageBox.Show(message, "Access Denied", MessageBoxButton.OK, MessageBoxImage.Warning);

                // Disabling the panel blocks all edits, but the code below still lays out the
                // licence counters.
                this.IsEnabled = false;
            }

            if (availableLicenses == null)
            {
                // A default response lets InitLicenses run without a null check, so counters show
                // their default allowance.
                availableLicenses = new GetAvailableLicensesResponse();
            }

            InitLicenses(availableLicenses);
         }

        /// <summary>
        /// Every add or remove on Users re-applies the current search text, so the grid stays in
        /// step with the master list.
        /// </summary>
        private void Users_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateSearch();
        }

        /// <summary>
        /// Rebuilds the counter panels from the server response. The MS Office counter is stored
        /// under MSOFFICELICENSE next to the LicenseType keys.
        /// </summary>
        private void InitLicenses(GetAvailableLicensesResponse availableLicenses)
        {
            LicensesPanel.Children.Clear();
            _licenseLabels = new GenericSerializableHashtable<int, LicenseMiniPanel>();
            _availableLicenses = new GenericSerializableHashtable<int, int>();

            foreach (System.Collections.DictionaryEntry key in availableLicenses.LicenseCounter)
            {
                _availableLicenses.Add((int)key.Key, (int)key.Value);
            }

            _availableLicenses.Add(MSOFFICELICENSE, availableLicenses.MSOfficeCounter);


            // Adds one panel per LicenseType value. A kind the server did not report gets an
            // allowance of 0.
            foreach (LicenseType license in Enum.GetValues(typeof(LicenseType)))
            {
                LicenseMiniPanel lic = new LicenseMiniPanel
                                             {
                                                 Margin = new Thickness(0, 0, 20, 0),
                                                 Description = license,
                                                 Available = _availableLicenses.ContainsKey((int)license)
                                                                 ? _availableLicenses[(int) license]
                                                                 : 0
                                             };

                _licenseLabels.Add((int)license, lic);
                LicensesPanel.Children.Add(lic);
            }

            //ms office licenses
            if (_availableLicenses.ContainsKey(MSOFFICELICENSE) && _availableLicenses[MSOFFICELICENSE] == -1)
            {
                // An MS Office allowance of -1 shows a plain "[All]" label. No panel is
                // registered, so UpdateUsedLicenses never colours or updates it.
                var lbl = new TextBlock { Text = Localize.Me("MS Office: [All]"), Margin = new Thickness(0, 0, 20, 0) };
                LicensesPanel.Children.Add(lbl);
            }
            else
            {
                LicenseMiniPanel lic = new LicenseMiniPanel
                                             {
                                                 Margin = new Thickness(0, 0, 20, 0),
                                                 Description = "MS Office",
                                                 Available = _availableLicenses.ContainsKey(MSOFFICELICENSE)
                                                             ? _availableLicenses[MSOFFICELICENSE]
                                                             : 0
                                             };

                _licenseLabels.Add(MSOFFICELICENSE, lic);
                LicensesPanel.Children.Add(lic);
            }
        }

        /// <summary>
        /// Sorts the grid by type description and then by name. It is skipped while the grid has no
        /// field layout yet, for example during initialization before the grid is laid out.
        /// </summary>
        private void RefreshSort()
        {
            if (UsersDataGrid != null && UsersDataGrid.FieldLayouts.Count > 0)
            {
                FieldSortDescription field = new FieldSortDescription { Direction = ListSortDirection.Ascending, FieldName = "TypeDescription" };
                FieldSortDescription field2 = new FieldSortDescription { Direction = ListSortDirection.Ascending, FieldName = "Name" };

                // Clearing first keeps the two sort fields from piling up when this is called
                // again after each add.
                UsersDataGrid.FieldLayouts[0].SortedFields.Clear();
                UsersDataGrid.FieldLayouts[0].SortedFields.Add(field);
                UsersDataGrid.FieldLayouts[0].SortedFields.Add(field2);
            }
        }

        private void txtUsersSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateSearch();
        }

        /// <summary>
        /// Matches users by a trimmed, case-insensitive substring of Name, and leaves out users
        /// whose Name is null. For example, the search "  ann " matches "Joanna" but not "Anton".
        /// </summary>
        void UpdateSearch()
        {
            if (SearchTextBox == null || String.IsNullOrEmpty(SearchTextBox.Text))
                ProxyUsers = new ObservableCollection<BoardAuthenticationObject>(Users);

            ProxyUsers = new ObservableCollection<BoardAuthenticationObject>(Users.Where(user => user.Name != null && user.Name.Trim().ToLower().Contains(SearchTextBox.Text.Trim().ToLower())));
        }

        /// <summary>
        /// Builds the sorted profile-name list. The default string comparer orders null before any
        /// string, so the "no profile" entry stays first.
        /// </summary>
        public void SetProfiles(ObservableCollection<BoardSecurityProfile> profiles)
        {
            List<string> ls = new List<string> { null };
            if (profiles != null)
            {
                foreach (BoardSecurityProfile profile in profiles)
                {
                    ls.Add(profile.ProfileName);
                }
            }
            ls.Sort();
            Profiles = new ObservableCollection<string>(ls);
        }
        /// <summary>
        /// Clears the deleted profile from every user that pointed at it, then drops it from the
        /// combo list.
        /// </summary>
        public void ProfileDeleted(string profileName)
        {
            foreach (BoardAuthenticationObject user in this.Users)
            {
                if (user.CommonProfile == profileName)
                    user.CommonProfile = null;
            }

            if (_profiles.Contains(profileName))
                _profiles.Remove(profileName);
        }

        /// <summary>
        /// Adds the new name before removing the old one, so a combo bound to the old name can move
        /// to the new one. Users are re-pointed only when both names are non-empty.
        /// </summary>
        public void ProfileRenamed(string oldProfileName, string newProfileName)
        {
            _profiles.Add(newProfileName);
            if (!string.IsNullOrEmpty(oldProfileName) && !string.IsNullOrEmpty(newProfileName))
            {
                foreach (BoardAuthenticationObject user in this.Users)
                {
                    if (user.CommonProfile == oldProfileName)
                        user.CommonProfile = newProfileName;
                }
            }

            _profiles.Remove(oldProfileName);
        }
        #endregion
        #region Events

        /// <summary>
        /// Opens the new-user dialog. On OK, it adds the user unless the name already exists.
        /// </summary>
        private void ButtonAddUser_Click(object sender, RoutedEventArgs e)
        {
            NewBoardUserDialog dlg = new NewBoardUserDialog();

            BoardModalWindow window = new BoardModalWindow(dlg, new[] { dlg.OkButton, dlg.CancelButton });

            window.WindowClosed += delegate(object sender2, DialogCloseEventArgs args2)
            {
                if (args2.ClickedClosingButton == dlg.OkButton)
                {
                    // Users and groups share one name space, compared in upper case. A match only
                    // shows a message and returns, so nothing is added and the dialog is already
                    // closed.
                    foreach (BoardAuthenticationObject authOb in this.Users)
                    {
                        if (authOb.Name.ToUpper() == dlg.Username.ToUpper())
                        {
                            BoardMessageBox.Show("A user or group with this name already exists. Note: names are case insensitive.");
                            return;
                        }
                    }

                    BoardUser newUser = null;
                    // A user is created with a password only when the dialog supplies one.
                    // Otherwise the second constructor is used with false.
                    if (dlg.ProvidesPassword)
                    {
                        newUser = new BoardUser(dlg.Username, dlg.Password) { ForceOnNextLogin = dlg.ForceOnFirstLogin };
                    }
                    else
                    {
                        newUser = new BoardUser(dlg.Username, false);
                    }

                    this.Users.Add(newUser);
                    // The sort is re-applied, and the new row is then made active and scrolled
                    // into view.
                    this.RefreshSort();

                    UsersDataGrid.ActiveRecord = UsersDataGrid.GetRecordFromDataItem(newUser, false);
                    UsersDataGrid.BringDataItemIntoView(newUser, false);
                }
            };

            window.ShowDialog();
        }

        /// <summary>
        /// Same flow as adding a user, but creates a WinGroup. The name check is shared with users,
        /// so a group cannot reuse a user's name.
        /// </summary>
        private void ButtonAddWinGroup_Click(object sender, RoutedEventArgs e)
        {
            NewWinGroupDialog dlg = new NewWinGroupDialog();

            BoardModalWindow window = new BoardModalWindow(dlg, new[] { dlg.ButtonOk, dlg.ButtonCancel });

            window.WindowClosed += delegate(object sender2, DialogCloseEventArgs args2)
            {
                if (args2.ClickedClosingButton == dlg.ButtonOk)
                {
                    foreach (BoardAuthenticationObject authOb in this.Users)
                    {

                        if (authOb.Name.ToUpper() == dlg.Groupname.ToUpper())
                        {
                            BoardMessageBox.Show("A user or group with this name already exists. Note: names are case insensitive.");
                            return;
                        }
                    }

                    WinGroup newGroup = new WinGroup(dlg.Groupname);
                    this.Users.Add(newGroup);
                    this.RefreshSort();

                    UsersDataGrid.ActiveRecord = UsersDataGrid.GetRecordFromDataItem(newGroup, false);
                    UsersDataGrid.BringDataItemIntoView(newGroup, false);
                }
            };

            window.ShowDialog();

        }

        /// <summary>
        /// The button's Tag carries the user. The dialog opens only for a BoardUser whose
        /// PasswordEnabled is set, and it receives that user's previous passwords.
        /// </summary>
        private void UserPassword_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            FrameworkElement s = sender as FrameworkElement;

            if (s == null) return;

            BoardUser usr = s.Tag as BoardUser;

            if (usr == null || !usr.PasswordEnabled) return;


            SetPasswordDialog dlg = new SetPasswordDialog(usr.Name, usr.LastPasswords);

            BoardModalWindow window = new BoardModalWindow(dlg, new[] { dlg.OkButton, dlg.CancelButton });

            window.WindowClosed += delegate(object sender2, DialogCloseEventArgs args2)
            {
                if (args2.ClickedClosingButton == dlg.OkButton)
                {
                    // The dialog's Password result is stored directly as PasswordHash, and the
                    // force-change flag is copied with it.
                    usr.PasswordHash = dlg.Password;
                    usr.ForceOnNextLogin = dlg.ForceOnFirstLogin;
                    BoardMessageBox.Show("The password has been set.", "Password Set", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            };

            window.ShowDialog();
        }

        /// <summary>
        /// Removes the user or group held in the button's Tag, then recounts licences, since
        /// removed users no longer use their profile's licences.
        /// </summary>
        private void DeleteUser_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            DeleteButton b = sender as DeleteButton;

            if (b == null) return;

            var authObject = b.Tag as BoardAuthenticationObject;
            if (authObject == null) return;

            if (authObject is BoardUser)
            {
                // Users created on the cloud portal need an extra OK before they are deleted.
                if (authObject.CloudUser)
                {
                    MessageBoxResult inResult = ConfirmationCloudUser();
                    if (inResult == MessageBoxResult.Cancel) { return; }
                }

                Users.Remove(authObject);
            }
            else
            {
                // For a group, Cancel aborts. Yes also deletes the users linked to the group, and
                // No keeps them but clears their link.
                var result = BoardMessageBox.Show("Do you want to remove windows user that were created through this group?",
                                                  "Also delete users?",
                                                  MessageBoxButton.YesNoCancel,
                                                  MessageBoxImage.Question);
                if (result == MessageBoxResult.Cancel) return;
                Users.Remove(authObject);

                if (result == MessageBoxResult.Yes)
                {
                    // Matches are collected first and removed afterwards, because removing items
                    // from an ObservableCollection while enumerating it throws.
                    var usersToDelete = new List<BoardUser>();
                    foreach (var user in Users)
                        if (user is BoardUser && ((BoardUser)user).WindowsGroup == authObject.Name)
                            usersToDelete.Add((BoardUser)user);
                    foreach (var user in usersToDelete)
                        Users.Remove(user);
                }
                else
                {
                    // Only the WindowsGroup field changes here, so the collection is not modified
                    // during the loop.
                    foreach (var user in Users)
                        if (user is BoardUser && ((BoardUser)user).WindowsGroup == authObject.Name)
                            ((BoardUser)user).WindowsGroup = null;
                }
            }

            UpdateUsedLicenses();
        }

        /// <summary>
        /// The button's Tag is the profile combo, and the combo's Tag is the user. After a profile
        /// is created, the combo's SelectedItem binding is pushed back so it shows the new name.
        /// </summary>
        private void ButtonNewProfile_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            FrameworkElement s = sender as FrameworkElement;
            if (s == null) { return; }

            ComboBox cmbBox = s.Tag as ComboBox;
            if (cmbBox == null) return;

            BoardAuthenticationObject usr = cmbBox.Tag as BoardAuthenticationObject;

            if (usr == null) return;

            MakeProfile(usr);

            BindingExpression b = cmbBox.GetBindingExpression(Selector.SelectedItemProperty);

            if (b != null) b.UpdateTarget();
        }

        /// <summary>
        /// A user without a profile gets a new one. Otherwise the view switches to the profiles
        /// panel with the user's current profile selected.
        /// </summary>
        private void ButtonEditProfile_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            FrameworkElement s = sender as FrameworkElement;
            if (s == null) { return; }


            BoardAuthenticationObject usr = s.Tag as BoardAuthenticationObject;

            if (usr == null) return;

            if (string.IsNullOrEmpty(usr.CommonProfile))
            {
                MakeProfile(usr);
            }
            else
            {
                Owner.GoToProfilesPanel();
                Owner.profilesPanel.SelectProfile(usr.CommonProfile);
            }
        }

        /// <summary>
        /// Names the profile after the user unless that name is already listed. For example, user
        /// "Sales" with a "Sales" profile already present takes a fresh name from the profiles
        /// panel. The new profile is registered, assigned, and counted before the view switches.
        /// </summary>
        private void MakeProfile(BoardAuthenticationObject usr)
        {
            var profile = new BoardSecurityProfile();

            if (!Profiles.Contains(usr.Name))
                profile.ProfileName = usr.Name;
            else
                profile.ProfileName = Owner.profilesPanel.GetFreshProfileName();

            Owner.profilesPanel.AddProfile(profile);

            usr.CommonProfile = profile.ProfileName;

            UpdateUsedLicenses();

            Owner.GoToProfilesPanel();
        }

        /// <summary>
        /// Set while the previous combo selection is being restored, so the SelectionChanged that
        /// this raises is ignored.
        /// </summary>
        private bool cancelCheck;

        private void ComboBoxProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cancelCheck) return;
            var combo = sender as ComboBox;
            if (combo == null || combo.SelectedItem == null) return;
            var user = combo.Tag as BoardAuthenticationObject;
            if (user == null) return;
            // Nothing happens when the newly picked name equals the user's current profile. This
            // covers selection changes that only echo the stored value.
            if ((string)e.AddedItems[0] == user.CommonProfile) return;

            if (user.CloudUser)
            {
                MessageBoxResult inResult = ConfirmationCloudUser();
                // On Cancel, the removed item, or null if there was none, is put back under the
                // cancelCheck guard, so this handler does not run again for the restored value.
                if (inResult == MessageBoxResult.Cancel) { cancelCheck = true; combo.SelectedItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null; cancelCheck = false; return; }
            }

            // Stores the new profile name and recounts, because the licence usage depends on the
            // profile's settings.
            user.CommonProfile = (string)combo.SelectedItem;
            UpdateUsedLicenses();
        }

        private MessageBoxResult ConfirmationCloudUser()
        {
            var result = BoardMessageBox.Show("This user has been created from the Board Cloud portal and it's preferable to manage it from it. Do you really want to proceed?",
                                 "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            return result;
        }
        #endregion

        /// <summary>
        /// Keys each user and group by Name for the caller. Users is re-created if it reads as
        /// null, so the loop always has a collection to walk.
        /// </summary>
        public GenericSerializableHashtable<string, BoardAuthenticationObject> GetUsersHashtable()
        {
            GenericSerializableHashtable<string, BoardAuthenticationObject> users = new GenericSerializableHashtable<string, BoardAuthenticationObject>(false);

            if (Users == null)
            {
                Users = new ObservableCollection<BoardAuthenticationObject>();
            }

            foreach (BoardAuthenticationObject user in Users)
            {
                users.Add(user.Name, user);
            }

            return users;
        }


        /// <summary>
        /// Recounts, then fails on the first licence kind whose usage exceeds a capped allowance,
        /// showing a message. For example, with 5 available and 6 used it returns false. MS Office
        /// is checked separately under its own key.
        /// </summary>
        public bool CheckLicenses()
        {
            UpdateUsedLicenses();

            foreach (LicenseType license in Enum.GetValues(typeof(LicenseType)))
            {
                if (_usedLicenses.Contains((int)license) && _availableLicenses.ContainsKey((int)license) && _availableLicenses[(int)license] != -1 && _usedLicenses[(int)license] > _availableLicenses[(int)license])
                {
                    BoardMessageBox.Show(string.Format(Localize.Me("You have assigned too many licenses of type {0}."), EnumUtils.GetDescription(license)), Localize.Me("Error"), MessageBoxButton.OK, MessageBoxImage.Warning, false);
                    return false;
                }
            }

            // Uses the same -10 key as MSOFFICELICENSE. InitLicenses always adds this key to the
            // allowance map, and the recount seeds every allowance key in the usage map, so both
            // lookups have an entry.
            if (_availableLicenses[-10] != -1 && _usedLicenses[-10] > _availableLicenses[-10])
            {
                BoardMessageBox.Show("You have assigned too many licenses of type MS Office.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts licences in use and updates each counter panel. It does nothing until Owner is
        /// set, because profile details come from the Owner's profiles panel.
        /// </summary>
        public void UpdateUsedLicenses()
        {
            if (Owner == null) { return; }
            // Every allowance key starts at zero, so a licence kind with no users still shows 0.
            _usedLicenses = new GenericSerializableHashtable<int, int>();
            foreach (int license in _availableLicenses.Keys)
            {
                _usedLicenses.Add(license, 0);
            }
            if (Users != null)
            {
                foreach (BoardAuthenticationObject usr in Users)
                {
                    // Groups take no licences. A user counts only when its profile name matches a
                    // profile that uses Static assignment mode.
                    if (!(usr is WinGroup) && !string.IsNullOrEmpty(usr.CommonProfile))
                    {
                        var license = new LicenseType();
                        BoardSecurityProfile objProfile = null;
                        foreach (BoardSecurityProfile check in Owner.profilesPanel.Profiles)
                        {
                            if (check.ProfileName == usr.CommonProfile)
                            {
                                objProfile = check;
                                license = check.License;
                                break;
                            }
                        }
                        // One user adds 1 to its profile's licence and 1 more for each of MS
                        // Office and Mobile the profile enables. For example, two users on a
                        // static profile with MS Office enabled add 2 to the licence and 2 to MS
                        // Office.
                        if (objProfile != null && objProfile.LicenseAssignMode == LicenseMode.Static)
                        {
                            _usedLicenses[(int)license]++;
                            if (objProfile.IsMSOfficeEnabled)
                                _usedLicenses[MSOFFICELICENSE]++;
                            if (objProfile.IsMobileEnabled)
                                _usedLicenses[(int)LicenseType.Mobile]++;
                        }
                    }
                }
            }
            // Only keys that have a panel are shown. The MS Office "[All]" case has no panel, so
            // it is skipped.
            foreach (int license in _usedLicenses.Keys)
            {
                if (_licenseLabels.ContainsKey(license))
                {
                    {
                        if (_usedLicenses.ContainsKey(license))
                        {
                            _licenseLabels[license].Used = _usedLicenses[license];
                        }
                        else
                        {
                            _licenseLabels[license].Used = 0;
                        }
                        // A count turns red when it exceeds a capped allowance. An allowance of -1
                        // never turns red.
                        if (_licenseLabels[license].Available != -1 && _licenseLabels[license].Used > _licenseLabels[license].Available)
                        {
                            _licenseLabels[license].Foreground = Brushes.Red;
                        }
                        else
                        {
                            _licenseLabels[license].Foreground = Brushes.Black;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Asks for a target .txt file and writes the exported text of all users together with the
        /// profile list. Cancelling the dialog writes nothing.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            string file = null;
            var saveFileDialog1 = new SaveFileDialog { Filter = Localize.Me("Text File") + " (*.txt) | *.txt" };
            if (saveFileDialog1.ShowDialog() ?? false)
            {
                file = saveFileDialog1.FileName;
            }
            else
            {
                return;
            }
            using (var tw = File.CreateText(file))
            {
                var content = SecurityUtils.ExportAuthObjects(Users.ToList(), Owner.profilesPanel.Profiles.ToList());
                tw.Write(content);
            }
        }

        /// <summary>
        /// The Tag may hold a user or a group, and a group takes priority. The current selections
        /// are cloned first so that Cancel can put back the state from before the dialog opened.
        /// </summary>
        private void SetSelect_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            var s = sender as ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;
            if (s == null) return;
            var usr = s.Tag as BoardUser;
            var grp = s.Tag as WinGroup;
            if (usr == null && grp == null) return;
            BoardAuthenticationObject user = grp ?? (BoardAuthenticationObject)usr;
            var originalDBsSelection = Cloner.Clone(user.UserSelections);
            var selConf = new SpecificUserSelectionConfiguration(user);
            BoardModalWindow window = new BoardModalWindow(selConf, new[] { selConf.OkButton, selConf.CancelButton });
            window.WindowClosed += delegate(object sender2, DialogCloseEventArgs args2)
            {
                GenericSerializableHashtable<string, List<UserSelection>> selectionList = new GenericSerializableHashtable<string, List<UserSelection>>();
                // OK stores the dialog's per-database selections on the user, and Cancel restores
                // the clone taken earlier.
                if (args2.ClickedClosingButton == selConf.OkButton)
                {
                    selectionList = selConf.DBsSelections;
                    user.UserSelections = selectionList;
                }
                else
                {
                    user.UserSelections = originalDBsSelection;
                }
            };
            window.ShowDialog(668, 700, true);
        }

        /// <summary>
        /// Keeps the text of the newly selected database and ignores changes that add nothing.
        /// </summary>
        private void ComboBoxDBSelected_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
                DBSelected = e.AddedItems[0].ToString();
        }

        /// <summary>
        /// Edits selections for a BoardUser only. The result is stored on OK, and this variant
        /// restores no copy when Cancel is pressed.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var s = sender as ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;
            if (s == null) return;
            var user = s.Tag as BoardUser;
            if (user == null) return;
            var selConf = new SpecificUserSelectionConfiguration(user);
            BoardModalWindow window = new BoardModalWindow(selConf, new[] { selConf.OkButton, selConf.CancelButton });
            window.WindowClosed += delegate(object sender2, DialogCloseEventArgs args2)
                {
                    GenericSerializableHashtable<string, List<UserSelection>> selectionList = new GenericSerializableHashtable<string, List<UserSelection>>();
                    if (args2.ClickedClosingButton == selConf.OkButton)
                    {
                        selectionList = selConf.DBsSelections;
                        user.UserSelections = selectionList;
                    }
                };
            window.ShowDialog(668, 700, true);
        }
    }
}
