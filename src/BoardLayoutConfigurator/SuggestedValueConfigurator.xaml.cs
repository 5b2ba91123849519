/*
 * A WPF dialog that edits a working copy of a block's suggested-value settings and writes it back
 * to the block only when OK is clicked. The constructor clones the block's SuggestedValues, and
 * the bound properties read and write fields of that copy. Entity and cube names are resolved
 * through the data dictionary of the database. Each change raises notifications for every property
 * that depends on it. Three kinds of suggestion are edited: values from another block, values from
 * an entity optionally backed by a related cube, and a free list of strings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardServerInterface;
using BoardSharedStructures;
using BoardUtilities;
using System.ComponentModel;
using BoardSilverlightSharedStructures;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ICollectionView = System.ComponentModel.ICollectionView;
using System.Windows.Data;
using ListView = System.Windows.Controls.ListView;
using RadioButton = System.Windows.Controls.RadioButton;

namespace BoardLayoutConfigurator
{
    /// <summary>
    /// Interaction logic for SuggestedValueConfigurator.xaml
    /// </summary>
    public partial class SuggestedValueConfigurator
    {
        /// <summary>
        /// Exposes the dialog's OK and Cancel buttons to the code that hosts it.
        /// </summary>
        public Button OKButton
        {
            get { return ButtonOk; }
        }
        
        public Button CancelButton
        {
            get { return ButtonCancel; }
        }

        /// <summary>
        /// Built once, the first time it is read while TmpBlock is set, and cached after that. It
        /// holds every layout block except the one being edited, so a block cannot suggest from
        /// itself. It returns null while TmpBlock is null.
        /// </summary>
        public List<Block> Blocks
        {
            get
            {
                if (m_Blocks == null && TmpBlock != null)
                {
                    m_Blocks = new List<Block>();
                    var blocks = from b in m_CoreLayout.Blocks.Values
                                 where b.ID != TmpBlock.ID
                                 select b;
                    foreach (var block in blocks)
                    {
                        m_Blocks.Add(block);
                    }
                    // Sorts ascending by Position, so blocks at positions 3, 1, 2 are listed as 1,
                    // 2, 3.
                    m_Blocks.Sort((p1, p2) => p1.Position.CompareTo(p2.Position));
                }
                return m_Blocks;
            }
        }

        /// <summary>
        /// Returns null until an entity is chosen. Otherwise it returns the default view over the
        /// entity's related cubes, grouped by AssignedGroup and ordered by AssignedPosition within
        /// each group.
        /// </summary>
        public ICollectionView CubesSource
        {
            get
            {
                var dataDictionary = BoardContext.Current.GetDataDictionary(TmpBlock.DatabaseName);
                if (SuggestedEntity != null)
                {
                    var cubesRelatedToEntity = SuggestedEntity.GetRelatedCubes(dataDictionary);
                    var cubesAndAssignments = cubesRelatedToEntity;
                    var collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(cubesAndAssignments);
                    collectionView.GroupDescriptions.Add(new PropertyGroupDescription("AssignedGroup"));
                    collectionView.SortDescriptions.Add(new SortDescription("AssignedPosition",ListSortDirection.Ascending));
                    return collectionView;
                } 
                return null;
            }
        }

        /// <summary>
        /// Returns null when there is no block or no data dictionary for its database.
        /// </summary>
        public ReadOnlyCollection<Entity> Entities
        {
            get
            {
                if (TmpBlock == null)
                {
                    return null;
                }
                var dataDictionary = BoardContext.Current.GetDataDictionary(TmpBlock.DatabaseName);
                if (dataDictionary == null)
                {
                    return null;
                }
                return dataDictionary.Entities_Normal__UserView;
            }
        }

        private readonly Block _tmpBlock;

        public Block TmpBlock
        {
            get { return _tmpBlock; }
        }

        private SuggestedValues _CurrentSuggestedValues;
        private readonly CoreLayout m_CoreLayout;
        private List<Block> m_Blocks;

        /// <summary>
        /// Replacing the copy raises notifications for every property derived from it, so all
        /// bindings read the new state again.
        /// </summary>
        public SuggestedValues CurrentSuggestedValues
        {
            get { return _CurrentSuggestedValues; }
            set
            {
                _CurrentSuggestedValues = value;
                NotifyPropertyChanged("CurrentSuggestedValues");
                NotifyPropertyChanged("SuggestBlock");
                NotifyPropertyChanged("SuggestedEntity");
                NotifyPropertyChanged("BasedOnCube");
                NotifyPropertyChanged("BasedOnCubeIsActive");
                NotifyPropertyChanged("ListSource");
                NotifyPropertyChanged("EntityDisplayEnum");
            }
        }

        /// <summary>
        /// True exactly when the stored cube name resolves to a cube in the dictionary.
        /// </summary>
        public bool BasedOnCubeIsActive
        {
            
            get
            {
                return BasedOnCube != null;
            }
            set
            {
                // Turning this on picks the first cube related to the entity. If there is none,
                // FirstOrDefault gives null, and the property reads false again.
                if (value && SuggestedEntity != null)
                {
                    var cubesRelatedToEntity = SuggestedEntity.GetRelatedCubes(BoardContext.Current.GetDataDictionary(m_CoreLayout.DatabaseName));
                    BasedOnCube = (Cube)cubesRelatedToEntity.FirstOrDefault();
                }
                else
                {
                    BasedOnCube = null;
                }
                NotifyPropertyChanged("BasedOnCubeIsActive");
            }
        }

        public Cube BasedOnCube
        {
            get
            {
                DataDictionary dataDictionary = BoardContext.Current.GetDataDictionary(m_CoreLayout.DatabaseName);
                // The copy stores only the cube's name, so the Cube object is looked up again on
                // every read.
                return dataDictionary.GetCube(CurrentSuggestedValues.BasedOnCubeName);
            }
            set
            {
                CurrentSuggestedValues.BasedOnCubeName = value != null ? value.Name : null;
                NotifyPropertyChanged("BasedOnCube");
            }
        }

        public DisplayEnum EntityDisplayEnum
        {
            get { return CurrentSuggestedValues.EntityDisplayEnum; }
            set
            {
                CurrentSuggestedValues.EntityDisplayEnum = value;
                NotifyPropertyChanged("EntityDisplayEnum");
            }
        }

        public Entity SuggestedEntity
        {
            get
            {
                var dataDictionary = BoardContext.Current.GetDataDictionary(m_CoreLayout.DatabaseName);
                // The copy stores the entity as an index, resolved through the dictionary on each
                // read.
                return dataDictionary.GetEntity(CurrentSuggestedValues.EntityIdx);
            }
            set
            {
                // The cube name and display mode are read before the copy is replaced, so they
                // survive the switch.
                var basedOnCube = CurrentSuggestedValues.BasedOnCubeName;
                var entityDisplayEnum = CurrentSuggestedValues.EntityDisplayEnum;

                // Builds a new copy that keeps the cube name and display mode and stores the
                // chosen entity's Idx. A null entity is stored as index 0. BlockID and List are
                // not carried over.
                CurrentSuggestedValues = new SuggestedValues
                {
                    EntityIdx = value != null ? value.Idx : 0,
                    BasedOnCubeName = basedOnCube,
                    EntityDisplayEnum = entityDisplayEnum,
                };
                NotifyPropertyChanged("CurrentSuggestedValues");
                NotifyPropertyChanged("SuggestedEntity");
                NotifyPropertyChanged("BasedOnCube");
                NotifyPropertyChanged("BasedOnCubeIsActive");
                NotifyPropertyChanged("CubesSource");
            }
        }

        public Block SuggestBlock
        {
            get { return m_CoreLayout.GetBlockByID(CurrentSuggestedValues.BlockID); }
            set
            {
                // Starts from a fresh SuggestedValues, so any entity, cube or list settings are
                // dropped. The value must not be null, because its ID is read.
                CurrentSuggestedValues = new SuggestedValues { BlockID = value.ID };
                NotifyPropertyChanged("CurrentSuggestedValues");
                NotifyPropertyChanged("SuggestBlock");
            }
        }

        /// <summary>
        /// This is the only place the edited copy is assigned back to the block. Closing any other
        /// way leaves the block's settings unchanged.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs args)
        {
            TmpBlock.SuggestedValues = CurrentSuggestedValues;
        }

        public SuggestedValueConfigurator(Block tmpBlock, CoreLayout coreLayout)
        {
            m_CoreLayout = coreLayout;
            // Working on a clone keeps the block untouched until OK is clicked.
            _CurrentSuggestedValues = tmpBlock.SuggestedValues.XamlClone();
            _tmpBlock = tmpBlock;
            InitializeComponent();
        }

        public List<StringWrapper> ListSource
        {
            get
            {
                // Builds new wrappers on every read. Edits made through them reach List only when
                // ListTextBoxOnLostFocus copies them back.
                return CurrentSuggestedValues.List.Select(value => new StringWrapper(value)).ToList();
            }
        }
        
        private void ButtonAddStringFromList(object sender, ExecuteRoutedEventArgs args)
        {

            // In list mode, an empty entry is appended. Otherwise the copy is replaced by one
            // holding a single empty string, which switches to list mode and drops the block or
            // entity settings.
            if (CurrentSuggestedValues.GetSuggestedValuesType() == SuggestedValuesType.List)
            {
                CurrentSuggestedValues.List.Add("");
                NotifyPropertyChanged("ListSource");
            }
            else
            {
                SuggestedValues newValues = new SuggestedValues();
                newValues.List.Add("");
                CurrentSuggestedValues = newValues;
            }
        }

        private void RemoveStringFromList(object sender, ExecuteRoutedEventArgs e)
        {
            // Each row's remove control carries the row's wrapper in its Tag.
            StringWrapper button = ((FrameworkElement)sender).Tag as StringWrapper;
            if(button != null)
            {
                // List.Remove deletes the first equal string. With duplicate entries, that may not
                // be the row that was clicked.
                CurrentSuggestedValues.List.Remove(button.String);
                NotifyPropertyChanged("ListSource");
            }
        }

        /// <summary>
        /// Saves the values whenever a value has been edited
        /// </summary>
        private void ListTextBoxOnLostFocus(object sender, RoutedEventArgs e)
        {
            // Copies the text from the view's wrappers back into List in their displayed order.
            CurrentSuggestedValues.List = ListListView.ItemsSource.OfType<StringWrapper>().Select(x => x.String).ToList();
        }
        
        private void NoneClick(object sender, RoutedEventArgs e)
        {
            // A fresh SuggestedValues clears every kind of suggestion at once.
            CurrentSuggestedValues = new SuggestedValues();
        }
    }
}
