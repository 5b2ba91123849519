/*
 * Lets security settings for users, security profiles, folder profiles and database profiles be
 * edited on separate tabs and saved to the server. On initialization it links the users and
 * profiles panels, hides the administrative tabs from non-administrators, and with anything but an
 * exact Developer license shows only an error label. Saving runs checks in a fixed order and stops
 * at the first failure with a message box. Only when every check passes are all collected
 * hashtables sent to the server. Rename, delete and update events from the profiles panel are
 * forwarded to the users panel so user assignments follow profile changes.
 */
#region references

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardUtilities;
using BoardClientLibrary;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.Messaging;
using BoardSharedStructures.Security;
using BoardUtilities.Security;
using BoardServerInterface;

#endregion
namespace TelriVio
{
    /// <summary>
    /// Interaction logic for SecurityConfigurator.xaml
    /// </summary>
    public partial class SecurityConfigurator : BoardBindableUserControl, IDisposable
    {
        #region public properties

        /// <summary>
        /// Ok button public accessor
        /// </summary>
        public Button OkButton
        {
            get
            {
                // Returns the button declared in the XAML so code outside this control can reach
                // it.
                return ButtonOk;
            }
        }

        /// <summary>
        /// Cancel button public accessor
        /// </summary>
        public Button CancelButton
        {
            get 
            {
                return ButtonCancel;
            }
        }

        #endregion
        #region constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public SecurityConfigurator()
        {
            // Builds the XAML tree; the named panels and buttons used by every other member are
            // only set after this call.
            InitializeComponent();
        }

        #endregion
        #region UI handlers

        private void SecurityConfigurator_Initialized(object sender, EventArgs e)
        {
            // Any license other than exactly Developer leaves Cancel as the only active button,
            // since the tabs, OK and Apply are hidden.
            if (LicenseUtils.IsExactly(LicenseType.Developer))
            {
                bool isAdmin = BoardContext.Current.IsAdministrator;

                // The users panel gets the profiles panel's own collection, so the profiles
                // offered for users come from that list.
                usersPanel.Owner = this;
                profilesPanel.Owner = this;

                usersPanel.SetProfiles(profilesPanel.Profiles);
                profilesPanel.SetAllFolderProfiles(FolderProfilesPanel.Model.AvailableFolderProfiles);

                if (!isAdmin)
                {
                    UsersTab.Visibility = Visibility.Collapsed;
                    ProfilesTab.Visibility = Visibility.Collapsed;
                    FolderProfilesPanelTap.Visibility = Visibility.Collapsed;

                    // Moves the selection off the collapsed tabs; GoToProfilesPanel treats index 1
                    // as the profiles tab.
                    MainTabControl.SelectedIndex = 2;
                }
            }
            else
            {
                ErrorLabel.Visibility = Visibility.Visible;
                MainTabControl.Visibility = Visibility.Collapsed;

                OkButton.Visibility = Visibility.Collapsed;
                // Disabled as well as hidden, so SaveChanges cannot be reached through this
                // button.
                OkButton.IsEnabled = false;

                ButtonApply.Visibility = Visibility.Collapsed;
                ButtonApply.IsEnabled = false;
            }

            // Registered whatever the license, so any later UpdateFolderProfileCollection message
            // refreshes the folder profiles known to the profiles panel.
            Messenger.Default.Register<UpdateFolderProfileCollection>(this, mess => 
            {
                profilesPanel.SetAllFolderProfiles(mess.FolderProfiles);
            });
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if(!SaveChanges())
            {
                // Marking the routed Click as handled keeps ancestors from seeing it when the save
                // fails, while the error message has already been shown.
                e.Handled = true;
            }
        }

        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            // The result is ignored; a failing check has already shown its message and the control
            // stays as it is.
            SaveChanges();
        }

        #endregion
        #region normal private methods

        /// <summary>
        /// Returns false at the first failing check, after showing a message box, and true only
        /// after the server save calls have run.
        /// </summary>
        private bool SaveChanges()
        {
            /* Persists Db security profiles changes if a database was selected */
            dbProfilesPanel.SaveCurrentDbChanges(); 

            GenericSerializableHashtable<string,BoardSecurityProfile> profilesHashtable = profilesPanel.GetProfilesHashtable();
            GenericSerializableHashtable<string,BoardAuthenticationObject> userHashtable = usersPanel.GetUsersHashtable();

            /* First check if there are some problems with the security that
             * should be corrected before the user configuration methods are
             * closed. For example, the user assigned no profile. */

            #region always performed

            /*
             * 1. Check if all the folder profiles are valid.
             */

            if (FolderProfilesPanel.Model.IsAllOk() == false)
            {
                BoardMessageBox.Show(Localize.Me("Not all the folder profile name are valid.\r\nFolder Profile name must be unique."),
                                     Localize.Me("Error"),
                                     MessageBoxButton.OK, MessageBoxImage.Hand);

                return false;
            }

            GenericSerializableHashtableFast<string, FolderProfile> folderProfilesHashtable = FolderProfilesPanel.Model.GetHashtableFastFolderProfiles();

            #endregion

            // Any profile flagged as administrator must carry a Developer license; the first one
            // that does not aborts the save.
            foreach (var profile in profilesHashtable.Values)
            {
                if ((profile).IsAdmin)
                {
                    if ((profile).License != BoardSharedStructures.Security.LicenseType.Developer)
                    {
                        BoardMessageBox.Show(string.Format(Localize.Me("Profile '{0}' is Administrator but has not a Developer license."), profile.ProfileName), Localize.Me("Invalid Administrator"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                }
            }

            /*
             * 2. For each authentication object, check if a security profile (common) is assigned.
             */

            bool atLeastOneAdministrator = false;
            // A user whose common profile is empty or not a key of the profiles hashtable has it
            // set to null and then fails the next check. For example, a user still pointing at a
            // deleted profile "Sales" gets null and the save stops with "has no security profile
            // assigned". The null stays on the user object after the failure.
            foreach (BoardAuthenticationObject aAO in userHashtable.Values)
            {
                if (string.IsNullOrEmpty(aAO.CommonProfile) || profilesHashtable == null || !profilesHashtable.ContainsKey(aAO.CommonProfile))
                {
                    aAO.CommonProfile = null;
                }
                else if (!atLeastOneAdministrator && profilesHashtable[aAO.CommonProfile].IsAdmin)
                {
                    atLeastOneAdministrator = true;
                }

                if (string.IsNullOrEmpty(aAO.CommonProfile))
                {
                    BoardMessageBox.Show(string.Format(Localize.Me("'{0}' has no security profile assigned."), aAO.Name),
                                            Localize.Me("Profile not set"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }

            // An empty user table passes without an administrator; with one or more users, at
            // least one must have a profile whose IsAdmin is true.
            if (userHashtable.Count > 0 && !atLeastOneAdministrator)
            {
                BoardMessageBox.Show("There is no user with administrative rights.\r\n\r\nPlease create a user with the option 'Administrator' checked in its profile.",
                    "No Administrator", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // The users panel's own license check; false aborts the save.
            if (!usersPanel.CheckLicenses())
            {
                return false;
            }

            /*
             * 4. Correct eventual problems arisen from clearing of the security database
             * profiles collection.
             * 
             * 5. If a security database profile is present, its access mode is "Fenvatro builder"
             * and it is a profile manager for at least one profile of that database.
             */

            GenericSerializableHashtable<String, GenericSerializableHashtable<String, BoardDbProfile>> allDbProfilesHashtable;
            allDbProfilesHashtable = dbProfilesPanel.AllDbProfilesHashtable;
            List<string> dbsToRemove = new List<string>();
            // Null database entries are gathered first and removed in a second pass, so the key
            // collection is not modified while it is being enumerated.
            foreach (String databaseKey in allDbProfilesHashtable.Keys)
            {
                if (allDbProfilesHashtable[databaseKey] == null)
                {
                    dbsToRemove.Add(databaseKey);
                }
            }
            foreach (String databaseToRemove in dbsToRemove)
            {
                allDbProfilesHashtable.Remove(databaseToRemove);
            }

            foreach (String databaseKey in allDbProfilesHashtable.Keys)
            {
                // Databases with no profiles are skipped. Otherwise one profile must be both
                // FenvatroBuilder access and profile manager: two profiles, one builder but not
                // manager and one manager but not builder, fail this check.
                if (allDbProfilesHashtable[databaseKey].Count > 0)
                {
                    bool oneIsBuilder = false;
                    foreach (String dbProfileKey in allDbProfilesHashtable[databaseKey].Keys)
                    {
                        if (allDbProfilesHashtable[databaseKey][dbProfileKey].DbAccessMode == DatabaseAccessMode.FenvatroBuilder && allDbProfilesHashtable[databaseKey][dbProfileKey].IsProfileManager)
                        {
                            oneIsBuilder = true;
                            break;
                        }
                    }
                    if (!oneIsBuilder)
                    {
                        BoardMessageBox.Show(string.Format(Localize.Me("Database {0} requires at least a security profile with 'Access Mode' and 'Security System' set to 'Builder'."), databaseKey), Localize.Me("Error"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                }
            }

            /* If there are no invalid errors, then we send the collected hashtables
             * to the server. This is a synchronous action. */

            BoardServerInterface.BoardServerInterface.SaveSecurity(userHashtable, profilesHashtable, allDbProfilesHashtable, folderProfilesHashtable);
            // Runs after SaveSecurity, and the local context is updated only after both calls
            // return, so the client flag follows what was sent.
            BoardServerInterface.BoardServerInterface.FolderProfileStatusSave(FolderProfilesPanel.Model.IsFolderProfileSecurityEnabled);

            BoardContext.Current.IsSecurityFolderProfileEnabled = FolderProfilesPanel.Model.IsFolderProfileSecurityEnabled;

            WorkspaceCommands.ShowNotification.Execute(new Notification("Security settings saved."), BoardContext.Current.MainWindow);

            // Reached only on success, after the notification is shown.
            dbProfilesPanel.Reset();

            return true;
        }

        /// <summary>
        /// Public entry point that switches the tab control to index 1.
        /// </summary>
        public void GoToProfilesPanel()
        {
            MainTabControl.SelectedIndex = 1;
        }

        #endregion
        #region panel event handlers

        void profilesPanel_ProfileRenamed(string oldProfileName, string newProfileName)
        {
            // Lets the users panel update users that refer to the old profile name.
            usersPanel.ProfileRenamed(oldProfileName, newProfileName);
        }

        void profilesPanel_ProfileDeleted(string profilename)
        {
            usersPanel.ProfileDeleted(profilename);
        }

        void profilesPanel_ProfilesUpdated(System.Collections.ObjectModel.ObservableCollection<BoardSharedStructures.Security.BoardSecurityProfile> profiles)
        {
            usersPanel.SetProfiles(profiles);
        }

        #endregion

        public void Dispose()
        {
            // Only the folder profiles panel is disposed here.
            FolderProfilesPanel.Dispose();
        }
    }
}
