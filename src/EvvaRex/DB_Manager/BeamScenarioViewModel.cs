/*
 * Holds the editable state of a Beam scenario for one database: the target cube, the loaded period
 * range, the temporal entity, the block list and one output slot per visible output type. Most
 * properties read and write straight through to a BeamScenarioModel. The data dictionary, the cube
 * list and the target cube are cached and resolved lazily from the current database and layout.
 * Create builds the view model and runs Initialize, which turns the stored model into block and
 * output view models. UpdateModel copies them back before GetModel, GetModelToSave and IsSaveNeed
 * return, and DDChanged and the CurrentDatabase setter drop the caches so the next read rebuilds
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using BoardAPIParameterClasses;
using BoardAPIResultClasses;
using BoardBaseClasses;
using BoardClientLibrary.DataStructures;
using EvvaRex.DB_Manager.Challenger;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using System.Collections.ObjectModel;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Predicates over a scenario view model: ListOfRules holds one that requires an
    /// observed-population block and one that requires a target cube, each returning true when its
    /// condition holds.
    /// </summary>
    public class BeamValidationRules<T>
    {
        /// <summary>
        /// A scenario with no block of type ObservedPopulation, including one with an empty block
        /// list, fails this rule.
        /// </summary>
        public static bool HasObservedBlockSelected( BeamScenarioViewModel viewModel ) => viewModel.BeamBlocks.FirstOrDefault( block => block.Type == BeamBlockType.ObservedPopulation ) != null;

        public static bool HasTargetBlockSelected( BeamScenarioViewModel viewModel ) =>
            viewModel.TargetCube != null;

        public static List<Func<BeamScenarioViewModel, bool>> ListOfRules = new List<Func<BeamScenarioViewModel, bool>>
        {
            HasObservedBlockSelected,
            HasTargetBlockSelected
        };
    }

    public class BeamScenarioViewModel : BeamScenarioViewModelBase
    {
        private BeamBlockViewModel _observedSelected;
        private DataDictionary m_dd;
        private string _currentDatabase;
        private Cube _targetCube;
        private List<Cube> _cubes;
        private ObservableCollection<BeamOutputViewModel> _beamOutputs;


        /// <summary>
        /// Loaded on first use for CurrentDatabase and kept until CurrentDatabase changes or
        /// DDChanged sets the field back to null.
        /// </summary>
        public DataDictionary DataDictionary => m_dd ?? ( m_dd = BoardContext.Current.GetDataDictionary( CurrentDatabase ) );


        public BeamScenarioModel Model { get; private set; }
        /// <summary>
        /// Creates the layout on first read, bound to the current database, so the model carries
        /// one from then on.
        /// </summary>
        public override CoreLayout CoreLayout => Model.CoreLayout ?? (Model.CoreLayout = new CoreLayout { DatabaseName = CurrentDatabase });

        public override string Name
        {
            get { return Model.DisplayName; }
            set
            {
                Model.DisplayName = value;
                RaisePropertyChanged( () => Name );
            }
        }

        public short SelectedCubeVersion
        {
            get { return Model.ReconciliationCubeVersion; }
            set
            {
                Model.ReconciliationCubeVersion = value;
                RaisePropertyChanged( () => SelectedCubeVersion );
            }
        }

        public bool IgnoreLastPeriod
        {
            get { return Model.IgnoreLastPeriod; }
            set
            {
                Model.IgnoreLastPeriod = value;
                RaisePropertyChanged( () => IgnoreLastPeriod );
            }
        }

        public Int32 FirstLoadedPeriodIdx
        {
            get { return Model.FirstLoadedPeriodIdx; }
            set
            {
                Model.FirstLoadedPeriodIdx = value;
                RaisePropertyChanged( () => FirstLoadedPeriodIdx );
            }
        }

        public Int32 LastLoadedPeriodIdx
        {
            get { return Model.LastLoadedPeriodIdx; }
            set
            {
                Model.LastLoadedPeriodIdx = value;
                // -1 is the "LastLoadedPeriod" entry that LastElements puts first. Choosing a real
                // period, say index 5, clears IgnoreLastPeriod and makes IsIgnoreLastPeriodEnabled
                // false.
                if ( value != -1 )
                    IgnoreLastPeriod = false;
                RaisePropertyChanged( () => IsIgnoreLastPeriodEnabled );
                RaisePropertyChanged( () => LastLoadedPeriodIdx );
            }
        }

        public bool IsIgnoreLastPeriodEnabled => LastLoadedPeriodIdx == -1;

        /// <summary>
        /// True only for entity indices 1 through 10; 0 means no temporal entity is chosen, as
        /// Elements also treats it.
        /// </summary>
        public bool IsTemporalSelected => CurrentTemporalEntity > 0 && CurrentTemporalEntity <= 10;

        public override string CurrentDatabase
        {
            get { return _currentDatabase; }
            set
            {
                _currentDatabase = value;
                // The name is pushed into the layout, and the cached dictionary and cubes are
                // dropped so they reload for the new database.
                CoreLayout.DatabaseName = value;
                m_dd = null;
                _cubes = null;
                RaisePropertyChanged( () => Cubes );
            }
        }

        public Cube TargetCube
        {
            // Resolved from Model.TargetCubeIdx against Cubes; when no cube matches, null is
            // returned and the lookup is retried on every read.
            get { return _targetCube ?? ( _targetCube = Cubes == null ? null : Cubes.FirstOrDefault( cube => cube.Idx == Model.TargetCubeIdx ) ); }
            set
            {
                _targetCube = value;
                // Setting null only clears the cache and keeps Model.TargetCubeIdx, so the next
                // read finds the same cube again; DDChanged relies on this to rebind after a
                // reload.
                if ( value != null )
                {
                    Model.TargetCubeIdx = value.Idx;
                    // A new cube resets the period range to -1 and the temporal entity to 0, so
                    // the getter picks the new cube's least aggregate temporal entity on its next
                    // read.
                    LastLoadedPeriodIdx = FirstLoadedPeriodIdx = -1;
                    CurrentTemporalEntity = 0;
                }
                RaisePropertyChanged( () => TargetCube );
                RaisePropertyChanged( () => CubeVersions );
                RaisePropertyChanged( () => ViewSource );
                RaisePropertyChanged( () => SelectedCubeVersion );
            }
        }

        public int CurrentTemporalEntity
        {
            get
            {
                // A stored 0 is replaced by the target cube's least aggregate temporal entity, so
                // reading this property can write to the model. If the cube has none, 0 is kept
                // and returned.
                if ( Model.TemporalEntityIdx == 0 && TargetCube != null )
                {
                    var lessAggregateTemporal = TargetCube.GetLessAggregateTemporalEntity( m_dd );

                    if ( lessAggregateTemporal != null )
                        Model.TemporalEntityIdx = lessAggregateTemporal.Idx;
                }

                return Model.TemporalEntityIdx;
            }
            set
            {
                Model.TemporalEntityIdx = value;
                RaisePropertyChanged( () => IsTemporalSelected );
                RaisePropertyChanged( () => FirstElements );
                RaisePropertyChanged( () => LastElements );
            }
        }

        public List<Element> Elements
        {
            get
            {
                // With no temporal entity an empty list is returned and the dictionary is not
                // queried.
                if ( CurrentTemporalEntity == 0 )
                    return new List<Element>();

                // A new element list is built on every read, so FirstElements and LastElements
                // each query it separately.
                var elements = new EntityElementsList( DataDictionary.GetEntity( CurrentTemporalEntity ), CurrentDatabase, String.Empty, BoardUtilities.SearchOption.Elements );
                return elements.Elements;
            }
        }

        public List<Element> FirstElements
        {
            get
            {
                // The -1 entry matches the -1 that TargetCube writes into FirstLoadedPeriodIdx
                // when a new cube is chosen.
                var firstElements = new List<Element> { new Element( -1, "FirstLoadedPeriod".Me(), "FirstLoadedPeriod".Me() ) };
                firstElements.AddRange( Elements );
                return firstElements;
            }
        }

        public List<Element> LastElements
        {
            get
            {
                var lastElements = new List<Element> { new Element( -1, "LastLoadedPeriod".Me(), "LastLoadedPeriod".Me() ) };
                lastElements.AddRange( Elements );
                return lastElements;
            }
        }

        public IDictionary<short, string> CubeVersions
        {
            get
            {
                // Keys are the values stored in SelectedCubeVersion: 0, -1 and -2 map to the
                // localized None, TopDown and BottomUp labels. The list is the same whether or not
                // a target cube is set.
                var status = new Dictionary<short, string>();
                status.Add( 0, "None".Me() );
                status.Add( -1, "TopDown".Me() );
                status.Add( -2, "BottomUp".Me() );

                if ( TargetCube == null )
                    return status;

                return status;
            }
        }

        public CollectionViewSource ViewSource
        {
            get
            {
                // A new view source over CubeVersions is built on each read, grouping entries by
                // their label through BeamReconciliationGroupConverter.
                var itemsGroups = new CollectionViewSource { Source = CubeVersions };
                itemsGroups.GroupDescriptions.Add( new PropertyGroupDescription { PropertyName = "Value", Converter = new BeamReconciliationGroupConverter() } );
                return itemsGroups;
            }
        }

        public List<Cube> Cubes
        {
            get
            {
                // Without a database or a layout, an empty list is returned and nothing is cached.
                if ( CurrentDatabase == null || CoreLayout == null )
                    return new List<Cube>();

                // Only a non-empty cache is reused; if the layout yields no visible cubes, the
                // lookup repeats on every read.
                if ( _cubes != null && _cubes.Count > 0 )
                    return _cubes;

                _cubes = new List<Cube>();

                var layoutCubes = LayoutAnalysis.LayoutAnalysis.GetLayoutCubes( DataDictionary, CoreLayout );

                // Hidden cubes and cubes with access mode None are left out, so they cannot be
                // resolved as target or output cubes.
                foreach ( var cube in layoutCubes )
                    if ( !cube.Hidden && cube.CubeAccessMode != BoardSharedStructures.Security.CubeAccessMode.None )
                        _cubes.Add( cube );

                return _cubes;
            }
        }

        public ObservableCollection<BeamOutputViewModel> BeamOutputs
        {
            get { return _beamOutputs ?? ( _beamOutputs = new ObservableCollection<BeamOutputViewModel>() ); }
            set
            {
                _beamOutputs = value;
                RaisePropertyChanged( () => BeamOutputs );
            }
        }

        public RelayCommand<BeamOutputViewModel> DeleteBeamOutput { get; private set; }

        private BeamScenarioViewModel( BeamScenarioModel model, string currentDatabase )
        {
            // A missing model is replaced by a freshly created one so that every property can read
            // through Model.
            if (model == null)
                model = BeamScenarioModel.Create();
            _currentDatabase = currentDatabase;
            Model = model;
            // Removing an output clears its cube, and UpdateModel then leaves it out of
            // Model.Outputs, because only outputs with a cube are stored.
            DeleteBeamOutput = new RelayCommand<BeamOutputViewModel>(beamOut =>
            {
                beamOut.Cube = null;
                UpdateModel();
            });
        }

        public void Initialize()
        {
            TryToRestoreCoreLayout();

            if ( Model.Blocks != null )
                for ( var i = 0; i < Model.Blocks.Length; i++ )
                {
                    // Stored blocks are matched to the layout by BlockId; a stored block whose id
                    // is no longer in the layout is dropped without notice.
                    var block = CoreLayout.BlocksDisplayTable.FirstOrDefault( bk => bk.ID == Model.Blocks[i].BlockId );
                    if ( block != null )
                        BeamBlocks.Add( new BeamBlockViewModel( Model.Blocks[i], NewObservedSeledted, block ) );
                }

            // One output view model is made for each output type that is visible in the UI. A
            // saved output and its cube are reused when present; otherwise the output starts with
            // no cube.
            foreach ( var outputType in (BeamOutputType[])Enum.GetValues( typeof (BeamOutputType) ) )
            {
                if ( !outputType.GetUIVisibility() )
                    continue;

                var contains = Model.Outputs == null ? null : Model.Outputs.FirstOrDefault( output => output.OutputType == outputType );
                if ( contains == null )
                {
                    BeamOutputs.Add( new BeamOutputViewModel( new BeamOutput { OutputType = outputType }, null ) );
                }
                else
                {
                    // If the saved cube index is not in Cubes, the output gets a null cube and
                    // UpdateModel will not store it.
                    BeamOutputs.Add( new BeamOutputViewModel( contains, Cubes.FirstOrDefault( cube => cube.Idx == contains.OutputCubeIdx ) ) );
                }
            }

            UpdateBeamBlocks( CoreLayout.BlocksDisplayTable );

            // Applying the restored observed block disables the observed choice on every other
            // block.
            var obsBlock = BeamBlocks.FirstOrDefault( bb => bb.Type == BeamBlockType.ObservedPopulation );
            NewObservedSeledted( obsBlock );


            // Read only for its side effect of filling Model.TemporalEntityIdx before the hash is
            // taken.
            var temporalentity = CurrentTemporalEntity;

            // Taken last so that it covers the model after the temporal entity has been filled in.
            CalculateHash( Model );
        }

        private void UpdateModel()
        {
            // Read for the same side effect, so the written-back model carries a temporal entity
            // whenever the target cube has one.
            var temporalentity = CurrentTemporalEntity;

            // Placeholder blocks are not written back, and outputs without a cube are dropped.
            Model.Blocks = BeamBlocks.Where( block => !( block.Block is PlaceholderBlock ) ).Select( blk => blk.Model ).ToArray();
            Model.Outputs = BeamOutputs.Where( output => output.Cube != null ).Select( output => output.Model ).ToArray();
        }

        public BeamScenarioModel GetModel()
        {
            UpdateModel();
            return Model;
        }

        public BeamScenarioModel GetModelToSave()
        {
            UpdateModel();
            // Unlike GetModel, this also recomputes the hash from the synced model.
            CalculateHash( Model );
            return Model;
        }

        public override bool IsSaveNeed()
        {
            return IsSaveNeed(GetModel()); 
        }

        protected override void UpdateBeamBlocks( List<Block> BlocksDisplayTable )
        {
            // Factory for the block view models the base method creates; each new block starts
            // with MaxLag 2. BeamBlocks.Count is read when the factory runs. A block created while
            // exactly one block view model exists becomes the observed population, and any other
            // block becomes a future observation. The observed choice is offered only while no
            // block is observed, and the block at the last index of the display table is hidden.
            UpdateBeamBlocks(BlocksDisplayTable, ( block, i ) => 
                new BeamBlockViewModel( new BeamBlock { MaxLag = 2 }, NewObservedSeledted, block )
            {
                Type = BeamBlocks.Count == 1 ? BeamBlockType.ObservedPopulation : BeamBlockType.FutureObservation,
                IsObservableEnabled = _observedSelected == null,
                IsVisible = i == BlocksDisplayTable.Count - 1 ? Visibility.Hidden : Visibility.Visible
            }
            );
        }

        private void NewObservedSeledted( BeamBlockViewModel beamBlock )
        {
            if ( beamBlock == null )
                return;

            // Passed to each block view model as a callback and called directly by Initialize. A
            // block of type ObservedPopulation becomes the single observed block.
            if ( beamBlock.Type == BeamBlockType.ObservedPopulation )
            {
                _observedSelected = beamBlock;
                SetObservableSelector( beamBlock, BeamBlocks, false );
            }
            else if ( beamBlock == _observedSelected && beamBlock.Type != BeamBlockType.ObservedPopulation )
            {
                // The observed block has changed to another type, so the observed choice is
                // released and offered on all blocks again.
                _observedSelected = null;
                SetObservableSelector( null, BeamBlocks, true );
            }
        }

        private void SetObservableSelector( BeamBlockViewModel block, Collection<BeamBlockViewModel> blocks, bool flag )
        {
            foreach ( var item in blocks )
            {
                // With flag false, the given block keeps the observed option and all others lose
                // it. With a null block and flag true, every block gets it back.
                if ( block != null && item.Id == block.Id ) item.IsObservableEnabled = !flag;
                else
                    item.IsObservableEnabled = flag;
            }
        }

        public void DDChanged()
        {
            // All caches are dropped. Setting TargetCube to null keeps Model.TargetCubeIdx, so the
            // target is found again in the reloaded cube list.
            m_dd = null;
            _cubes = null;
            TargetCube = null;
            foreach (var output in BeamOutputs.Where(output => output.Cube != null))
            {
                var item = output;
                // Each output is rebound by index to the cube object from the new list. If that
                // index is gone, the cube becomes null and the output is no longer saved.
                output.Cube = Cubes.FirstOrDefault(cube => cube.Idx == item.Cube.Idx);
            }
        }

        /// <summary>
        /// The constructor is private, so callers come through here, which runs Initialize before
        /// handing out the view model.
        /// </summary>
        public static BeamScenarioViewModel Create(BeamScenarioModel model, string currentDatabase) {
            var vm = new BeamScenarioViewModel(model, currentDatabase);
            vm.Initialize();
            return vm;
        }
    }
}
