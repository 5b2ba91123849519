/*
 * Backs an editing screen for a clustering scenario. It tracks the current database, a data
 * dictionary fetched on demand, and three chosen entities (target, source and paging), and copies
 * each chosen entity's Idx into a BeamClusteringModel. Create builds the view model and runs
 * Initialize, which rebuilds block view models from the model's saved blocks and picks the
 * entities again by Idx. GetModelToSave writes the blocks and the paging filter back into the
 * model and hashes it. A generic base class keeps a collection of scenarios, offers new, rename,
 * save-as and delete commands through modal dialogs, and listens through Messenger for dictionary
 * updates and step messages until Cleanup unregisters it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardSharedStructures;
using TelriVio;
using TelriVio.ViewModelUtils;
using GalaSoft.MvvmLight.CommandWpf;
using System.ServiceModel;
using EvvaRex.ServiceReference;
using EvvaRex.ViewModelUtils;
using System.Windows;
using System.Collections;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using BoardUtilities;
using BoardUtilities.Globalization;
using EvvaRex.DataPresentation;
using System.Collections.ObjectModel;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Each chosen entity is held twice: as an Entity reference here and as an Idx in the model.
    /// Only the Idx values live in the model, and UpdateEntities turns them back into references.
    /// </summary>
    public class BeamClusteringViewModel : BeamScenarioViewModelBase
    {
        private string _currentDatabase;
        /// <summary>
        /// Cached dictionary for CurrentDatabase; null means the DD getter fetches it again on its
        /// next use.
        /// </summary>
        private DataDictionary _dd;
        private Entity _pagingEntity;
        private Entity _targetEntity;
        private Entity _sourceEntity;
        private BeamClusteringModel _model;

        public override string CurrentDatabase
        {
            get { return _currentDatabase; }
            // Changing the database drops the cached dictionary so DD fetches the one for the new
            // name. Reading CoreLayout here may also create the model's layout. Entities is raised
            // because it is read through DD.
            set
            {
                _currentDatabase = value;
                _dd = null;
                CoreLayout.DatabaseName = value;
                RaisePropertyChanged(() => this.CurrentDatabase);
                RaisePropertyChanged(() => this.Entities);
            }
        }

        private DataDictionary DD
        {
            // If GetDataDictionary returns null, _dd stays null and every later access tries the
            // fetch again.
            get { return _dd ?? (_dd = BoardContext.Current.GetDataDictionary(CurrentDatabase)); }
        }

        public ReadOnlyCollection<Entity> Entities
        {
            // Null when no dictionary is available, so callers such as Initialize check it before
            // picking entities.
            get { return DD == null ? null : DD.Entities_NormalAll; }
        }

        public IEnumerable<Entity> SourceEntities
        {
            get
            {
                // The source candidates are the target's less-aggregate entities. The result is
                // null when there is no target or the target has none.
                return TargetEntity == null || !TargetEntity.HasLessAggregate ? null : TargetEntity.GetLessAggregates(DD).Cast<Entity>();
            }
        }

        public IEnumerable<Entity> MergedEntities
        {
            get
            {
                if (TargetEntity != null && SourceEntity != null)
                {
                    // The list to return is the source's more-aggregate entities, minus any entity
                    // whose Idx is among the target's less or more aggregates, the target itself
                    // or the source itself. Example: target T with less {S, A} and more {B}, and
                    // source S with more {T, B, C}, gives [Idx 0 entry, C].
                    var listToRemove = TargetEntity.GetLessAggregates(DD).Union(TargetEntity.GetMoreAggregates(DD)).Cast<Entity>().ToList();
                    listToRemove.Add(TargetEntity);
                    listToRemove.Add(SourceEntity);
                    var list = SourceEntity.GetMoreAggregates(DD).Cast<Entity>().Where(toRem => listToRemove.FirstOrDefault(rem => rem.Idx == toRem.Idx) == null).ToList();
                    // An entry with Idx 0 always goes first. Idx 0 is also the value that
                    // IsPagindEntitySelected treats as no selection.
                    list.Insert(0, new Entity{Idx = 0});
                    return list;
                }
                return null;
            }
        }

        public Entity PagingEntity
        {
            get { return _pagingEntity; }
            set
            {
                _pagingEntity = value;
                // Setting null leaves the model's previous PagingEntityIdx in place; only a
                // non-null entity overwrites it.
                if (value != null)
                    Model.PagingEntityIdx = value.Idx;
                RaisePropertyChanged(() => this.PagingEntity);
                RaisePropertyChanged(() => this.IsPagindEntitySelected);
            }
        }

        public bool PagingDistinctGroups
        {
            get { return Model.PagingDistinctGroups; }
            set
            {
                Model.PagingDistinctGroups = value;
                RaisePropertyChanged(() => this.PagingDistinctGroups);
            }
        }

        public Entity TargetEntity
        {
            get { return _targetEntity; }
            set
            {
                _targetEntity = value;
                // Setting a new target raises SourceEntities and MergedEntities, which both depend
                // on it. The current SourceEntity is kept even if it is no longer among the
                // target's less aggregates.
                if (value != null)
                    Model.TargetEntityIdx = value.Idx;
                RaisePropertyChanged(() => this.TargetEntity);
                RaisePropertyChanged(() => this.SourceEntities);
                RaisePropertyChanged(() => this.MergedEntities);
                RaisePropertyChanged(() => this.IsTargetEntitySelected);
            }
        }

        public bool IsPagindEntitySelected
        {
            // Idx 0, the value of the first MergedEntities entry, counts as no paging entity.
            get { return PagingEntity != null && PagingEntity.Idx > 0; }
        }

        public bool IsTargetEntitySelected
        {
            get { return TargetEntity != null; }
        }

        public bool IsSourceEntitySelected
        {
            get { return SourceEntity != null; }
        }

        public Entity SourceEntity
        {
            get { return _sourceEntity; }
            set
            {
                _sourceEntity = value;
                if (value != null)
                    Model.SourceEntityIdx = value.Idx;
                RaisePropertyChanged(() => this.SourceEntity);
                RaisePropertyChanged(() => this.MergedEntities);
                RaisePropertyChanged(() => this.IsSourceEntitySelected);
            }
        }

        public override string Name
        {
            get { return Model.DisplayName; }
            set
            {
                Model.DisplayName = value;
                RaisePropertyChanged(() => this.Name);
            }
        }

        public override CoreLayout CoreLayout
        {
            get
            {
                // The layout is created on first access with the current database name and stored
                // in the model, so later reads return the same instance.
                var coreLayout = Model.CoreLayout;
                if (coreLayout == null)
                    coreLayout = Model.CoreLayout = new CoreLayout {DatabaseName = CurrentDatabase};
                return coreLayout;
            }
        }

        public ClientFilters Filters
        {
            get
            {
                // Filters are created the same lazy way and kept in the model, so UpdateModel and
                // later readers share one object.
                if (Model.ClientFilters == null)
                    Model.ClientFilters = new ClientFilters();
                return Model.ClientFilters;
            }
        }

        public BeamClusteringModel Model
        {
            get { return _model; }
            private set
            {
                _model = value;
                RaisePropertyChanged(() => this.Model);
            }
        }

        /// <summary>
        /// Private, so instances come from Create, which also runs Initialize.
        /// </summary>
        private BeamClusteringViewModel(BeamClusteringModel model, string currentDatabase)
        {
            // A null model is replaced by a fresh one from BeamClusteringModel.Create. The
            // database is written to the field directly, so no change is raised and
            // CoreLayout.DatabaseName is not set here.
            if (model == null)
                model = BeamClusteringModel.Create();
            Model = model;
            _currentDatabase = currentDatabase;
        }

        public void Initialize()
        {
            TryToRestoreCoreLayout();
            // Each saved block is matched by ID against the layout's display table. A saved block
            // with no matching display block gets no view model and is dropped.
            if (Model.Blocks != null)
                for (var i = 0; i < Model.Blocks.Length; i++)
                {
                    var bk = CoreLayout.BlocksDisplayTable.FirstOrDefault(k => k.ID == Model.Blocks[i].BlockId);
                    if (bk != null)
                        BeamBlocks.Add(new BeamBlockViewModel(Model.Blocks[i], null, bk));
                }
            // Runs after the saved blocks are added, over the whole display table, through the
            // override below.
            UpdateBeamBlocks(CoreLayout.BlocksDisplayTable);
            // Entities is null without a dictionary, and UpdateEntities reads it without a check,
            // so picking entities is skipped in that case.
            if (Entities != null)
                UpdateEntities();
            // Hashing after loading gives IsSaveNeed a starting state to compare edits against.
            CalculateHash(Model);
        }

        public void NewDataDictionary(DataDictionary newDataDictionary)
        {
            // Takes the dictionary straight from the message instead of fetching it. Entities is
            // raised first, then the entity choices are made again against it by Idx.
            _dd = newDataDictionary;
            RaisePropertyChanged(() => this.Entities);
            UpdateEntities();
            RaisePropertyChanged(() => this.SourceEntities);
            RaisePropertyChanged(() => this.MergedEntities);
        }

        private void UpdateEntities()
        {
            // Each choice is a lookup by stored Idx, and a missing Idx yields null. Because the
            // setters skip null, the model keeps the old Idx in that case. The target is set
            // before the source, so the source list is refreshed for the new target.
            TargetEntity = Entities.FirstOrDefault(entity => entity.Idx == _model.TargetEntityIdx);
            SourceEntity = Entities.FirstOrDefault(entity => entity.Idx == _model.SourceEntityIdx);
            PagingEntity = Entities.FirstOrDefault(entity => entity.Idx == _model.PagingEntityIdx);
        }

        private void UpdateModel()
        {
            // Placeholder blocks are left out. The paging filter is rebuilt from scratch: Pages is
            // cleared, and it gets one entry for the current database only when a paging entity
            // with Idx above 0 is chosen.
            Model.Blocks = this.GetBlocks().ToArray();
            var modelFilters = Filters;
            modelFilters.Pages.Clear();
            if (IsPagindEntitySelected)
            {
                modelFilters.Pages.Add(CurrentDatabase, new List<UserSelection>());
                // The paging entity is stored as a single UserSelection in Selected mode under the
                // current database name.
                modelFilters.Pages[CurrentDatabase].Add(new UserSelection(PagingEntity, UserSelectionMode.Selected));
            }
        }

        private IEnumerable<BeamBlock> GetBlocks()
        {
            // Keeps the models of all blocks except placeholders; CheckConsistency and UpdateModel
            // both rely on this filter.
            return BeamBlocks.Where(block => !(block.Block is PlaceholderBlock)).Select(blk => blk.Model);
        }

        public BeamClusteringModel GetModelToSave()
        {
            // UpdateModel must run before CalculateHash so that the hash matches the model that is
            // returned.
            UpdateModel();
            CalculateHash(Model);
            return Model;
        }

        public override bool IsSaveNeed()
        {
            return IsSaveNeed(Model);
        }

        protected override void UpdateBeamBlocks(List<Block> BlocksDisplayTable)
        {
            // Builds the view model for one display block at index i. Each gets an empty BeamBlock
            // of type Attribute. Ranking is on only when the table has exactly two blocks, and the
            // last block is hidden. Example: with three blocks, indices 0 and 1 are visible, 2 is
            // hidden, and Ranking is false.
            UpdateBeamBlocks(BlocksDisplayTable, (block, i) =>
                     new BeamBlockViewModel(new BeamBlock(), null, block)
                         {
                             Type = BeamBlockType.Attribute,
                             Ranking = BlocksDisplayTable.Count == 2,
                             IsVisible =
                                 i == BlocksDisplayTable.Count - 1
                                     ? Visibility.Hidden
                                     : Visibility.Visible
                         });
            
        }

        /// <summary>
        /// Adds nothing to the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }

        /// <summary>
        /// The supported way to build an instance: construct it, then Initialize, so blocks and
        /// chosen entities are in place before it is used.
        /// </summary>
        public static BeamClusteringViewModel Create(BeamClusteringModel model, string currentDatabase)
        {
            var vm = new BeamClusteringViewModel(model, currentDatabase);
            vm.Initialize();
            return vm;
        }

        public string CheckConsistency()
        {
            // Adds one localized line for each failed check. An empty string means every check
            // passed. Example: no target and NumberOfClusters of 1 give two lines.
            string result = String.Empty;
            if (TargetEntity == null)
                result += Localize.Me("Target entity not specified.\n");
            if (SourceEntity == null)
                result += Localize.Me("Source entity not specified.\n");
            if(Model.NumberOfClusters < 2)
                result += Localize.Me("The number of the clusters needs to be greather than 1.\n");
            // GetBlocks is lazy, so each Count() call below walks BeamBlocks again.
            var  beamBlocks = GetBlocks();
            if(beamBlocks == null || beamBlocks.Count() == 0)
                result += Localize.Me("No blocks have been specified.\n");
            if(beamBlocks != null && beamBlocks.Count()!=0)
            {
                // Checked only when some blocks exist: at least one of them must be of type
                // Attribute.
                if(beamBlocks.Count(b => b.BlockType == BeamBlockType.Attribute) == 0)
                    result += Localize.Me("No blocks of type attribute have been specified.\n");
            }
            return result;
        }
    }

    /// <summary>
    /// Generic scenario list manager. Subclasses supply the default and cloned items, the type name
    /// for dialog text, and callbacks run after rename, save-as and delete.
    /// </summary>
    public abstract class BeamViewModelBase<T> : BoardViewModelBase where T : BeamScenarioViewModelBase
    {
        private ObservableCollection<T> _availableScenarios;
        public abstract T CurrentScenario { get; set; }

        public ObservableCollection<T> AvailableScenarios
        {
            // Created on first read. After Cleanup sets it to null, the next read gives a new
            // empty collection.
            get { return _availableScenarios ?? (_availableScenarios = new ObservableCollection<T>()); }
            set
            {
                _availableScenarios = value;
                RaisePropertyChanged(() => this.AvailableScenarios);
            }
        }

        public RelayCommand NewScenarioCommand { get; private set; }
        public RelayCommand RenameScenarioCommand { get; private set; }
        public RelayCommand SaveAsScenarioCommand { get; private set; }
        public RelayCommand DeleteScenarioCommand { get; private set; }

        protected abstract T GetDefaultItem();
        protected abstract T GetClonedItem(T original);
        protected abstract void UpdateTab(Guid senderId);
        protected abstract void NewDataDictionary(DataDictionary newDataDictionary);

        #region ViewConsistency

        protected abstract string NameOfType { get; }

        public abstract bool IsCurrentSelected { get; }

        #endregion

        public BeamViewModelBase()
        {
            NewScenarioCommand = new RelayCommand(NewScenario);
            // Rename, save-as and delete read CurrentScenario, so they are enabled only while
            // IsCurrentSelected is true. New is always enabled.
            RenameScenarioCommand = new RelayCommand(RenameScenario, () => IsCurrentSelected);
            SaveAsScenarioCommand = new RelayCommand(SaveAsScenario, () => IsCurrentSelected);
            DeleteScenarioCommand = new RelayCommand(() => DeleteScenario(CurrentScenario.Name), () => IsCurrentSelected);
            // These registrations tie this instance to both message types until Cleanup
            // unregisters them.
            Messenger.Default.Register<UpdatedDataDictionaryMessage>(this, mess => NewDataDictionary(mess.DataDictionary));
            Messenger.Default.Register<ProcedureStepAddressedMessage>(this, mess => UpdateTab(mess.SenderID));
        }

        private List<string> ExistingItems
        {
            // Current scenario names, handed to each InputBox with ForbiddenTextAction.Refuse so a
            // name already in use is refused.
            get { return AvailableScenarios.Select(scen => scen.Name).ToList(); }
        }

        private void NewScenario()
        {
            var dlg = new InputBox(String.Format(Localize.Me("New {0}"), NameOfType), Localize.Me("Name:"), ExistingItems,
                                   string.Empty, Visibility.Visible,
                                   String.Format(Localize.Me("A {0} with this name already exist."), NameOfType), true,
                                   ForbiddenTextAction.Refuse);
            var window = new BoardModalWindow(dlg, dlg.OkButton, dlg.CancelButton)
                             {Title = String.Format(Localize.Me("New {0}"), NameOfType)};
            // Only the OK button creates a scenario: a default item is named, added, and made
            // current.
            window.WindowClosed += (sender, e) =>
                                       {
                                           if (e.ClickedClosingButton == dlg.OkButton)
                                           {
                                               var scenario = GetDefaultItem();
                                               scenario.Name = dlg.Text;
                                               AvailableScenarios.Add(scenario);
                                               CurrentScenario = scenario;
                                           }
                                       };
            window.ShowDialog();
        }

        private void RenameScenario()
        {
            var dlg = new InputBox(String.Format(Localize.Me("Rename {0}"), NameOfType), Localize.Me("rename as:"), ExistingItems,
                                   CurrentScenario.Name, Visibility.Visible,
                                   String.Format(Localize.Me("A {0} with this name already exist."), NameOfType), true,
                                   ForbiddenTextAction.Refuse);
            var window = new BoardModalWindow(dlg, dlg.OkButton, dlg.CancelButton)
                             {Title = String.Format(Localize.Me("Rename {0}"), NameOfType)};
            window.WindowClosed += (sender, e) =>
                                       {
                                           if (e.ClickedClosingButton == dlg.OkButton)
                                           {
                                               // The scenario is renamed before RenameCallback
                                               // runs, and the callback gets the new name first and
                                               // the old name second.
                                               var old = CurrentScenario.Name;
                                               CurrentScenario.Name = dlg.Text;
                                               RenameCallback(dlg.Text, old);
                                           }
                                       };
            window.ShowDialog();
        }

        protected abstract void RenameCallback(string name, string oldName);

        private void SaveAsScenario()
        {
            var dlg = new InputBox(String.Format(Localize.Me("Save as {0}"), NameOfType), Localize.Me("save as:"), ExistingItems,
                                   CurrentScenario.Name, Visibility.Visible,
                                   String.Format(Localize.Me("A {0} with this name already exist."), NameOfType), true,
                                   ForbiddenTextAction.Refuse);
            var window = new BoardModalWindow(dlg, dlg.OkButton, dlg.CancelButton)
                             {Title = String.Format(Localize.Me("Save as {0}"), NameOfType)};
            window.WindowClosed += (sender, e) =>
                                       {
                                           if (e.ClickedClosingButton == dlg.OkButton)
                                           {
                                               // The clone is named and passed to SaveAsCallback,
                                               // then looked up by name in AvailableScenarios. If
                                               // the callback did not add it, CurrentScenario
                                               // becomes null.
                                               var scenario = GetClonedItem(CurrentScenario);
                                               scenario.Name = dlg.Text;
                                               SaveAsCallback(scenario);
                                               CurrentScenario = AvailableScenarios.FirstOrDefault(scen => scen.Name == scenario.Name);
                                           }
                                       };
            window.ShowDialog();
        }

        protected abstract void SaveAsCallback(T scenario);

        protected void DeleteScenario(string name)
        {
            // In the format string, {1} takes the type name and {0} the scenario name.
            var question = String.Format(Localize.Me("Are you sure you want to delete {1} '{0}'?"), name, NameOfType);
            if (BoardMessageBox.Show(question, String.Format(Localize.Me("Delete {0}"), NameOfType),
                                     MessageBoxButton.YesNo, false) == MessageBoxResult.Yes)
            {
                // DeleteCallback runs while CurrentScenario is still the scenario being removed.
                // The removal then acts on CurrentScenario, not on the name argument, and the
                // first remaining scenario, or null if none are left, becomes current.
                DeleteCallback();
                AvailableScenarios.Remove(CurrentScenario);
                CurrentScenario = AvailableScenarios.FirstOrDefault();
            }
        }

        protected abstract void DeleteCallback();

        public bool IsSaveNeed()
        {
            // True when any scenario reports unsaved changes; false for an empty collection.
            return AvailableScenarios.Any(scen => scen.IsSaveNeed());
        }

        protected void CheckAndRepairDatabaseChanged(ClientFilters filters, string dbName)
        {
            // Applies only when there is exactly one selection and it is not keyed by dbName. Its
            // values are moved under CurrentScenario.CurrentDatabase, not under dbName.
            if (filters.Selections.Count == 1 && !filters.Selections.Contains(dbName))
            {
                var vals = filters.Selections.DataValuesSerialize[0].Second;
                filters.Selections.Clear();
                filters.Selections.Add(CurrentScenario.CurrentDatabase, vals);
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Unregisters both message types registered in the constructor. Setting the collection
            // to null raises a change, and the next read gets an empty collection.
            Messenger.Default.Unregister<UpdatedDataDictionaryMessage>(this);
            Messenger.Default.Unregister<ProcedureStepAddressedMessage>(this);
            AvailableScenarios = null;
        }
    }
}
