/*
 * Holds the folder profile panel: a user control and the view model that the list and rules panes
 * share as their Model. The view model loads profiles from the server once and keeps the edited
 * list in AvailableFolderProfiles. GetHashtableFastFolderProfiles and IsAllOk turn that list back
 * into an Id-keyed table and check names before saving. Its constructor builds both child
 * controls, handing each this instance, and reads whether folder profile security is on. The
 * panel's Dispose calls the view model's Cleanup, which disposes both child controls.
 */
using System.Windows.Controls;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSharedStructures.Events;
using BoardSharedStructures.Security;
using BoardUtilities;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BoardServerInterface;

namespace TelriVio
{
    public class FolderProfilePanelViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Set by the list view model on selection, add and rename, and read by the rules view
        /// model for the displayed name; as a plain auto-property it raises no change notification.
        /// </summary>
        public FolderProfile SelectedFolderProfile { get; set; }

        private GenericSerializableHashtableFast<string, FolderProfile> _folders = null;
        public GenericSerializableHashtableFast<string, FolderProfile> Folders
        {
            get
            {
                // Fetched from the server on first read and cached; assigning null makes the next
                // read fetch again.
                return _folders ?? (_folders = BoardServerInterface.BoardServerInterface.GetFolderProfiles());
            }

            set { _folders = value; }
        }

        #endregion


        #region Constructor

        public FolderProfilePanelViewModel()
        {
            // Both controls receive this instance, so their view models work on the same profile
            // list and selection.
            AvailableFolderProfilesControl = new AvailableFolderProfiles(this);
            FolderProfileRulesControl = new FolderProfileRules(this);
            // Goes through the property setter, so UpdateSecurityFolderProfileEnabled is broadcast
            // once during construction.
            IsFolderProfileSecurityEnabled = BoardContext.Current.IsSecurityFolderProfileEnabled;
        }


        #endregion


        #region Properties

        private AvailableFolderProfiles _availableFolderProfilesControl;
        public AvailableFolderProfiles AvailableFolderProfilesControl
        {
            get => _availableFolderProfilesControl;
            set => _availableFolderProfilesControl = value;
        }

        private FolderProfileRules _folderProfileRulesControl;
        public FolderProfileRules FolderProfileRulesControl
        {
            get => _folderProfileRulesControl;
            set => _folderProfileRulesControl = value;
        }

        private bool _isFolderProfileSecurityEnabled;
        public bool IsFolderProfileSecurityEnabled
        {
            get => _isFolderProfileSecurityEnabled;
            set
            {
                _isFolderProfileSecurityEnabled = value;
                RaisePropertyChanged(() => IsFolderProfileSecurityEnabled);
                // Sent on every assignment, even when the value is unchanged.
                Messenger.Default.Send(new UpdateSecurityFolderProfileEnabled
                {
                    IsEnabled = IsFolderProfileSecurityEnabled
                });
            }
        }

        private ObservableCollection<FolderProfile> _availableFolderProfiles = null;
        public ObservableCollection<FolderProfile> AvailableFolderProfiles
        {
            get
            {
                if(_availableFolderProfiles == null)
                {
                    // Built once from Folders; afterwards edits live only in this collection until
                    // GetHashtableFastFolderProfiles copies them out.
                    _availableFolderProfiles = GetFolders();
                }
                return _availableFolderProfiles;
            }
            set
            {
                _availableFolderProfiles = value;
                RaisePropertyChanged(() => AvailableFolderProfiles);
            }
        }

        /// <summary>
        /// This method returns a collection of all folder profiles
        /// </summary>
        public ObservableCollection<FolderProfile> GetFolders()
        {
            ObservableCollection<FolderProfile> options = new ObservableCollection<FolderProfile>();
            foreach(var profile in Folders.Values)
            {
                options.Add((FolderProfile)profile);
            }
            return options;
        }

        /// <summary>
        /// This method returns a hashtable of all changes made to the folder profiles panel
        /// </summary>
        public GenericSerializableHashtableFast<string, FolderProfile> GetHashtableFastFolderProfiles()
        {
            GenericSerializableHashtableFast<string, FolderProfile> fastProfiles = new GenericSerializableHashtableFast<string, FolderProfile>();
            foreach (var profile in AvailableFolderProfiles)
            {
                // Keys are the profile Ids as strings, so renaming a profile does not change its
                // key.
                fastProfiles.Add(profile.Id.ToString(), profile);
            }
            return fastProfiles;
        }

        /// <summary>
        /// Returns true/false depending on whether all folderprofiles have unique names, this is used when clicking the save changes button
        /// as a check to not save anything in the case of duplicate names existing.
        /// </summary>
        public bool IsAllOk()
        {
            bool isOk = true;
            HashSet<string> hash = new HashSet<string>();
            foreach (var folderProfile in AvailableFolderProfiles)
            {
                // Not short-circuited, so every name is still added. Example: names A, B, A give
                // true, true, false, so the result is false; an empty list gives true.
                isOk &= hash.Add(folderProfile.Name); // adds returns true or false depending if value already exist
            }
            return isOk;
        }

        #endregion


        #region IDisposable Members

            public override void Cleanup()
            {
                base.Cleanup();
                // The rules control's Dispose runs its view model's Cleanup, which unregisters
                // that view model's messenger handlers.
                AvailableFolderProfilesControl.Dispose();
                FolderProfileRulesControl.Dispose();
            }
        #endregion




    }

    /// <summary>
    /// Interaction logic for FolderProfilesPanel.xaml
    /// </summary>
    public partial class FolderProfilesPanel : BoardBindableUserControl, IDisposable
    {
        #region Properties

        private FolderProfilePanelViewModel _model;
        public FolderProfilePanelViewModel Model
        {
            // Created on first access, so the constructor's DataContext assignment is what creates
            // the instance.
            get => _model ?? (_model = new FolderProfilePanelViewModel());
        }
        #endregion


        #region Constructor

        public FolderProfilesPanel()
        {
            // Set before InitializeComponent so bindings in the markup resolve against the view
            // model as it loads.
            DataContext = Model;
            InitializeComponent();
        }


        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Delegates teardown to the view model's Cleanup, which disposes both child controls.
            Model.Cleanup();
        }

        #endregion


    }







}
