/*
 * Backs the folder profile list: commands and messenger messages let the user select, add, rename
 * and delete profiles, and each change is written into the FolderProfilePanelViewModel passed to
 * the constructor. The list itself lives in that model's AvailableFolderProfiles, so this view
 * model and the rules view model work on the same collection. Selecting a profile looks it up by
 * name and broadcasts its rules in a SelectedFolderProfilesRulesMessage. Deleting one broadcasts
 * ResetFolderProfileRulesMessage so the rules pane empties. Adding and renaming open a modal
 * AddFolderProfileDialog, while the AddNewFolderProfileMessage and UpdateFolderProfileName
 * handlers perform the actual list changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BoardSharedStructures;
using BoardSharedStructures.Events;
using BoardSharedStructures.Security;
using TelriVio.RequestManagementPanel;
using BoardUtilities;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio
{
    public class AvailableFolderProfilesViewModel : ViewModelBase
    {
        #region Commands

        public RelayCommand<FolderProfile> FolderProfileSelected { get; set; }
        public RelayCommand AddNewFolderProfileCommand { get; set; }
        public RelayCommand<FolderProfile> DeleteFolderProfileCommand { get; set; }
        public RelayCommand<FolderProfile> EditFolderProfileNameCommand { get; set; }

        #endregion


        #region Constructor

        /// <summary>
        /// The handlers registered here stay subscribed to the default messenger until Cleanup
        /// runs, so an instance that is never cleaned up keeps receiving profile messages.
        /// </summary>
        public AvailableFolderProfilesViewModel(FolderProfilePanelViewModel model)
        {
            FolderProfileSelected = new RelayCommand<FolderProfile>(LoadFolderProfileRules);
            AddNewFolderProfileCommand = new RelayCommand(ShowNewFolderProfileDialog);
            DeleteFolderProfileCommand = new RelayCommand<FolderProfile>(DeleteFolderProfile);
            EditFolderProfileNameCommand = new RelayCommand<FolderProfile>(UpdateFolderProfileName);

            Model = model;

            Messenger.Default.Register<AddNewFolderProfileMessage>(this, mess => AddNewFolderProfile(mess.FolderProfileName));
            Messenger.Default.Register<UpdateFolderProfileName>(this, mess => UpdateFolderProfileName(mess.Name, mess.CurrentFolderProfile));
            Messenger.Default.Register<UpdateFolderProfile>(this, mess => UpdateCurrentFolderProfile(mess.Rules));
            // Assigning through the property rather than the field also loads the profile's rules,
            // because the setter calls LoadFolderProfileRules.
            Messenger.Default.Register<SelectFolderProfileMessage>(this, mess => SelectedFolderProfile = mess.CurrentFolderProfile);
        }


        #endregion


        #region Properties

        /// <summary>
        /// Storage is delegated to Model, so reads and writes here act on the collection shared
        /// with FolderProfilePanelViewModel; the getter throws once Model is null, as it is after
        /// Cleanup.
        /// </summary>
        public ObservableCollection<FolderProfile> AvailableFolderProfiles
        {
            get => Model.AvailableFolderProfiles;
            set
            {
                Model.AvailableFolderProfiles = value;
                RaisePropertyChanged(() => AvailableFolderProfiles);
            }
        }

        private FolderProfilePanelViewModel _model;

        public FolderProfilePanelViewModel Model
        {
            get => _model;
            set
            {
                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        private FolderProfile _selectedFolderProfile;

        public FolderProfile SelectedFolderProfile
        {
            get => _selectedFolderProfile;
            set
            {
                _selectedFolderProfile = value;
                RaisePropertyChanged(() => SelectedFolderProfile);
                // Every assignment reloads rules, even for the same profile; a null value is
                // ignored by LoadFolderProfileRules.
                LoadFolderProfileRules(value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Looks the profile up by name in a snapshot of the current list. If found, it records the
        /// passed instance as the model's selection and broadcasts the matched entry's rules, which
        /// FolderProfileRulesViewModel.SetRules takes as its Rules. A null profile or a name not in
        /// the list changes nothing.
        /// </summary>
        private void LoadFolderProfileRules(FolderProfile folderProfile)
        {
            if(folderProfile == null) return;

            var fp = AvailableFolderProfiles.ToList().FirstOrDefault(x => x.Name == folderProfile.Name);

            if(fp == null) return;
            // This must come before the send, because SetRules reads
            // Model.SelectedFolderProfile.Name while handling the message.
            Model.SelectedFolderProfile = folderProfile;

            Messenger.Default.Send(new SelectedFolderProfilesRulesMessage {Rules = fp.Rules});
        }

        /// <summary>
        /// Replaces the rules of the model's selected profile with the collection sent by
        /// FolderProfileRulesViewModel.AddNewRule; a profile must already be selected, since
        /// Model.SelectedFolderProfile is dereferenced without a check.
        /// </summary>
        private void UpdateCurrentFolderProfile(ObservableCollection<FolderProfileRule> rules)
        {
            Model.SelectedFolderProfile.Rules = rules;
        }

        /// <summary>
        /// Builds a new list in the original order, swapping the entry whose Id matches for a fresh
        /// FolderProfile with the new name, the same Id and the same Rules collection. Example:
        /// [A(id1), B(id2)] renamed at id2 to "C" gives [A, new C(id2)], and the old B instance is
        /// also named "C". The new list replaces the model's and is broadcast in
        /// UpdateFolderProfileCollection.
        /// </summary>
        private void UpdateFolderProfileName(string newFolderProfileName, FolderProfile currentFolderProfile)
        {
            var selectedRules = new ObservableCollection<FolderProfile>();
            FolderProfile fp;
                
            foreach(FolderProfile afp in AvailableFolderProfiles)
            {
                fp = null;
                if(afp.Id == currentFolderProfile.Id)
                {
                    fp = new FolderProfile();

                    fp.Name = newFolderProfileName;
                    fp.Id = afp.Id;
                    fp.Rules = afp.Rules;
                    // The old instance is renamed too, so code that still holds it sees the new name.
                    afp.Name = newFolderProfileName;
                    // Keeps the model's selection pointing at the instance that is actually in the
                    // new list.
                    if (Model.SelectedFolderProfile != null && Model.SelectedFolderProfile.Id == afp.Id)
                    {
                        Model.SelectedFolderProfile = fp;
                    }
                    selectedRules.Add(fp);
                }
                // fp is reset to null at the top of each pass, so only the matched entry is
                // replaced and every other entry is copied as is.
                if (fp == null)
                {
                    selectedRules.Add(afp);
                }
            }
            AvailableFolderProfiles = selectedRules;
            Messenger.Default.Send(new UpdateFolderProfileCollection {FolderProfiles = AvailableFolderProfiles});
        }

        /// <summary>
        /// Adds a profile with a fresh Guid and an empty rule list to the shared collection and
        /// makes it the model's selection; no SelectedFolderProfilesRulesMessage is sent here.
        /// </summary>
        private void AddNewFolderProfile(string folderProfileName)
        {
            var folderProfile = new FolderProfile
            {
                Id = Guid.NewGuid(),
                Name = folderProfileName,
                Rules = new ObservableCollection<FolderProfileRule>()
            };

            var options =  AvailableFolderProfiles;
            options.Add(folderProfile);
            // options is the same collection instance, so this assignment only stores it back and
            // raises the change notification.
            AvailableFolderProfiles = options;

            Model.SelectedFolderProfile = folderProfile;
        }

        /// <summary>
        /// Opens the rename dialog with the profile passed in and its current name filled into the
        /// dialog's view model.
        /// </summary>
        private void UpdateFolderProfileName(FolderProfile selectedFolderProfile)
        {
            var content = new AddFolderProfileDialog(Model, selectedFolderProfile);
            content.ViewModel.FolderProfileName = selectedFolderProfile.Name;

            var dialog = new BoardModalWindow(content, content.closeButton, content.saveButton);
            dialog.ShowDialog(true);
        }

        /// <summary>
        /// After a Yes answer, removes the first profile whose Name equals the given one and tells
        /// the rules pane to reset; a No answer or no match leaves everything unchanged.
        /// </summary>
        private void DeleteFolderProfile(FolderProfile folderProfile)
        {
            if (BoardMessageBox.Show(BoardUtilities.Globalization.Localize.Me("Do you really want to delete the selected profile?"),
                    BoardUtilities.Globalization.Localize.Me("Warning"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                foreach (FolderProfile fp in AvailableFolderProfiles)
                {
                    if(fp.Name == folderProfile.Name)
                    {
                        AvailableFolderProfiles.Remove(fp);
                        
                        Messenger.Default.Send(new ResetFolderProfileRulesMessage());
                        // Leaving the loop right after Remove keeps the enumerator from advancing
                        // over a modified ObservableCollection, which would throw.
                        break;
                    }
                }
            }
        }

        private void ShowNewFolderProfileDialog()
        {
            // Same dialog as the rename command, but given null for the profile and no prefilled
            // name.
            var content = new AddFolderProfileDialog(Model, null);
            var dialog = new BoardModalWindow(content, content.closeButton, content.saveButton);
            dialog.ShowDialog(true);
        }


        #endregion

        /// <summary>
        /// Drops the model reference and unregisters every message handler of this instance; after
        /// this, members that read Model throw.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            Model = null;
            Messenger.Default.Unregister(this);
        }
    }
}
