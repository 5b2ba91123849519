/*
 * Backs the dialog that creates a folder profile or renames an existing one. The constructor
 * proposes a default name that no profile in the panel model uses yet. SaveRule checks the chosen
 * name against the model's available profiles. If the name is free, it sends an add message
 * through the default MVVM Light messenger when no current profile was given, and a rename message
 * otherwise.
 */
using System.Windows;
using BoardSharedStructures.Security;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Linq;

namespace TelriVio
{
    public class AddFolderProfileDialogViewModel
    {
        /// <summary>
        /// Current FolderProfile null se si sta creando un nuovo profilo
        /// </summary>
        private FolderProfile CurrentFolderProfile { get; set; }

        /// <summary>
        /// Nome del folder profile
        /// </summary>
        public string FolderProfileName { get; set; }

        /// <summary>
        /// SaveRuleCommand
        /// </summary>
        public RelayCommand SaveRuleCommand { get; set; }

        /// <summary>
        /// Model
        /// </summary>
        public FolderProfilePanelViewModel Model { get; set; }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="model"></param>
        public AddFolderProfileDialogViewModel(FolderProfilePanelViewModel model, FolderProfile currentFolderProfile = null)
        {
            Model = model;
            SaveRuleCommand = new RelayCommand(SaveRule);
            CurrentFolderProfile = currentFolderProfile;
            // This must run after Model is set, because the default name is checked against
            // Model.AvailableFolderProfiles.
            FolderProfileName = GetDefaultFolderProfileName();
        }

        /// <summary>
        /// SaveRule
        /// </summary>
        private void SaveRule()
        {
            // For a duplicate name, a message box is shown and no message is sent.
            if (!IsValidName())
            {
                BoardMessageBox.Show(Localize.Me("Folder profile name already existing.\r\nChoose a different name."),
                                     Localize.Me("Invalid Folder Profile Name"),
                                     MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            //Salvataggio nuovo profilo
            if (CurrentFolderProfile == null)
                Messenger.Default.Send(new AddNewFolderProfileMessage(){FolderProfileName = FolderProfileName});
            else
                Messenger.Default.Send(new UpdateFolderProfileName{CurrentFolderProfile = CurrentFolderProfile, Name = FolderProfileName});
        }

        /// <summary>
        /// IsValidName
        /// </summary>
        /// <returns></returns>
        private bool IsValidName()
        {
            // For a new profile, any existing profile with exactly the same name makes the name
            // invalid; the comparison is ordinal and case-sensitive.
            if (CurrentFolderProfile == null)
                return Model.AvailableFolderProfiles.All(availableFolderProfile => 
                    availableFolderProfile.Name != FolderProfileName);

            // When renaming, a match with the profile's own Id is allowed, so keeping the current
            // name passes.
            foreach (var availableFolderProfile in Model.AvailableFolderProfiles)
            {
                if (availableFolderProfile.Name == FolderProfileName && availableFolderProfile.Id != CurrentFolderProfile.Id)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Metodo per ottenere il nome di default di un folder profile in caso di creazione di uno nuovo
        /// </summary>
        /// <returns></returns>
        private string GetDefaultFolderProfileName()
        {
            string profName = Localize.Me("New Profile");
            var i = 0;
            // Tries "New Profile", then "New Profile 1", "New Profile 2" and so on, until no
            // available profile uses the name. For example, if "New Profile" and "New Profile 1"
            // exist, the result is "New Profile 2".
            while (Model.AvailableFolderProfiles.Any(prof => prof.Name == profName))
            {
                i++;
                profName = Localize.Me("New Profile ") + i;
            }

            return profName;
        }
    }
}
