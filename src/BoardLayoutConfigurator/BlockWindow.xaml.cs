/*
 * Edits a working copy of a layout block in a WPF user control and hands it back as
 * PersistentBlock when OK is clicked. The constructor swaps a placeholder block for a new
 * InfocubeBlock, clones the block into TempBlock, makes that clone the DataContext, and for
 * InfocubeBlocks syncs the list of related blocks with the layout's other blocks. Most bound
 * properties are recomputed on each read from TempBlock and the data dictionary of its database,
 * so NotifyPropertyChanged calls with matching names are what refresh the view. Alert rows are
 * built by walking a chain that alternates brush and value wrappers. The background commands
 * locate the enclosing PopupButton, whose Tag holds the alert row they change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using ActiproSoftware.Windows.Controls.Ribbon.Input;
using PopupButton = ActiproSoftware.Windows.Controls.Ribbon.Controls.PopupButton;

using BoardApiContract.Wrapper;

using BoardBaseClasses;

using BoardClientLibrary;
using BoardClientLibrary.Extensions;

using BoardServerInterface;
using BoardServerInterface.ServerActions;

using BoardSharedStructures;
using BoardSharedStructures.Security;

using BoardSilverlightSharedStructures;

using TelriVio;

using BoardUtilities;
using BoardUtilities.Globalization;

using LayoutAnalysis;

namespace BoardLayoutConfigurator {
    /// <summary>
    /// Interaction logic for BlockWindow.xaml
    /// </summary>
    public sealed partial class BlockWindow : BoardBindableUserControl, IBoardBaseWindow, IDisposable {
        /// <summary>
        /// Working copy that every control edits; the TempBlock setter also makes it the
        /// DataContext, so XAML bindings resolve against the block itself.
        /// </summary>
        private Block m_tempBlock;
        private bool m_isOffice;

        /// <summary>
        /// Besides storing the flag, raises a change for BannerHorizontalImagePath so bindings on
        /// that name re-read once the flag changes.
        /// </summary>
        public bool IsOfficeAddIn {
            get { return m_isOffice; }
            set {
                m_isOffice = value;
                NotifyPropertyChanged("BannerHorizontalImagePath");
            }
        }
        /// <summary>
        /// These four fields are set once in the constructor and never reassigned.
        /// </summary>
        private readonly bool _canUseMultiValueAlert;
        private readonly Layout _currentLayout;
        /// <summary>
        /// Grouped view over the layout's point-and-click items, grouped by their Group property.
        /// </summary>
        private readonly ICollectionView _pacConfigurations;
        private readonly ICollectionView _blockFunctions;

        /// <summary>
        /// Fixed percentage choices; every read builds a new list, so a caller that changes it
        /// affects no other reader.
        /// </summary>
        public List<int> Confidences {
            get { return new List<int> { 50, 75, 90, 95, 98 }; }
        }

        /// <summary>
        /// Filled in the constructor only when the block is an InfocubeBlock; holds every layout
        /// block except the one being edited, and BeamBlockComparison looks up block letters here.
        /// </summary>
        private IEnumerable<Block> _AllBlocks;

        public IEnumerable<Block> AllBlocks {
            get { return _AllBlocks; }
            set {
                _AllBlocks = value;
                NotifyPropertyChanged("AllBlocks");
            }
        }

        /// <summary>
        /// Several computed properties read TempBlock, so their names are raised here; without
        /// these notifications, swapping the block type from a radio button would leave stale
        /// values in the view.
        /// </summary>
        public Block TempBlock {
            get { return m_tempBlock; }
            set {
                m_tempBlock = value;
                DataContext = TempBlock;
                NotifyPropertyChanged("Entities");
                NotifyPropertyChanged("TempBlock");
                NotifyPropertyChanged("DataEntryBasedOnCubes");
                NotifyPropertyChanged("DataEntryBasedOnCube");
                NotifyPropertyChanged("PaCConfigurations");
                NotifyPropertyChanged("PaCConfiguration");
                NotifyPropertyChanged("BlockFunction");
            }
        }

        /// <summary>
        /// The original block, or a new InfocubeBlock standing in for a placeholder, until OK is
        /// clicked; ButtonOk_Click then points it at the TempBlock instance itself, not a copy.
        /// </summary>
        public Block PersistentBlock { get; set; }

        /// <summary>
        /// Exposed so a hosting modal window can treat these as its closing buttons, as this
        /// control does with BoardModalWindow for the configurators it opens.
        /// </summary>
        public System.Windows.Controls.Button OkButton {
            get { return ButtonOk; }
        }

        public System.Windows.Controls.Button CancelButton {
            get { return ButtonCancel; }
        }

        /// <summary>
        /// Read-through flags of the layout type, for XAML bindings that show or hide sections.
        /// </summary>
        public bool NotIsDataFlowBlock {
            get { return !_currentLayout.IsDataFlowLayout; }
        }

        public bool IsDataViewBlock {
            get { return _currentLayout.IsDataViewLayout; }
        }

        public bool IsCockpitBlock {
            get { return _currentLayout.IsCockpitLayout; }
        }

        public bool IsChartBlock {
            get { return _currentLayout.IsChartLayout; }
        }

        public bool IsValueControlBlock {
            get { return _currentLayout.IsValueControlLayout; }
        }

        public bool IsBubbleChartBlock {
            get { return _currentLayout.IsBubbleChartLayout; }
        }

        public bool IsExcelLayout {
            get { return _currentLayout.IsExcelLayout; }
        }

        public bool CanUseMultiValueAlert {
            get { return _canUseMultiValueAlert; }
        }

        /// <summary>
        /// Returns null when there is no block or its database has no dictionary; data flow layouts
        /// get Entities_Normal, all others the __UserView list.
        /// </summary>
        public ReadOnlyCollection<Entity> Entities {
            get {
                if (TempBlock == null) {
                    return null;
                }
                DataDictionary dataDictionary = BoardContext.Current.GetDataDictionary(TempBlock.DatabaseName);
                if (dataDictionary == null) {
                    return null;
                }
                if (_currentLayout.IsDataFlowLayout) {
                    return dataDictionary.Entities_Normal;
                }
                return dataDictionary.Entities_Normal__UserView;
            }
        }

        /// <summary>
        /// Reads PersistentBlock's database, not TempBlock's, and builds a new list on each read.
        /// Hidden cubes are kept only in data flow layouts, and cubes with Blocked access are
        /// always dropped.
        /// </summary>
        public List<Cube> Cubes {
            get {
                if (PersistentBlock == null || CurrentLayout == null) {
                    return new List<Cube>();
                }
                var dataDictionary = BoardContext.Current.GetDataDictionary(PersistentBlock.DatabaseName);
                var cubes = new List<Cube>();
                foreach (var cube in LayoutAnalysis.LayoutAnalysis.GetLayoutCubes(dataDictionary, CurrentLayout)) {
                    if (cube.Hidden && !_currentLayout.IsDataFlowLayout) {
                        continue;
                    }
                    if (cube.CubeAccessMode == CubeAccessMode.Blocked) {
                        continue;
                    }
                    cubes.Add(cube);
                }
                return cubes;
            }
        }

        #region IDisposable

        public void Dispose() {
        }

        #endregion

        /// <summary>
        /// Saves an algorithm block's formula as a named expression; bound from XAML and enabled by
        /// the second lambda in the constructor.
        /// </summary>
        public GalaSoft.MvvmLight.CommandWpf.RelayCommand SaveExpressionCommand {
            get;
            private set;
        }

        public BlockWindow(Block block, bool canUseMultiValueAlert, Layout layout, bool isOfficeAddIn, IList<Block> allBlocks) {
            SaveExpressionCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(
                 () => {
                     // The heading becomes the expression's name, so an empty heading stops the
                     // save before any server call.
                     if (string.IsNullOrEmpty(TempBlock.Heading)) {
                         ServiceLocator.MessageBoxService.Show("Please provide a block heading to save this expression.",string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                         return;
                     }
                     // An existing expression cube whose Extended name equals the heading is
                     // overwritten, so the user must confirm; answering No ends the command.
                     if (Cubes.Any(x => x.IsExpression && x.Extended == TempBlock.Heading)) {
                         if (ServiceLocator.MessageBoxService.Show("Do you want to replace this expression?", "",
                                MessageBoxButton.YesNo, MessageBoxImage.Question)
                             ==
                             MessageBoxResult.No) {
                             return;
                         }
                     }
                     // The server receives a cloned layout holding TempBlock under its ID, so the
                     // edit is saved without changing CurrentLayout or PersistentBlock before OK.
                     var layoutCopy = Cloner.Clone(CurrentLayout);
                     layoutCopy.Blocks[TempBlock.ID] = TempBlock;
                     BoardServerInterface.BoardServerInterface.SaveExpression(layoutCopy, TempBlock.ID);

                     // Cubes is rebuilt on each read, so this notification lets the cube list pick
                     // up the newly saved expression.
                     NotifyPropertyChanged("Cubes");
                     ServiceLocator.MessageBoxService.Show(String.Format(Localize.Me("Expression saved as {0}."), TempBlock.Heading), false);
                 },
                 () => {
                     // The command is enabled only for an AlgorithmBlock, with a license of at
                     // least Enterprise level and FullAccess to the block's database.
                     return (TempBlock is AlgorithmBlock) && LicenseUtils.IsAtLeast(BoardSharedStructures.Security.LicenseType.Enterprise) && (BoardContext.Current.GetDbSecuritySettings(TempBlock.DatabaseName).DbAccessMode == DatabaseAccessMode.FullAccess);
                 }
                );

            // Binds the two static ribbon commands to this control's handlers; ApplyBackground
            // uses CanExecuteBackground, which also reports the current row brush.
            CommandBindings.Add(new CommandBinding(ApplyBackground,
                ApplyBackgroundCommandExecute, CanExecuteBackground));

            CommandBindings.Add(new CommandBinding(ApplyDefaultBackground,
                ApplyDefaultBackgroundCommandExecute, CanAlwaysExecute));

            // Set through the property rather than the field so its change notification fires.
            IsOfficeAddIn = isOfficeAddIn;

            // Must come before the point-and-click view is built, since CurrentLayout reads
            // _currentLayout and would otherwise fail.
            _currentLayout = layout;
            _canUseMultiValueAlert = canUseMultiValueAlert;

            // Default view over a fresh wrapper list, grouped by Category so the function picker
            // shows grouped entries.
            _blockFunctions = CollectionViewSource.GetDefaultView(GetBlockFunctions());
            _blockFunctions.GroupDescriptions.Add(new PropertyGroupDescription("Category"));

            _pacConfigurations = CollectionViewSource.GetDefaultView(PointAndClickItem.GetItemsFromLayout(CurrentLayout));
            _pacConfigurations.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

            // Runs before InitializeComponent so a theme dictionary merged here is available to
            // resource lookups made while the XAML loads.
            CheckResources();

            // A placeholder is never edited directly: it is replaced by a new InfocubeBlock with
            // the same database, RowTotal and Position, so PersistentBlock is never a
            // PlaceholderBlock.
            if (block is PlaceholderBlock) {
                PersistentBlock = new InfocubeBlock(block.DatabaseName, block.RowTotal) {
                    Position = block.Position
                };
            }
            else {
                PersistentBlock = block;
            }
            // Edits go to this clone, so Cancel leaves PersistentBlock untouched; the setter
            // assigns DataContext before the XAML loads.
            TempBlock = Cloner.Clone(PersistentBlock);               

            InitializeComponent();

            // Syncs the InfocubeBlock's related-block list with the layout's other blocks. The
            // cube is taken off during the sync and a clone of it is put back at the end.
            if (TempBlock is InfocubeBlock) {
                var infocubeBlock = TempBlock as InfocubeBlock;
                var tempCube = Cloner.Clone(infocubeBlock.Cube);
                infocubeBlock.Cube = null;
                
                // A missing list is created empty so the sync below can add to it.
                if (infocubeBlock.StatisticalFunctionProperties.RelatedCoreBlockIDs == null)
                {
                    infocubeBlock.StatisticalFunctionProperties.RelatedCoreBlockIDs = new List<BeamBlock>();
                }
                // The edited block is excluded by ID, so a block is never offered as related to
                // itself.
                AllBlocks = allBlocks.Where(b => b.ID != block.ID).ToList();
                var targetBlockIDs = new List<Guid>();
                foreach (var ab in AllBlocks) {
                    targetBlockIDs.Add(ab.ID);
                }
                var currentBlockIDs = new List<Guid>();
                foreach (var b in infocubeBlock.StatisticalFunctionProperties.RelatedCoreBlockIDs)
                {
                    currentBlockIDs.Add(b.BlockId);
                }
                // Adds an entry for each other block not yet listed, with MaxLag 2 and IsForced
                // false. Example: other blocks have IDs p and q, and the list holds q and r; p is
                // added here, and r is removed below.
                foreach (var targetBlockID in targetBlockIDs)
                {
                    if (!currentBlockIDs.Contains(targetBlockID))
                    {
                        infocubeBlock.StatisticalFunctionProperties.RelatedCoreBlockIDs.Add(new BeamBlock {
                            BlockId = targetBlockID, 
                            MaxLag = 2,
                            IsForced= false
                        });
                    }
                }
                // Drops entries whose block is no longer among the other blocks, so after both
                // loops the list holds exactly one entry per other block, unless the list already
                // held duplicates.
                foreach (var currentBlockID in currentBlockIDs)
                {
                    if (!targetBlockIDs.Contains(currentBlockID))
                    {
                        // Remove from the collection
                        infocubeBlock.StatisticalFunctionProperties.RelatedCoreBlockIDs.RemoveAll(bl => bl.BlockId == currentBlockID);
                    }
                }
                // Sorted by block letter; after the sync every entry's ID exists in AllBlocks,
                // which BeamBlockComparison relies on for its lookup.
                infocubeBlock.StatisticalFunctionProperties.RelatedCoreBlockIDs.Sort(BeamBlockComparison);
                infocubeBlock.Cube = tempCube;
            }

            // Raised after InitializeComponent so bindings created by the XAML re-read these
            // computed properties now that TempBlock and the related-block list are final.
            NotifyPropertyChanged("Blocks");
            NotifyPropertyChanged("FormulasByBlocks");
            NotifyPropertyChanged("LockedByBlock");
            NotifyPropertyChanged("TotalLockedByBlockId");
            NotifyPropertyChanged("ToolTipByBlock");
            NotifyPropertyChanged("FormulasByBlock");
            NotifyPropertyChanged("AlertByBlock");
            NotifyPropertyChanged("SuggestBlock");
            NotifyPropertyChanged("Cubes");
            NotifyPropertyChanged("ReferElemA");
            NotifyPropertyChanged("ReferElemB");
            NotifyPropertyChanged("ReferElemC");

            NotifyPropertyChanged("AlertSource");
            // The rule combo box is selected on Loaded, once the XAML controls exist.
            Loaded += BlockWindow_Loaded;
        }

        /// <summary>
        /// Orders entries by the Letter of their block in AllBlocks; each lookup scans AllBlocks,
        /// so sorting costs scans proportional to the number of blocks.
        /// </summary>
        private int BeamBlockComparison(BeamBlock b1, BeamBlock b2)
        {
            return AllBlocks.FirstOrDefault(bb => bb.ID == b1.BlockId).Letter.CompareTo(AllBlocks.FirstOrDefault(bb => bb.ID == b2.BlockId).Letter);
        }

        public ICollectionView BlockFunctions {
            get { return _blockFunctions; }
        }

        /// <summary>
        /// Built on first read and cached. CalendarEnabled is set from the count before the Year
        /// entry is added, so two calendar entities give CalendarEnabled true and a three-item list
        /// with Year first.
        /// </summary>
        private List<Entity> m_CalendarCubes;
        public List<Entity> CalendarCubes {
            get {
                if (m_CalendarCubes == null) {
                    m_CalendarCubes = BoardContext.Current.GetDataDictionary(TempBlock.DatabaseName).Entities_TemporalAll.CalendarEntities().ToList();
                    CalendarEnabled = m_CalendarCubes.Count > 0;
                    m_CalendarCubes.Insert(0, new Entity { CoreEntity = new CoreEntity { Idx = 0, Description = Localize.Me("Year") } });

                }
                return m_CalendarCubes;
            }
        }

        private bool m_CalendarEnabled;
        public bool CalendarEnabled {
            get { return m_CalendarEnabled; }
            set {
                m_CalendarEnabled = value; NotifyPropertyChanged("CalendarEnabled");
            }
        }

        /// <summary>
        /// The getter reads the cached field directly, so CalendarCubes must have been read first.
        /// The setter maps null and -1 to 0, the index given to the inserted Year entry.
        /// </summary>
        public Entity SelectedCalendar {
            get { return m_CalendarCubes.Find(e => e.Idx == TempBlock.SelectedCalendar); }
            set {
                if (TempBlock != null && value != null) {
                    TempBlock.SelectedCalendar = value.Idx;
                }
                else {
                    TempBlock.SelectedCalendar = 0;
                }
                if (TempBlock.SelectedCalendar == -1) {
                    TempBlock.SelectedCalendar = 0;
                }
                NotifyPropertyChanged("SelectedCalendar");
            }
        }

        /// <summary>
        /// Built on each read: an Auto entry with index 0 first, then only the enabled active
        /// temporal entities.
        /// </summary>
        public IEnumerable<Entity> TemporalEntities {
            get {
                var firstItem = new Entity { CoreEntity = new CoreEntity { Idx = 0, Description = Localize.Me("Auto") } };                

                List<Entity> temporal = (from e in BoardContext.Current.GetDataDictionary(TempBlock.DatabaseName).Entities_TemporalActive
                                         where e.Enabled
                                         select e).ToList();
                temporal.Insert(0, firstItem);
                return temporal;
            }
        }

        /// <summary>
        /// Non-Infocube blocks always read 0, and setting them stores nothing but still raises
        /// notifications. Elements, FirstElements and LastElements derive from this index, so they
        /// are notified too.
        /// </summary>
        public int CurrentTemporalEntity
        {
            get
            {
                if (TempBlock is InfocubeBlock)
                {
                    var cubeBlock = TempBlock as InfocubeBlock;
                    return cubeBlock.StatisticalFunctionProperties.TimeEntityIdx;
                }
                return 0;
            }
            set
            {
                if (TempBlock is InfocubeBlock)
                {
                    var cubeBlock = TempBlock as InfocubeBlock;
                    cubeBlock.StatisticalFunctionProperties.TimeEntityIdx = value;
                }
                NotifyPropertyChanged("CurrentTemporalEntity");
                NotifyPropertyChanged("Elements");
                NotifyPropertyChanged("FirstElements");
                NotifyPropertyChanged("LastElements");
            }
        }

        /// <summary>
        /// Index 0, the Auto entry, yields an empty list; any other index loads that entity's full
        /// element list on every read.
        /// </summary>
        public List<Element> Elements
        {
            get
            {
                if (CurrentTemporalEntity != 0)
                {
                    return new BoardClientLibrary.DataStructures.EntityElementsList(BoardContext.Current.GetDataDictionary(TempBlock.DatabaseName).GetEntity(CurrentTemporalEntity), TempBlock.DatabaseName, string.Empty).Elements;
                }
                return new List<Element>();
            }
        }

        /// <summary>
        /// Four fixed choices with indexes 0, -1, -2 and -3 come first, then the real elements;
        /// ButtonOk_Click writes -1 back when time ranges are turned off.
        /// </summary>
        public List<Element> FirstElements
        {
            get
            {
                var freeElements = new List<Element>();
                freeElements.Add(new Element(0, Localize.Me("First Selected Period"), Localize.Me("First Selected Period")));
                freeElements.Add(new Element(-1, Localize.Me("First Loaded Period"), Localize.Me("First Loaded Period")));
                freeElements.Add(new Element(-2, Localize.Me("First Period of the Year"), Localize.Me("First Period of the Year")));
                freeElements.Add(new Element(-3, Localize.Me("Yearly Rolling Periods"), Localize.Me("Yearly Rolling Periods")));
                freeElements.AddRange(Elements);
                return freeElements;
            }
        }

        /// <summary>
        /// Two fixed choices, 0 and -1, then the real elements of the selected temporal entity.
        /// </summary>
        public List<Element> LastElements
        {
            get
            {
                var freeElements = new List<Element>();
                freeElements.Add(new Element(0, Localize.Me("Last Selected Period"), Localize.Me("Last Selected Period")));
                freeElements.Add(new Element(-1, Localize.Me("Last Loaded Period"), Localize.Me("Last Loaded Period")));
                freeElements.AddRange(Elements);
                return freeElements;
            }
        }

        /// <summary>
        /// Matched by the enum's integer value; with no TempBlock the getter looks for value 0.
        /// Setting null stores default(BlockFunction).
        /// </summary>
        public BlockFunctionWrapper BlockFunction {
            get { return _blockFunctions.SourceCollection.OfType<BlockFunctionWrapper>().FirstOrDefault(x => (int)x.Value == ((TempBlock != null ? (int)TempBlock.Function : 0))); }
            set {
                if (TempBlock != null) {
                    TempBlock.Function = value != null ? value.Value : default(BlockFunction);
                }
                NotifyPropertyChanged("BlockFunction");
            }
        }

        /// <summary>
        /// One wrapper per value of the BlockFunction enum, carrying the Category used for grouping
        /// and a Description for display.
        /// </summary>
        private List<BlockFunctionWrapper> GetBlockFunctions() {
            return
                Enum.GetValues(typeof (BlockFunction)).Cast<BlockFunction>().Select(
                    function =>
                        new BlockFunctionWrapper {
                            Value = function,
                            Category = EnumUtils.GetCategory(function),
                            Description = EnumUtils.GetDescription(function)
                        }).ToList();
        }

        /// <summary>
        /// Unsubscribes first so the selection runs only once, even if the control is loaded again.
        /// </summary>
        void BlockWindow_Loaded(object sender, RoutedEventArgs e) {
            Loaded -= BlockWindow_Loaded;
            // A positive RuleIdx selects that rule by name; a zero or negative index, or an empty
            // name, selects the first entry.
            if (TempBlock.RuleIdx > 0) {
                DataDictionary dataDictionary = BoardContext.Current.GetDataDictionary(TempBlock.DatabaseName);
                string ruleToSelect = dataDictionary.RulesList[TempBlock.RuleIdx];
                if (string.IsNullOrEmpty(ruleToSelect)) {
                    Functions_ComboBoxRule.SelectedIndex = 0;
                }
                else {
                    Functions_ComboBoxRule.SelectedItem = ruleToSelect;
                }
            }
            else {
                Functions_ComboBoxRule.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Built once on first read while a TempBlock exists, then reused for the life of the
        /// window.
        /// </summary>
        private List<Block> m_Blocks;

        public List<Block> Blocks {
            get {
                if (m_Blocks == null && TempBlock != null) {
                    m_Blocks = CurrentLayout.GetBlocksToBind(TempBlock.ID);
                }
                return m_Blocks;
            }
        }

        /// <summary>
        /// Starts with a None entry with Idx -1, then adds every non-hidden cube with the same
        /// structure as the block's cube; non-Infocube blocks, or Infocube blocks without a cube,
        /// get only None.
        /// </summary>
        public List<Cube> DataEntryBasedOnCubes
        {
            get
            {
                var list = new List<Cube> { new Cube { Name = Localize.Me("None"), Extended = Localize.Me("None"), Idx = -1 } };
                var cubeBlock = this.TempBlock as InfocubeBlock;
                if (cubeBlock != null && cubeBlock.Cube != null)
                {
                    var dd = BoardContext.Current.GetDataDictionary(TempBlock.DatabaseName);
                    if (dd != null)
                    {
                        list.AddRange(dd.Cubes.Where(x => !x.Hidden && cubeBlock.Cube.HasSameStructure(x)));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// An index with no matching cube falls back to the first list entry, which is None;
        /// setting null stores -1, None's index.
        /// </summary>
        public ICube DataEntryBasedOnCube
        {
            get
            {
                if (TempBlock != null)
                {
                    var dictionary = BoardContext.Current.GetDataDictionary(TempBlock.DatabaseName);
                    if (dictionary != null)
                    {
                        ICube temp = dictionary.GetCubeFromIdx(TempBlock.DataEntryBasedOnCubeIdx);
                        return temp ?? DataEntryBasedOnCubes.FirstOrDefault();
                    }
                }
                return null;
            }
            set
            {
                this.TempBlock.DataEntryBasedOnCubeIdx = value != null ? value.Idx : -1;  
                NotifyPropertyChanged("DataEntryBasedOnCube");
            }
        }

        /// <summary>
        /// Returns the block whose ID matches AlertByBlockID, or else the first bindable block. The
        /// setter stores the ID only if the layout contains that block and stores Guid.Empty
        /// otherwise.
        /// </summary>
        public Block AlertByBlock {
            get {
                if (TempBlock != null) {
                    foreach (var block in Blocks) {
                        if (block.ID == TempBlock.AlertByBlockID) {
                            return block;
                        }
                    }
                    return Blocks[0];
                }
                return null;
            }
            set {
                TempBlock.AlertByBlockID = value != null && CurrentLayout.Blocks.ContainsKey(value.ID) ? value.ID : Guid.Empty;
                NotifyPropertyChanged("AlertByBlock");
            }
        }

        /// <summary>
        /// Same lookup as AlertByBlock; unlike that setter, this one stores any non-null block's ID
        /// without checking the layout.
        /// </summary>
        public Block ToolTipByBlock {
            get { return TempBlock != null ? Blocks.FirstOrDefault(b => b.ID == TempBlock.ToolTipByBlockID) ?? Blocks[0] : null; }
            set {
                TempBlock.ToolTipByBlockID = value != null ? value.ID : Guid.Empty;
                NotifyPropertyChanged("ToolTipByBlock");
            }
        }

        /// <summary>
        /// Matches LockedByBlockId against the bindable blocks, falling back to the first; setting
        /// null stores Guid.Empty.
        /// </summary>
        public Block LockedByBlock {
            get {
                if (TempBlock != null) {
                    foreach (var block in Blocks) {
                        if (block.ID == TempBlock.LockedByBlockId) {
                            return block;
                        }
                    }
                    return Blocks[0];
                }
                return null;
            }
            set {
                TempBlock.LockedByBlockId = value != null ? value.ID : Guid.Empty;
                NotifyPropertyChanged("LockedByBlock");
            }
        }

        /// <summary>
        /// Despite its name, returns a Block: the one matching TotalLockedByBlockId, or the first
        /// bindable block.
        /// </summary>
        public Block TotalLockedByBlockId {
            get {
                if (TempBlock != null) {
                    foreach (var block in Blocks) {
                        if (block.ID == TempBlock.TotalLockedByBlockId) {
                            return block;
                        }
                    }
                    return Blocks[0];
                }
                return null;
            }
            set {
                TempBlock.TotalLockedByBlockId = value != null ? value.ID : Guid.Empty;
                NotifyPropertyChanged("TotalLockedByBlockId");
            }
        }

        public ICollectionView PaCConfigurations {
            get { return _pacConfigurations; }
        }

        /// <summary>
        /// With point-and-click enabled, finds the item whose mode and block ID both match the
        /// block; otherwise finds the item with the default mode. The setter copies both values
        /// back into TempBlock.
        /// </summary>
        public PointAndClickItem PaCConfiguration {
            get {
                if (TempBlock != null && TempBlock.PointAndClickMode != PointAndClickMode.Disabled) {
                    return _pacConfigurations.SourceCollection.OfType<PointAndClickItem>()
                        .FirstOrDefault(x => x.Configuration.Mode == TempBlock.PointAndClickMode
                        && x.Configuration.BlockId == TempBlock.FormulasByBlockID);
                }

                return _pacConfigurations.SourceCollection.OfType<PointAndClickItem>()
                    .FirstOrDefault(x => x.Configuration.Mode == default(PointAndClickMode));
            }
            set {
                TempBlock.PointAndClickMode = value.Configuration.Mode;
                TempBlock.FormulasByBlockID = value.Configuration.BlockId;
                NotifyPropertyChanged("PaCConfiguration");
            }
        }

        /// <summary>
        /// Merges the theme dictionary into this control's own resources only when the
        /// RadioButtonList key cannot be found, so it is never added twice.
        /// </summary>
        void CheckResources() {
            if (TryFindResource("RadioButtonList") == null) {
                var uri = new Uri("pack://application:,,,/TelriVio;component/DortaDex/Theme/Theme.xaml");
                var resource = new ResourceDictionary { Source = uri };
                Resources.MergedDictionaries.Add(resource);
            }
        }

        /// <summary>
        /// Opens the configurator on TempBlock itself, so its changes are discarded along with
        /// everything else if this window is cancelled.
        /// </summary>
        private void ConfigureSuggestedValues(object sender, RoutedEventArgs e) {
            var uc = new SuggestedValueConfigurator(TempBlock, CurrentLayout);
            var window = new TelriVio.BoardModalWindow(uc, new[] { uc.ButtonOk, uc.ButtonCancel }) { Title = Localize.Me("Suggested Values") };
            window.ShowDialog(false);
        }

        /// <summary>
        /// Like the suggested values dialog, edits TempBlock directly inside a modal window.
        /// </summary>
        private void ConfigureValidationRules(object sender, RoutedEventArgs e) {
            var uc = new RulesConfigurator(TempBlock);
            var window = new TelriVio.BoardModalWindow(uc, new[] { uc.ButtonOk, uc.ButtonCancel }) { Title = Localize.Me("Validation Rules") };
            window.ShowDialog(false);
        }

        /// <summary>
        /// Passes the data flow flag and the add-in flag on to the total-by editor, which works on
        /// TempBlock.
        /// </summary>
        void References_ButtonTotalBy_Click(object sender, RoutedEventArgs e) {
            var uc = new TotalByWindow(TempBlock, _currentLayout.IsDataFlowLayout)
                         {
                             IsOfficeAddIn = IsOfficeAddIn
                         };
            var window = new TelriVio.BoardModalWindow(uc, new[] { uc.ButtonOk, uc.ButtonCancel });
            window.ShowDialog(240, 400, false);
        }


        #region Expression mode

        // It returns false if we need to stop the action as the current user does not have Builder access mode
        public static bool CanManageExpressions(string databaseName) {
            // Any mode other than FullAccess shows the message box before returning false.
            if (BoardContext.Current.GetDbSecuritySettings(databaseName).DbAccessMode != DatabaseAccessMode.FullAccess) {
                BoardMessageBox.Show("You need to have a builder access to manage expressions.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }

        #endregion

        #region Buttons click/Block switching

        /// <summary>
        /// Before publishing, copies the variance mode from a CubeVariance cube and clears each
        /// statistical setting the chosen analytics function does not enable, so unused values are
        /// not kept on the saved block.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e) {
            if (TempBlock is InfocubeBlock) {
                var inf = (InfocubeBlock)TempBlock;
                if (inf.Cube is CubeVariance) {
                    inf.VarianceMode = ((CubeVariance)inf.Cube).VarianceMode;
                }                

                if (inf.StatisticalFunctionProperties != null && SelectedAnalyticsFunction.SelectedItem != null) {

                    var selectedAnalyticsProperties = (BlockStatisticalFunctionsEnablingProperties)SelectedAnalyticsFunction.SelectedItem;

                    var fn = inf.StatisticalFunctionProperties;
                    if (fn != null) {
                        if (
                            !selectedAnalyticsProperties.Covariates &&
                            !selectedAnalyticsProperties.RelatedBlocks) {
                            // The related-block list is cleared only when neither covariates nor
                            // related blocks are enabled.
                            fn.RelatedCoreBlockIDs = null;
                        }
                        if (!selectedAnalyticsProperties.Cycle) {
                            fn.Cycle = 0;
                        }
                        if (!selectedAnalyticsProperties.IdsiARX) {
                            fn.ConfidencePct = 0;
                            fn.IdsiARXmethod = 0;
                            fn.PositiveValues = false;
                        }
                        if (!selectedAnalyticsProperties.IgnorePeriods) {
                            fn.IgnoreCurrentPeriod = false;
                            fn.IgnoreLastLoadedPeriod = false;
                        }
                        // Example: a function without TimeRange saves FirstPeriodIdx and
                        // LastPeriodIdx as -1 and TimeEntityIdx as 0.
                        if (!selectedAnalyticsProperties.TimeRange) {
                            fn.LastPeriodIdx = -1;
                            fn.FirstPeriodIdx = -1;
                            fn.TimeEntityIdx = 0;
                        }
                    }
                }
            }
            // Publishes the working copy by reference; from here PersistentBlock and TempBlock are
            // the same object.
            PersistentBlock = TempBlock;
        }

        /// <summary>
        /// Nothing to do: the edits live only in TempBlock, and PersistentBlock still holds the
        /// original.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e) {}

        /// <summary>
        /// Converts through a constructor that takes the current block only when the type differs,
        /// so re-checking the same radio keeps the edits; the TempBlock setter rebinds the view.
        /// </summary>
        private void RadioCubeBlock_Checked(object sender, RoutedEventArgs e) {
            if (!TempBlock.IsDataBlock) {
                TempBlock = new InfocubeBlock(TempBlock);
            }
        }

        /// <summary>
        /// Switching to an algorithm block also resets the calendar to 0 through the setter's null
        /// case, as the other non-cube types below do.
        /// </summary>
        private void RadioAlgorithmBlock_Checked(object sender, RoutedEventArgs e) {
            if (!TempBlock.IsAlgorithmBlock) {
                TempBlock = new AlgorithmBlock(TempBlock);
            }
            SelectedCalendar = null;
        }

        private void RadioRankingBlock_Checked(object sender, RoutedEventArgs e) {
            if (!TempBlock.IsRankingBlock) {
                TempBlock = new RankingBlock(TempBlock);
            }
            SelectedCalendar = null;
        }

        private void RadioEntityBlock_Checked(object sender, RoutedEventArgs e) {
            if (!TempBlock.IsEntityBlock) {
                TempBlock = new EntityBlock(TempBlock);
            }
            SelectedCalendar = null;
        }

        private void RadioRuleBlock_Checked(object sender, RoutedEventArgs e) {
            if (!TempBlock.IsRuleBlock) {
                TempBlock = new RuleBlock(TempBlock);
            }
            SelectedCalendar = null;
        }

        /// <summary>
        /// Handles only a single added string; a rule whose key is not positive stores 0.
        /// </summary>
        private void RuleSelected(object sender, SelectionChangedEventArgs e) {
            if (e.AddedItems.Count != 1) {
                return;
            }
            if (e.AddedItems[0] is string) {
                var dataDictionary = BoardContext.Current.GetDataDictionary(TempBlock.DatabaseName);
                TempBlock.RuleIdx = dataDictionary.RulesList.GetKey(e.AddedItems[0].ToString()) > 0
                                        ? dataDictionary.RulesList.GetKey(e.AddedItems[0].ToString())
                                        : 0;
            }
        }

        /// <summary>
        /// The list is cleared in place, which raises no change of its own, so the block is told to
        /// refresh its three dependent names.
        /// </summary>
        private void ClearTotalBy_Click(object sender, RoutedEventArgs e) {
            TempBlock.TotalByIdxs.Clear();
            TempBlock.NotifyPropertyChanged("TotalBy");
            TempBlock.NotifyPropertyChanged("TotalByIdxs");
            TempBlock.NotifyPropertyChanged("TotalByListString");
        }

        private void ClearDetailBy_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e) {
            TempBlock.DetailBy = null;
        }

        #endregion

        #region REFER Properties

        /// <summary>
        /// Display text for the element chosen for the first reference: null when there is no
        /// block, the reference is unset, or the index is -1. Caching entities are searched in a
        /// locally loaded list, others fetched from the server; DescWidth 0 shows the code, else
        /// the description.
        /// </summary>
        public string ReferElemA {
            get {
                if (TempBlock == null) {
                    return null;
                }

                if (TempBlock.ReferAIsSet && TempBlock.ReferElemAIdx != -1) {
                    if (TempBlock.ReferA.Caching) {
                        var list = new BoardClientLibrary.DataStructures.EntityElementsList(TempBlock.ReferA, TempBlock.DatabaseName, "");
                        foreach (var element in list.Elements) {
                            if (element.Idx == TempBlock.ReferElemAIdx) {
                                return TempBlock.ReferA.CoreEntity.DescWidth == 0 ? element.Code : element.Description;
                            }
                        }
                    }
                    else {
                        var elem = ServiceLocator.BoardServerService.GetElementByIdx(TempBlock.DatabaseName, TempBlock.ReferAIdx,
                                                                                   TempBlock.ReferElemAIdx);
                        if (elem != null) {
                            return TempBlock.ReferA.CoreEntity.DescWidth == 0 ? elem.Code : elem.Description;
                        }
                    }
                    // Fallback when no element matches: index 7 yields "Element 7".
                    return "Element " + TempBlock.ReferElemAIdx;
                }
                return null;
            }
        }

        /// <summary>
        /// Same lookup as ReferElemA, for the second reference.
        /// </summary>
        public string ReferElemB {
            get {
                if (TempBlock == null) {
                    return null;
                }

                if (TempBlock.ReferBIsSet && TempBlock.ReferElemBIdx != -1) {
                    if (TempBlock.ReferB.Caching) {
                        var list = new BoardClientLibrary.DataStructures.EntityElementsList(TempBlock.ReferB, TempBlock.DatabaseName, "");
                        foreach (var element in list.Elements) {
                            if (element.Idx == TempBlock.ReferElemBIdx) {
                                return TempBlock.ReferB.CoreEntity.DescWidth == 0 ? element.Code : element.Description;
                            }
                        }
                    }
                    else {
                        var elem = ServiceLocator.BoardServerService.GetElementByIdx(TempBlock.DatabaseName, TempBlock.ReferBIdx,
                                                                                         TempBlock.ReferElemBIdx);
                        if (elem != null) {
                            return TempBlock.ReferB.CoreEntity.DescWidth == 0 ? elem.Code : elem.Description;
                        }
                    }
                    return "Element " + TempBlock.ReferElemBIdx;
                }
                return null;
            }
        }

        /// <summary>
        /// Same lookup as ReferElemA, for the third reference.
        /// </summary>
        public string ReferElemC {
            get {
                if (TempBlock == null) {
                    return null;
                }

                if (TempBlock.ReferCIsSet && TempBlock.ReferElemCIdx != -1) {
                    if (TempBlock.ReferC.Caching) {
                        var list = new BoardClientLibrary.DataStructures.EntityElementsList(TempBlock.ReferC, TempBlock.DatabaseName, "");
                        foreach (var element in list.Elements) {
                            if (element.Idx == TempBlock.ReferElemCIdx) {
                                return TempBlock.ReferC.CoreEntity.DescWidth == 0 ? element.Code : element.Description;
                            }
                        }
                    }
                    else {
                        var elem = ServiceLocator.BoardServerService.GetElementByIdx(TempBlock.DatabaseName, TempBlock.ReferCIdx,
                                                                                         TempBlock.ReferElemCIdx);
                        if (elem != null) {
                            return TempBlock.ReferC.CoreEntity.DescWidth == 0 ? elem.Code : elem.Description;
                        }
                    }
                    return "Element " + TempBlock.ReferElemCIdx;
                }
                return null;
            }
        }

        /// <summary>
        /// When the user's profile has a selection, resets all selections on the server and uses
        /// the returned filter for this entity as the dialog's starting filter; otherwise the
        /// dialog opens unfiltered.
        /// </summary>
        void OpenReferToDialog(Entity ent, int whichReferTo) {
            FilterParams filter = null;
            if (BoardContext.Current.GetDbSecuritySettings(TempBlock.DatabaseName).HasSelectOnProfile) {
                var result = BoardServerInterface.BoardServerInterface.ResetAllSelection(TempBlock.DatabaseName, null);
                if (result != null &&
                    result.ServerFilters != null &&
                    result.ServerFilters.Selections != null &&
                    result.ServerFilters.Selections.ContainsKey(TempBlock.DatabaseName) &&
                    result.ServerFilters.Selections[TempBlock.DatabaseName] != null) {
                    foreach (var f in result.ServerFilters.Selections[TempBlock.DatabaseName]) {
                        if (f.EntityIdx == ent.Idx) {
                            filter = f;
                            break;
                        }
                    }
                }
            }

            var dlg = new BoardSelectionConfigurator.SelectMembersWindow(ent.Idx, null, filter, TempBlock.DatabaseName, false,
                                                                         true, true, null, false) { HideExclude = true };
            var dlgWindow = new BoardModalWindow(dlg, new[] { dlg.Button_Select, dlg.Button_Cancel });
            // Writes back only when Select closed the dialog and exactly one element is chosen; 0
            // sets A, 1 sets B and any other value sets C.
            dlgWindow.WindowClosed += (sender, e) => {
                if (e.ClickedClosingButton == dlg.Button_Select) {
                    if (dlg.SingleSelectedElement != null) {
                        if (whichReferTo == 0) {
                            TempBlock.ReferElemAIdx = dlg.SingleSelectedElement.Idx;
                            NotifyPropertyChanged("ReferElemA");
                        }
                        else if (whichReferTo == 1) {
                            TempBlock.ReferElemBIdx = dlg.SingleSelectedElement.Idx;
                            NotifyPropertyChanged("ReferElemB");
                        }
                        else {
                            TempBlock.ReferElemCIdx = dlg.SingleSelectedElement.Idx;
                            NotifyPropertyChanged("ReferElemC");
                        }
                    }
                }
            };
            dlgWindow.ShowDialog(false);
        }

        void SetReferA_Click(object sender, RoutedEventArgs e) {
            OpenReferToDialog(TempBlock.ReferA, 0);
        }

        void SetReferB_Click(object sender, RoutedEventArgs e) {
            OpenReferToDialog(TempBlock.ReferB, 1);
        }
        void SetReferC_Click(object sender, RoutedEventArgs e) {
            OpenReferToDialog(TempBlock.ReferC, 2);
        }

        /// <summary>
        /// Clears the reference entity and refreshes its label; the second and third reference
        /// buttons below do the same.
        /// </summary>
        void ClearReferA_Click(object sender, RoutedEventArgs e) {
            TempBlock.ReferA = null;
            NotifyPropertyChanged("ReferElemA");
        }

        void ClearReferB_Click(object sender, RoutedEventArgs e) {
            TempBlock.ReferB = null;
            NotifyPropertyChanged("ReferElemB");
        }
        void ClearReferC_Click(object sender, RoutedEventArgs e) {
            TempBlock.ReferC = null;
            NotifyPropertyChanged("ReferElemC");
        }

        #endregion

        /// <summary>
        /// Clicking the grid laid over a combo box checks the radio button stored in its Tag, if
        /// not already checked, and focuses the grid's first child when that child is a Control.
        /// </summary>
        private void Setup_GridOverCombo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (sender is Grid && ((Grid)sender).Tag is RadioButton) {
                var rb = (RadioButton)((Grid)sender).Tag;
                if (rb.IsChecked == null || rb.IsChecked.Value == false) {
                    rb.IsChecked = true;
                }
                if (((Grid)sender).Children[0] is Control) {
                    ((Grid)sender).Children[0].Focus();
                }
            }
        }

        /// <summary>
        /// Any reference selection change can affect all three labels, so all are refreshed.
        /// </summary>
        private void ReferSelectionChanged(object sender, SelectionChangedEventArgs e) {
            NotifyPropertyChanged("ReferElemA");
            NotifyPropertyChanged("ReferElemB");
            NotifyPropertyChanged("ReferElemC");
        }

        /// <summary>
        /// The CoreLayout of the layout passed to the constructor; several lookups above read
        /// blocks and items from it.
        /// </summary>
        public CoreLayout CurrentLayout
        {
            get { return _currentLayout.CoreLayout; }
        }

        /// <summary>
        /// Built new on every read from TempBlock's alert chain, so raising AlertSource rebuilds
        /// every row; with no block the table is empty.
        /// </summary>
        public ObservableCollection<AlertRowWrapper> AlertSource {
            get {
                var table = new ObservableCollection<AlertRowWrapper>();

                if (TempBlock != null) {
                    var wrapper = TempBlock.FirstAlert;
                    ParseBrushWrapper(wrapper, table);
                }
                return table;
            }
        }

        /// <summary>
        /// Adds the value row, then recurses into the brush that follows it, if any.
        /// </summary>
        private void ParseValueWrapper(ValueWrapper wrapper, ObservableCollection<AlertRowWrapper> table) {
            var row = new AlertRowWrapper(wrapper);
            table.Add(row);
            if (wrapper.BrushWrapper != null) {
                ParseBrushWrapper(wrapper.BrushWrapper, table);
            }
        }

        /// <summary>
        /// Brush and value rows alternate: a chain of brush, value, brush gives three rows in that
        /// order, ending where a link is null.
        /// </summary>
        private void ParseBrushWrapper(BrushWrapper wrapper, ObservableCollection<AlertRowWrapper> table) {
            var row = new AlertRowWrapper(wrapper);
            table.Add(row);
            if (wrapper.ValueWrapper != null) {
                ParseValueWrapper(wrapper.ValueWrapper, table);
            }
        }

        #region Custom Backgrounds

        /// <summary>
        /// Lets the default-background command run anywhere in this control.
        /// </summary>
        public void CanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Always executable; in addition, when the source sits inside a PopupButton tagged with an
        /// alert row, the row's current brush is reported back through UpdatedValue and the
        /// parameter is marked handled.
        /// </summary>
        public void CanExecuteBackground(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;

            var param = e.Parameter as BrushValueCommandParameter;
            if (param != null) {
                var control = e.OriginalSource as FrameworkElement;
                if (control != null) {
                    var popupButton = BoardClientUtils.FindParent(control, typeof(PopupButton)) as PopupButton;
                    if (popupButton != null && popupButton.Tag is AlertRowWrapper) {
                        var cmpParam = (BrushValueCommandParameter)e.Parameter;
                        cmpParam.UpdatedValue = ((AlertRowWrapper)popupButton.Tag).Brush;
                        cmpParam.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Ignores values that are not a Brush and sources outside a PopupButton tagged with an
        /// alert row.
        /// </summary>
        public void ApplyBackgroundCommandExecute(object sender, ExecutedRoutedEventArgs e) {
            var param = e.Parameter as IValueCommandParameter;
            var originalControl = e.OriginalSource as FrameworkElement;
            if (param != null && originalControl != null) {
                var brush = param.Value as Brush;
                if (brush != null) {
                    var popupButton = BoardClientUtils.FindParent(originalControl, typeof(PopupButton)) as PopupButton;
                    if (popupButton != null && popupButton.Tag is AlertRowWrapper) {
                        var wrapper = (AlertRowWrapper)popupButton.Tag;
                        wrapper.Brush = brush;
                    }
                }
            }
        }

        /// <summary>
        /// Resets the tagged alert row's brush to Transparent.
        /// </summary>
        public void ApplyDefaultBackgroundCommandExecute(object sender, ExecutedRoutedEventArgs e) {
            var control = e.OriginalSource as FrameworkElement;
            if (control != null) {
                var popupButton = BoardClientUtils.FindParent(control, typeof(PopupButton)) as PopupButton;
                if (popupButton != null && popupButton.Tag is AlertRowWrapper) {
                    var wrapper = (AlertRowWrapper)popupButton.Tag;
                    wrapper.Brush = Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// Created lazily on first access and shared by all instances of this control.
        /// </summary>
        private static RibbonCommand applyBackground;
        public static RibbonCommand ApplyBackground {
            get {
                return applyBackground ?? (applyBackground =
                                            new RibbonCommand("ApplyBackground", typeof(BlockWindow)));
            }
        }

        private static RibbonCommand applyDefaultBackground;
        public static RibbonCommand ApplyDefaultBackground {
            get {
                return applyDefaultBackground ?? (applyDefaultBackground =
                                           new RibbonCommand("ApplyDefaultBackground", typeof(BlockWindow)));
            }
        }

        #endregion

        /// <summary>
        /// The button's Tag gives the row; its brush wrapper is removed from TempBlock's chain and
        /// the rows are rebuilt.
        /// </summary>
        private void RemoveAlert(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e) {
            var button = sender as FrameworkElement;
            if (button != null) {
                var wrapper = button.Tag as AlertRowWrapper;
                if (wrapper != null) {
                    AlertUtils.RemoveWrapper(TempBlock, wrapper.BrushWrapper);
                    NotifyPropertyChanged("AlertSource");
                }
            }
        }

        /// <summary>
        /// Adds a new wrapper next to the tagged row's brush wrapper, then rebuilds the rows.
        /// </summary>
        private void InsertNewAlert(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e) {
            var button = sender as FrameworkElement;
            if (button != null) {
                var wrapper = button.Tag as AlertRowWrapper;
                if (wrapper != null) {
                    AlertUtils.AddNewWrapper(wrapper.BrushWrapper);
                    NotifyPropertyChanged("AlertSource");
                }
            }
        }

        /// <summary>
        /// Swaps only the first and last brushes, leaving those in between: red, yellow, green
        /// becomes green, yellow, red.
        /// </summary>
        private void ReverseAlertClick(object sender, RoutedEventArgs e) {
            var lastBrushRow = AlertUtils.GetLastBrushWrapper(TempBlock.FirstAlert);
            var temp = lastBrushRow.Brush;
            lastBrushRow.Brush = TempBlock.FirstAlert.Brush;
            TempBlock.FirstAlert.Brush = temp;
                            
            NotifyPropertyChanged("AlertSource");
            e.Handled = true;
        }

        /// <summary>
        /// Refreshes bindings on TempBlock when the cube changes. If the allow-changes box is
        /// disabled, AllowChanges is forced to false; the null check covers the handler running
        /// before that field is assigned. The data-entry lists depend on the cube's structure, so
        /// they are refreshed too.
        /// </summary>
        private void InfoCubeChanged(object sender, SelectionChangedEventArgs e) {
            this.NotifyPropertyChanged("TempBlock");
            if (Setup_CheckBoxAllowChanges != null && !Setup_CheckBoxAllowChanges.IsEnabled)
            {
                this.TempBlock.AllowChanges = false;
            }
            this.NotifyPropertyChanged("DataEntryBasedOnCubes");
            this.NotifyPropertyChanged("DataEntryBasedOnCube");
        }


    }
}
