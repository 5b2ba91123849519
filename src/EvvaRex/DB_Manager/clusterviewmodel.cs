/*
 * Backs the clustering tab. It loads the clusterings stored for the current database from the
 * server, wraps each one in a BeamClusteringViewModel, and tracks the selected one along with its
 * stored results. Changing CurrentDatabase reloads AvailableScenarios, and changing
 * CurrentScenario re-raises the results and selection properties; reading the results fetches them
 * from the server. Commands start a clustering procedure, open a selection configurator whose OK
 * result replaces the scenario's filters, and show summarized relationships between the source and
 * target entities. Saving first asks about each scenario with consistency errors and then writes
 * all scenarios that need it; the base class's rename, save-as and delete callbacks map to server
 * calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using BoardClientLibrary;
using BoardServerInterface;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using ServiceLocator = BoardSharedStructures.ServiceLocator;

#pragma warning disable 1591
namespace EvvaRex.DB_Manager
{
    public class ClusterViewModel : BeamViewModelBase<BeamClusteringViewModel>
    {
        private string _currentDatabase;
        public string CurrentDatabase
        {
            get { return _currentDatabase; }
            set
            {
                _currentDatabase = value;
                // Loads the clusterings for the new value before notifying; this happens on every
                // assignment, even if the name is unchanged.
                LoadClusters();
                RaisePropertyChanged(() => CurrentDatabase);
            }
        }

        private void LoadClusters()
        {
            var beamClusteringModels = ServiceLocator.BoardServerService.GetBeamClusterings(_currentDatabase);
            // When the server returns null, the existing AvailableScenarios collection is kept.
            if (beamClusteringModels == null) return;
            // Builds a new collection rather than clearing the current one.
            AvailableScenarios = new ObservableCollection<BeamClusteringViewModel>();
            foreach (BeamClusteringModel model in beamClusteringModels)
            {
                AvailableScenarios.Add(BeamClusteringViewModel.Create(model, _currentDatabase));
            }
        }

        private BeamClusteringViewModel _currentScenario;
        public override BeamClusteringViewModel CurrentScenario
        {
            // Never returns null: with nothing selected, a default scenario for the current
            // database is created and cached, so later reads return that same instance.
            get { return _currentScenario ?? (_currentScenario = BeamClusteringViewModel.Create(null, _currentDatabase)); }
            set
            {
                _currentScenario = value;
                RaisePropertyChanged(() => CurrentScenario);
                // Both the results and the selection state depend on the scenario, so they are
                // re-raised; bound views then read CurrentScenrioResults, which fetches from the
                // server.
                RaisePropertyChanged(() => CurrentScenrioResults);
                RaisePropertyChanged(() => IsCurrentSelected);
            }
        }

        private string _CurrentClusteringResults;
        /// <summary>
        /// Every read calls the server; the fetched text is kept in the field so HasScenarioResults
        /// can answer without a new fetch.
        /// </summary>
        public string CurrentScenrioResults
        {
            get
            {
                // Without a database, the results are empty and no server call is made.
                if (CurrentScenario == null || String.IsNullOrEmpty(CurrentDatabase))
                    _CurrentClusteringResults = string.Empty;
                else
                {
                    _CurrentClusteringResults = ServiceLocator.BoardServerService.LoadBeamClusteringResults(CurrentDatabase, CurrentScenario.Model.Name);
                    // HasScenarioResults reads the field that was just updated, so it is notified
                    // after each load.
                    RaisePropertyChanged(() => HasScenarioResults);
                }
                return _CurrentClusteringResults;
            }
        }

        public override bool IsCurrentSelected
        {
            // A scenario with an empty name, such as the default one, counts as not selected,
            // which keeps OpenSelectWindowCommand disabled.
            get { return CurrentScenario != null && !String.IsNullOrEmpty(CurrentScenario.Name); }
        }

        public bool HasScenarioResults
        {
            get { return !string.IsNullOrEmpty(_CurrentClusteringResults); }
        }

        public Visibility DebugVisibility
        {
            get { return Visibility.Collapsed; }
        }

        public GalaSoft.MvvmLight.CommandWpf.RelayCommand StartClusteringCommand { get; private set; }
        public GalaSoft.MvvmLight.CommandWpf.RelayCommand ViewResultCommand { get; private set; }
        public GalaSoft.MvvmLight.CommandWpf.RelayCommand OpenSelectWindowCommand { get; private set; }

        public ClusterViewModel()
        {
            // Starting needs both entities, at least two blocks and more than one cluster; for
            // example, 3 blocks with NumberOfClusters 1 keeps the command disabled.
            StartClusteringCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(StartClustering, () => CurrentScenario != null && CurrentScenario.TargetEntity != null && CurrentScenario.SourceEntity != null && CurrentScenario.BeamBlocks.Count > 1 
               && CurrentScenario.Model.NumberOfClusters > 1);
            OpenSelectWindowCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(OpenSelectWindow, () => IsCurrentSelected);
            // CurrentScenario is created on demand, so it is used here without a null check.
            ViewResultCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ViewRelationships, () => CurrentScenario.TargetEntity != null && CurrentScenario.SourceEntity != null);
        }

        private void StartClustering()
        {
            string errorMessage = CurrentScenario.CheckConsistency();
            // On a consistency error the user sees the message and, after OK, the procedure does
            // not run; an empty message lets it proceed.
            if (!string.IsNullOrEmpty(errorMessage) &&
                ServiceLocator.MessageBoxService.Show(errorMessage, Localize.Me("Error"),MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK) return;
            // MyId goes along with the procedure; UpdateTab refreshes results only for updates
            // that carry this same id.
            Procedures.Action.AutomaticProcedureGenerator.ExecuteBeamClusteringProcedure(CurrentScenario.GetModelToSave(),CurrentDatabase, MyId);
        }
        /// <summary>
        /// Works in two passes: every scenario that needs saving is checked first, and one Cancel
        /// returns before anything is written; then all such scenarios are saved, including those
        /// whose warnings were accepted.
        /// </summary>
        public void SaveScenarios()
        {
            foreach (BeamClusteringViewModel scenario in AvailableScenarios.Where(item => item.IsSaveNeed()))
            {
                string errorMessage = scenario.CheckConsistency();
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage += Localize.Me("\n\nDo you want to save anyway?");
                    if (ServiceLocator.MessageBoxService.Show(errorMessage, Localize.Me("Warning"), MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel) return;
                }
            }
            foreach (BeamClusteringViewModel scenario in AvailableScenarios.Where(item => item.IsSaveNeed()))
            {
                ServiceLocator.BoardServerService.SaveBeamClustering(scenario.GetModelToSave(), CurrentDatabase, scenario.Model.Name);
            }
        }

        private void OpenSelectWindow()
        {
            ClientFilters clientFilters = CurrentScenario.Filters;
            // If the filters have no selections, an empty entry for the current database is added;
            // otherwise the existing selections go through CheckAndRepairDatabaseChanged using the
            // scenario's own database.
            if (clientFilters.Selections.Count == 0 && !clientFilters.Selections.Contains(CurrentDatabase))
                clientFilters.Selections.Add(CurrentDatabase, null);
            else
                CheckAndRepairDatabaseChanged(clientFilters, CurrentScenario.CurrentDatabase);

            BoardSelectionConfigurator.SelectionConfigurationWindow customControl = new BoardSelectionConfigurator.SelectionConfigurationWindow(false, clientFilters, CurrentDatabase, null) {IsOfficeAddIn = false};
            BoardModalWindow modalWindow = new BoardModalWindow(customControl, new[] { customControl.Button_Ok, customControl.Button_Cancel }) { Title = Localize.Me("Select Configurator") };
            // The scenario's filters change only when the dialog closes through its OK button,
            // which SelectionWindowClosed checks.
            modalWindow.WindowClosed += SelectionWindowClosed;
            modalWindow.ShowDialog(668, 700, true);
        }

        void SelectionWindowClosed(object sender, DialogCloseEventArgs args)
        {
            // Any other close, such as Cancel, leaves the scenario's filters as they were.
            if (args.ClickedClosingButton == ((BoardSelectionConfigurator.SelectionConfigurationWindow)args.DialogContent).Button_Ok)
                CurrentScenario.Model.ClientFilters = ((BoardSelectionConfigurator.SelectionConfigurationWindow)args.DialogContent).ClientFilters;
        }

        private void ViewRelationships()
        {
            Entity dependentEntity = CurrentScenario.TargetEntity;
            Entity independentEntity = CurrentScenario.SourceEntity;
            // Looks up the axes with the source entity as independent and the target as dependent,
            // the same order the control receives.
            int[] axes = BoardServerInterface.BoardServerInterface.RelationElementsGetIdx(CurrentDatabase, independentEntity.Idx, dependentEntity.Idx);
            EvvaRex.DB_Manager.Relations.SummarizedRelationshipsControl control = new EvvaRex.DB_Manager.Relations.SummarizedRelationshipsControl(null, independentEntity, dependentEntity, CurrentDatabase, axes, true);
            BoardModalWindow modalWindow = new BoardModalWindow(control, control.GetClosingButtons()) { Title = Localize.Me("Summarized Relationships") };
            modalWindow.ShowDialog();
        }
        public override void Cleanup()
        {
            base.Cleanup();
        }
        protected override void UpdateTab(Guid senderId)
        {
            // Ignores notifications with other ids, so only runs started by StartClustering here
            // refresh this tab's results.
            if (senderId == MyId)
                RaisePropertyChanged(() => CurrentScenrioResults);
        }

        protected override void NewDataDictionary(DataDictionary newDataDictionary)
        {
            // Passes the new data dictionary to each loaded scenario.
            foreach (BeamClusteringViewModel availableScenario in AvailableScenarios)
            {
                availableScenario.NewDataDictionary(newDataDictionary);
            }
        }

        protected override string NameOfType { get { return "clustering"; } }

        protected override void RenameCallback(string name, string oldName)
        {
            // Saves the current scenario under its model's current name in its own database.
            BoardSharedStructures.ServiceLocator.BoardServerService.SaveBeamClustering(CurrentScenario.Model, CurrentScenario.CurrentDatabase, CurrentScenario.Model.Name);
        }

        protected override void SaveAsCallback(BeamClusteringViewModel scenario)
        {
            // Gives the copy a random name: the 12-character name from GetRandomFileName loses its
            // dot and becomes 11 characters. The list is then reloaded so the copy shows in
            // AvailableScenarios.
            scenario.Model.Name = System.IO.Path.GetRandomFileName().Replace(".", String.Empty);
            BoardSharedStructures.ServiceLocator.BoardServerService.SaveBeamClustering(scenario.Model, CurrentDatabase, scenario.Model.Name);
            LoadClusters();
        }

        protected override void DeleteCallback()
        {
            // Deletes the clustering stored under the current scenario's name in the current
            // database.
            BoardSharedStructures.ServiceLocator.BoardServerService.RemoveBeamClustering(CurrentDatabase, CurrentScenario.Model.Name);
        }

        protected override BeamClusteringViewModel GetDefaultItem() {
            return BeamClusteringViewModel.Create(null, _currentDatabase);
        }
        protected override BeamClusteringViewModel GetClonedItem(BeamClusteringViewModel original) {
            // Builds the copy from a clone of the original's model as prepared for saving, not
            // from the original's view model.
            return BeamClusteringViewModel.Create(Cloner.Clone(original.GetModelToSave()), _currentDatabase);
        }
    }
}
#pragma warning restore 1591
