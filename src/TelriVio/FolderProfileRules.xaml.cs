/*
 * Drives the rules pane for the selected folder profile. FolderProfileRulesViewModel receives a
 * profile's rules through SelectedFolderProfilesRulesMessage, shows them in Rules and edits them
 * in place. Access level and propagation changes update the matching rule by Folder, while rules
 * are added through an AddNewRuleMessage or removed after confirmation. Adding a rule broadcasts
 * UpdateFolderProfile so the list view model stores the collection on the selected profile, and
 * ResetFolderProfileRulesMessage clears the pane after a profile is deleted. The
 * FolderProfileRules control creates the view model with the shared panel model and calls its
 * Cleanup when disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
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
    public class FolderProfileRulesViewModel : ViewModelBase
    {
        #region Fields

        private FolderProfileRule _selectedRule;
        /// <summary>
        /// Null until the first SetRules or ResetAll; after SetRules it is the same collection
        /// object that was sent, so changes made here reach the profile holding it.
        /// </summary>
        private ObservableCollection<FolderProfileRule> _rules;
        private bool _addRuleButtonEnabled;
        private FolderProfilePanelViewModel _model;

        #endregion


        #region Commands

        public RelayCommand AddFolderProfileRuleCommand { get; set; }
        public RelayCommand<FolderProfileRule> DeleteRuleCommand { get; set; }
        public RelayCommand<ArrayList> AccessLevelChangedCommand { get; set; }
        public RelayCommand<ArrayList> PropagateAccessLevelChangedCommand { get; set; }

        #endregion


        #region Constructor

        public FolderProfileRulesViewModel(FolderProfilePanelViewModel model)
        {
            Messenger.Default.Register<SelectedFolderProfilesRulesMessage>(this, mess => SetRules(mess.Rules));
            Messenger.Default.Register<AddNewRuleMessage>(this, mess =>AddNewRule(mess.Rule) );
            Messenger.Default.Register<ResetFolderProfileRulesMessage>(this, mess => ResetAll());

            AddFolderProfileRuleCommand = new RelayCommand(ShowFolderProfileRuleDialog);
            DeleteRuleCommand = new RelayCommand<FolderProfileRule>(DeleteRule);
            AccessLevelChangedCommand = new RelayCommand<ArrayList>(AccessLevelChanged);
            PropagateAccessLevelChangedCommand = new RelayCommand<ArrayList>(PropagateAccessLevelChanged);

            Model = model;
        }


        #endregion


        #region Properties

        public ObservableCollection<FolderProfileRule> Rules
        {
            get => _rules;
            set
            {
                _rules = value;
                RaisePropertyChanged(() => Rules);
            }
        }

        /// <summary>
        /// False at start and after a reset, true once a profile's rules have been received.
        /// </summary>
        public bool AddRuleButtonEnabled
        {
            get => _addRuleButtonEnabled;
            set
            {
                _addRuleButtonEnabled = value;
                RaisePropertyChanged(() => AddRuleButtonEnabled);
            }
        }

        public FolderProfilePanelViewModel Model
        {
            get => _model;
            set
            {
                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        public FolderProfileRule SelectedRule
        {
            get => _selectedRule;
            set
            {
                _selectedRule = value;
                RaisePropertyChanged(() => SelectedRule);
            }
        }

        /// <summary>
        /// Name of the profile whose rules are shown, empty when none is.
        /// </summary>
        private string _selectedFolderProfile = "";
        public string SelectedFolderProfile
        {
            get => _selectedFolderProfile;
            set
            {
                _selectedFolderProfile = value;
                RaisePropertyChanged(() => SelectedFolderProfile);
            }
        }
        #endregion


        #region Methods

        /// <summary>
        /// Model.SelectedFolderProfile is set by LoadFolderProfileRules before it sends the
        /// message, so its Name is available here.
        /// </summary>
        private void SetRules(ObservableCollection<FolderProfileRule> rules)
        {
            Rules = rules;
            AddRuleButtonEnabled = true;
            SelectedFolderProfile = Model.SelectedFolderProfile.Name;
        }

        /// <summary>
        /// Needs Rules to be non-null, so a profile must be loaded first. The UpdateFolderProfile
        /// message carries this same collection, which the list view model assigns to
        /// Model.SelectedFolderProfile.Rules.
        /// </summary>
        private void AddNewRule(FolderProfileRule rule)
        {
            Rules.Add(rule);
            Messenger.Default.Send(new UpdateFolderProfile {Rules = Rules});
        }

        /// <summary>
        /// Rules are identified by Folder; after a Yes answer the first rule with the same Folder
        /// is removed, otherwise nothing changes.
        /// </summary>
        private void DeleteRule(FolderProfileRule rule)
        {
            if (BoardMessageBox.Show(BoardUtilities.Globalization.Localize.Me("Do you really want to delete the selected rule?"),
                    BoardUtilities.Globalization.Localize.Me("Warning"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                foreach (FolderProfileRule r in Rules)
                {
                    if(r.Folder == rule.Folder)
                    {
                        Rules.Remove(r); 
                        // Stopping right after Remove avoids continuing to enumerate the modified
                        // collection, which would throw.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// param must hold the new TSECURITYACCESS value at index 0 and the rule at index 1; other
        /// shapes make the casts throw. The update goes to the entry in Rules with the same Folder
        /// and is skipped if there is none.
        /// </summary>
        private void AccessLevelChanged(ArrayList param)
        {
            var accessLevel = (TSECURITYACCESS) param[0];
            var currentRule = (FolderProfileRule) param[1];

            var rule = Rules.FirstOrDefault(x => x.Folder == currentRule.Folder);
            if (rule != null) rule.AccessLevel = accessLevel;
        }

        /// <summary>
        /// Same lookup as AccessLevelChanged, with a bool propagation flag at index 0.
        /// </summary>
        private void PropagateAccessLevelChanged(ArrayList param)
        {
            var propagate = (bool) param[0];
            var currentRule = (FolderProfileRule)param[1];

            var rule = Rules.FirstOrDefault(x => x.Folder == currentRule.Folder);
            if (rule != null) rule.PropagateAccessLevel = propagate;
        }

        private void ShowFolderProfileRuleDialog()
        {
            var content = new AddFolderProfileRule(Model);
            var dialog = new BoardModalWindow(content, content.closeButton, content.saveButton);
            dialog.ShowDialog(true);
        }

        private void ResetAll()
        {
            // A new empty collection is assigned rather than clearing the old one, so the deleted
            // profile's rule collection is left untouched.
            Rules = new ObservableCollection<FolderProfileRule>();
            AddRuleButtonEnabled = false;
            SelectedFolderProfile = "";
        }

        #endregion

        /// <summary>
        /// Unregisters only the three message types subscribed in the constructor, and drops the
        /// model reference.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            Model = null;

            Messenger.Default.Unregister<SelectedFolderProfilesRulesMessage>(this);
            Messenger.Default.Unregister<AddNewRuleMessage>(this);
            Messenger.Default.Unregister<ResetFolderProfileRulesMessage>(this);
        }
    }

    /// <summary>
    /// Interaction logic for FolderProfileRules.xaml
    /// </summary>
    public partial class FolderProfileRules : UserControl, IDisposable
    {
        #region Fields

        private FolderProfileRulesViewModel _viewModel;
        private FolderProfilePanelViewModel _model;

        #endregion


        #region Properties

        public FolderProfilePanelViewModel Model
        {
            get => _model;
            set => _model = value;
        }

        /// <summary>
        /// Created on first access with whatever Model holds at that moment, so Model must be set
        /// before this is read.
        /// </summary>
        public FolderProfileRulesViewModel ViewModel => _viewModel ?? (_viewModel = new FolderProfileRulesViewModel(Model));

        #endregion

        #region Constructor

        public FolderProfileRules(FolderProfilePanelViewModel model)
        {
            // Assigned before ViewModel is first read below, so the view model gets the shared
            // panel model rather than null.
            Model = model;
            InitializeComponent();
            DataContext = ViewModel;
        }


        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            // The constructor already created the view model, so clearing Model here does not
            // change which instance Cleanup runs on.
            Model = null;
            ViewModel.Cleanup();
        }

        #endregion

    }
}
