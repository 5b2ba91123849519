/*
 * Adds a folder rule to the selected folder profile. SaveRule sends an AddNewRuleMessage through
 * the default messenger with a rule for FolderPath that starts invisible and does not propagate.
 * If the selected profile already has a rule for the same path, it only shows a message instead.
 */
using System.Linq;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio
{
    public class AddFolderProfileRuleViewModel : ViewModelBase
    {
        /// <summary>
        /// SaveRuleCommand
        /// </summary>
        public RelayCommand SaveRuleCommand { get; set; }

        /// <summary>
        /// Model
        /// </summary>
        public FolderProfilePanelViewModel Model { get; set; }

        /// <summary>
        /// FolderPath
        /// </summary>
        public string FolderPath { get; set; }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="model"></param>
        public AddFolderProfileRuleViewModel(FolderProfilePanelViewModel model)
        {
            Model = model;
            SaveRuleCommand = new RelayCommand(SaveRule);
        }

        /// <summary>
        /// SaveRule
        /// </summary>
        private void SaveRule()
        {
            if (!FolderAlreadyConfigured())
                Messenger.Default.Send(new AddNewRuleMessage()
                {
                    Rule = new FolderProfileRule()
                    {
                        AccessLevel = TSECURITYACCESS.INVISIBLE,
                        Folder = FolderPath,
                        PropagateAccessLevel = false
                    }
                });
            else
                BoardMessageBox.Show(Localize.Me("Folder already configured."));
        }

        /// <summary>
        /// FolderAlreadyConfigured
        /// </summary>
        /// <returns></returns>
        private bool FolderAlreadyConfigured()
        {
            // Paths are compared as exact strings, and Model.SelectedFolderProfile must be set.
            return Model.SelectedFolderProfile.Rules.Any(rule => rule.Folder == FolderPath);
        }
    }
}
