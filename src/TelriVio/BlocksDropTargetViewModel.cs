/*
 * Backs a drop area that lists a layout's value blocks. Items dragged from a configurator are
 * vetted by CanDrop and turned by Drop into new cube, entity or ranking blocks, a replaced layout,
 * or moves and copies of existing blocks; typed formulas become algorithm blocks. FinalizeBlock
 * fills in the defaults of each new cube, entity, ranking and algorithm block before it joins the
 * layout. The layout from GetLayout is the source of truth: Refresh rebuilds the observable Blocks
 * list from it in Position order. Commands switch between letter and icon views, collapse all
 * blocks or all but one, delete blocks, and add or remove blocks from a chart layout's plotted
 * values.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using GalaSoft.MvvmLight.CommandWpf;
using LayoutAnalysis;
using BoardServerInterface;

namespace TelriVio
{
    public class BlocksDropTargetViewModel : LayoutDropTargetViewModelBase, IDisposable
    {
        /// <summary>
        /// Mirror of the layout's blocks, rebuilt by Refresh in Position order; the self-move in
        /// Drop and DeleteBlock address blocks by Position, so a block's Position is expected to
        /// match its index here.
        /// </summary>
        private readonly ObservableCollection<Block> _blocks = new ObservableCollection<Block>();
        /// <summary>
        /// Formula text being typed; FreezeNewAlgorithm turns it into an algorithm block and then
        /// clears it.
        /// </summary>
        private string _temporaryFormula;
        private RelayCommand<Block> _deleteItemCommand;
        private RelayCommand<Block> _expandCommand;
        private RelayCommand _showLettersCommand;
        private RelayCommand _startingNewFormulaCommand;
        private RelayCommand _hideLettersCommand;
        private RelayCommand<Block> _plotOnChartCheckedCommand;
        private RelayCommand<Block> _plotOnChartUncheckedCommand;
        private RelayCommand<CheckBox> _plotOnChartCommand;
        /// <summary>
        /// Letters start hidden; the show and hide commands always set this and IconsVisibility to
        /// opposite values.
        /// </summary>
        private Visibility _lettersVisibility = Visibility.Collapsed;
        /// <summary>
        /// Left at its default, which for Visibility is Visible, so icons show until
        /// ShowLettersCommand runs.
        /// </summary>
        private Visibility _iconsVisibility;

        #region IDisposable

        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Gets the blocks.
        /// </summary>
        /// <value>The blocks.</value>
        public ObservableCollection<Block> Blocks
        {
            get { return _blocks; }
        }

        /// <summary>
        /// Gets the new algorithm visibility.
        /// </summary>
        /// <value>The new algorithm visibility.</value>
        public Visibility NewFormulaVisibility
        {
            get
            {
                // Visible only once at least one block exists; Refresh raises the change
                // notification for this, so the view updates it only on a refresh.
                if (Blocks != null && Blocks.Count > 0)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets the new algorithm.
        /// </summary>
        /// <value>The new algorithm.</value>
        public string TemporaryFormula
        {
            get
            {
                return _temporaryFormula;
            }
            set
            {
                _temporaryFormula = value;
                RaisePropertyChanged("TemporaryFormula");
            }
        }

        /// <summary>
        /// Gets the delete item command.
        /// </summary>
        /// <value>The delete item command.</value>
        public RelayCommand<Block> DeleteItemCommand
        {
            get
            {
                // Each command is created on first access and cached in its field, so the view
                // binds to the same instance every time.
                return _deleteItemCommand ?? (_deleteItemCommand = new RelayCommand<Block>(DeleteBlock));
            }
        }

        public RelayCommand<Block> ExpandCommand
        {
            get
            {
                // This only collapses every block other than the one passed in; expanding that
                // block is left to the view.
                return _expandCommand ?? (_expandCommand = new RelayCommand<Block>(block => ExpandBlock(block)));
            }
        }

        public RelayCommand ShowLettersCommand
        {
            get
            {
                return _showLettersCommand ?? (_showLettersCommand = new RelayCommand(() =>
                {
                    LettersVisibility = Visibility.Visible;
                    IconsVisibility = Visibility.Collapsed;
                }));
            }
        }

        public RelayCommand StartingNewFormulaCommand
        {
            get
            {
                // Starting a formula switches to the letter view and collapses all blocks.
                return _startingNewFormulaCommand ?? (_startingNewFormulaCommand = new RelayCommand(() =>
                {
                    ShowLettersCommand.Execute(null);
                    CollapseAllBlocks();
                }));
            }
        }

        /// <summary>
        /// Gets the hide letters command.
        /// </summary>
        /// <value>The hide letters command.</value>
        public RelayCommand HideLettersCommand
        {
            get
            {
                return _hideLettersCommand ?? (_hideLettersCommand = new RelayCommand(() =>
                {
                    LettersVisibility = Visibility.Collapsed;
                    IconsVisibility = Visibility.Visible;
                }));
            }
        }

        /// <summary>
        /// Gets the plot on chart checked command.
        /// </summary>
        /// <value>The plot on chart checked command.</value>
        public RelayCommand<Block> PlotOnChartCheckedCommand
        {
            get
            {
                // The checked and unchecked commands add the block to or remove it from the
                // chart's plotted values, and do nothing unless the full layout is a chart layout.
                return _plotOnChartCheckedCommand ?? (_plotOnChartCheckedCommand = new RelayCommand<Block>(PlotOnChartChecked));
            }
        }
        public RelayCommand<Block> PlotOnChartUncheckedCommand
        {
            get
            {
                return _plotOnChartUncheckedCommand ?? (_plotOnChartUncheckedCommand = new RelayCommand<Block>(PlotOnChartUnchecked));
            }
        }
        public RelayCommand<CheckBox> PlotOnChartCommand
        {
            get
            {
                // Execution does nothing; the can-execute check, PlotOnChartCanExecute, is where
                // the CheckBox's IsChecked is synced from the chart layout.
                return _plotOnChartCommand ?? (_plotOnChartCommand = new RelayCommand<CheckBox>(c => { }, c => PlotOnChartCanExecute(c)));
            }
        }

        /// <summary>
        /// Gets or sets the letters visibility.
        /// </summary>
        /// <value>The letters visibility.</value>
        public Visibility LettersVisibility
        {
            get { return _lettersVisibility; }
            set
            {
                _lettersVisibility = value;
                RaisePropertyChanged("LettersVisibility");
            }
        }


        /// <summary>
        /// Gets or sets the icons visibility.
        /// </summary>
        /// <value>The icons visibility.</value>
        public Visibility IconsVisibility
        {
            get { return _iconsVisibility; }
            set
            {
                _iconsVisibility = value;
                RaisePropertyChanged("IconsVisibility");
            }
        }

        public Visibility DataviewOptionsVisibility
        {
            get
            {
                // Option panels are chosen by owner type: each of these four properties is Visible
                // only when OwnerControl implements the matching interface.
                return OwnerControl != null && OwnerControl is IBoardDataViewControl ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ChartOptionsVisibility
        {
            get
            {
                return OwnerControl != null && OwnerControl is IBoardChartControl ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility BubbleChartOptionsVisibility
        {
            get
            {
                return OwnerControl != null && OwnerControl is IBoardBubbleChartControl ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility CockpitOptionsVisibility
        {
            get
            {
                return OwnerControl != null && OwnerControl is IBoardCockpitControl ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        protected override bool CanDropToSelf
        {
            get
            {
                // Allows drops coming from this same list, which Drop handles as a reorder.
                return true;
            }
        }

        protected override bool CanDrop(ReportConfiguratorItem droppedItem)
        {
            // Rules run in order: null items and entity or cube items with an Idx below 1 are
            // refused before any database check.
            if (droppedItem == null)
                return false;
            if (droppedItem is EntityReportConfiguratorItem && ((EntityReportConfiguratorItem)droppedItem).Idx < 1)
                return false;
            if (droppedItem is CubeReportConfiguratorItem && ((CubeReportConfiguratorItem)droppedItem).Idx < 1)
                return false;
            var layout = GetLayout();
            // An entity item is refused when there is no layout or the layout has neither column
            // nor row entities.
            if (droppedItem is EntityReportConfiguratorItem && (layout == null || (layout.ByColIdx.Count == 0 && layout.ByRowIdx.Count == 0)))
                return false;
            // With no layout or no database name, the database-matching checks below are skipped
            // and the item is accepted.
            if (layout == null || String.IsNullOrWhiteSpace(layout.DatabaseName))
                return true;
            // Block, entity, cube and entity-member items must carry a non-blank database name
            // equal to the layout's.
            if (droppedItem is BlockReportConfiguratorItem
                && (String.IsNullOrWhiteSpace(((BlockReportConfiguratorItem)droppedItem).DbName)
                    || ((BlockReportConfiguratorItem)droppedItem).DbName != layout.DatabaseName))
                return false;
            if (droppedItem is EntityReportConfiguratorItem
                && (String.IsNullOrWhiteSpace(((EntityReportConfiguratorItem)droppedItem).DbName)
                    || ((EntityReportConfiguratorItem)droppedItem).DbName != layout.DatabaseName))
                return false;
            if (droppedItem is CubeReportConfiguratorItem
                && (String.IsNullOrWhiteSpace(((CubeReportConfiguratorItem)droppedItem).DbName)
                    || ((CubeReportConfiguratorItem)droppedItem).DbName != layout.DatabaseName))
                return false;
            if (droppedItem is EntityMemberReportConfiguratorItem
                && (String.IsNullOrWhiteSpace(((EntityMemberReportConfiguratorItem)droppedItem).DbName)
                    || ((EntityMemberReportConfiguratorItem)droppedItem).DbName != layout.DatabaseName))
                return false;
            if (droppedItem is CubeReportConfiguratorItem)
            {
                // A cube is accepted only if LayoutAnalysis lists it, matched by Idx, among the
                // cubes usable with this layout.
                var cubes = LayoutAnalysis.LayoutAnalysis.GetLayoutCubes(BoardContext.Current.GetDataDictionary(layout.DatabaseName), layout);
                return cubes.Exists((c => c.Idx == ((CubeReportConfiguratorItem)droppedItem).Idx));
            }
            return true;
        }

        protected override void Drop(ReportConfiguratorItem droppedItem, int position, bool isSelf)
        {
            var layout = GetLayout();
            // Only the cube branch returns early when there is no layout.
            if (droppedItem is CubeReportConfiguratorItem)
            {
                if (layout == null)
                    return;
                var cubeIdx = ((CubeReportConfiguratorItem)droppedItem).Idx;
                var cube = GetDataDictionary().GetCube(cubeIdx);
                // Cube blocks aggregate everything and show a row total; FinalizeBlock then sets
                // position, ID and defaults before the block joins the layout.
                var infoBlock = (new InfocubeBlock()
                {
                    Cube = cube,
                    TotalMode = TotalModeEnum.AggregateAll,
                    RowTotal = true
                });
                FinalizeBlock(infoBlock);
                layout.AddBlock(infoBlock);
            }
            else if (droppedItem is EntityReportConfiguratorItem)
            {
                var entityIdx = ((EntityReportConfiguratorItem)droppedItem).Idx;
                // Entity blocks aggregate by rows and show no row total.
                var entityBlock = (new EntityBlock() { EntityIdx = entityIdx, TotalMode = TotalModeEnum.AggregateByRows, RowTotal = false });
                FinalizeBlock(entityBlock);
                layout.AddBlock(entityBlock);
            }
            else if (droppedItem is RankingFunctionReportConfiguratorItem)
            {
                // The item's Function value is cast straight to RankingFunctionsEnum, so both must
                // use the same numbering; ranking totals are recalculated.
                var rankingBlock = (new RankingBlock() { RankingFunction = (RankingFunctionsEnum)((RankingFunctionReportConfiguratorItem)droppedItem).Function, TotalMode = TotalModeEnum.Recalculate, RowTotal = false });
                FinalizeBlock(rankingBlock);
                layout.AddBlock(rankingBlock);
            }
            else if (droppedItem is EntityMemberReportConfiguratorItem)
            {
                var item = (EntityMemberReportConfiguratorItem)droppedItem;
                // Dropping an entity member replaces the whole layout: filters and a layout for
                // that entity are fetched from the server, the current blocks and row and column
                // entities are cleared and replaced, and the title is copied.
                var filters = BoardServerInterface.BoardServerInterface.CrawlerGetSelect(item.DbName, item.EntityIdx, item.MemberIdx);
                var layoutTemp = BoardServerInterface.BoardServerInterface.CrawlerGetLayout(item.DbName, item.EntityIdx);
                layout.Blocks.Clear();
                layout.ByColIdx.Clear();
                layout.ByRowIdx.Clear();
                layout.ByColIdx.AddRange(layoutTemp.ByColIdx);
                layout.ByRowIdx.AddRange(layoutTemp.ByRowIdx);
                foreach (var blocks in layoutTemp.Blocks)
                    layout.AddBlock(blocks.Value);
                // The fetched filters are merged into the owning screen's filters only when a
                // capsule is open and contains that screen; its active count selection and pages
                // are then cleared.
                if (BoardContext.Current.CurrentCapsule != null && BoardContext.Current.CurrentCapsule.Screens.ContainsKey(((IBoardToolboxControl)OwnerControl).OwnerScreen))
                {
                    var f = BoardContext.Current.CurrentCapsule.Screens[((IBoardToolboxControl)OwnerControl).OwnerScreen].Filters;
                    ClientFilters.MergeFilters(f, filters, item.DbName, false);
                    f.ActiveCountSelection.Clear();
                    f.ActiveCountPages.Clear();
                }
                layout.Title = layoutTemp.Title;
            }
            else if (droppedItem is BlockReportConfiguratorItem)
            {
                var block = (Block)((BlockReportConfiguratorItem)droppedItem).Block;
                // A self drop reorders both the layout and the Blocks list in place, without a
                // Refresh.
                if (isSelf)
                {
                    layout.MoveBlock(block, block.Position, position);
                    Blocks.RemoveAt(block.Position);
                    Blocks.Insert(position, block);
                }
                else
                {
                   // Blocks from another list are copied only when they belong to the same
                   // database; the clone gets a fresh ID so it is distinct from the source block.
                   if(block.DatabaseName == layout.DatabaseName)
                   { 
                    block = block.Clone();
                    block.ID = Guid.NewGuid();
                    layout.AddBlock(block);
                   }
                }
            }
        }

        /// <summary>
        /// Looks up the data dictionary for the current layout's database; a layout must be
        /// present, since its DatabaseName is read directly.
        /// </summary>
        private DataDictionary GetDataDictionary()
        {
            var layout = GetLayout();
            var dbName = layout.DatabaseName;
            var dictionary = BoardContext.Current.GetDataDictionary(dbName);
            return dictionary;
        }

        /// <summary>
        /// Builds a block only from non-blank text, then clears the formula so the same text is not
        /// added twice.
        /// </summary>
        public void FreezeNewAlgorithm()
        {
            if (!string.IsNullOrWhiteSpace(TemporaryFormula))
            {
                CreateAlgorithmBlock(TemporaryFormula);
                TemporaryFormula = string.Empty;
            }
        }

        /// <summary>
        /// Adds the block without the layout's own notification, then signals the edit with
        /// LayoutEdited and rebuilds the list with Refresh.
        /// </summary>
        private void CreateAlgorithmBlock(string formula)
        {
            var layout = GetLayout();
            var block = (new AlgorithmBlock() { Algorithm = formula, TotalMode = TotalModeEnum.Recalculate, RowTotal = true });
            FinalizeBlock(block);
            layout.AddBlockNoNotify(block);
            LayoutEdited();
            Refresh();
        }

        /// <summary>
        /// Gives a new block its defaults: a new GUID, the layout's database, factor 1, zeros
        /// hidden, every refer index -1, and empty totals and suggested values.
        /// </summary>
        private void FinalizeBlock(Block block)
        {
            var layout = GetLayout();
            // Position is the block count before adding, so the block goes last; with 3 blocks it
            // gets 3. FinalizeBlock must therefore run before AddBlock.
            block.Position = layout.Blocks.Count;
            block.ID = Guid.NewGuid();
            block.DatabaseName = layout.DatabaseName;
            block.Factor = 1;
            block.HideZeros = true;
            block.ReferAIdx = -1;
            block.ReferBIdx = -1;
            block.ReferCIdx = -1;
            block.ReferElemAIdx = -1;
            block.ReferElemBIdx = -1;
            block.ReferElemCIdx = -1;
            block.TotalByIdxs = new System.Collections.Generic.List<int>();
            block.SuggestedValues = new SuggestedValues();
        }

        private void DeleteBlock(Block block)
        {
            var layout = GetLayout();
            if (block != null && layout != null)
            {
                // Removes by the block's Position, then marks the layout edited and reloads the
                // list.
                layout.RemoveBlock(block.Position, true);
                LayoutEdited();
                Refresh();
            }
        }

        private void ExpandBlock(Block block)
        {
            if (Blocks != null)
            {
                foreach (Block b in Blocks)
                {
                    if (b != block)
                        b.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Used when starting a new formula so that no block stays expanded.
        /// </summary>
        private void CollapseAllBlocks()
        {
            if (Blocks != null)
            {
                foreach (Block b in Blocks)
                {
                    b.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public override void Refresh()
        {
            // Clearing first means the list ends up empty when there is no layout.
            Blocks.Clear();
            var layout = GetLayout();
            if (layout == null)
                return;
            var blocks = layout.Blocks.Values;
            // Sorting by Position gives the display order of the layout's blocks.
            foreach (Block block in blocks.OrderBy(b => b.Position))
            {
                Blocks.Add(block);
            }
            RaisePropertyChanged("NewFormulaVisibility");
        }

        protected override void OnOwnerChanged()
        {
            // The owner's type decides which option panels show, so their visibilities are
            // re-announced after the base handling.
            base.OnOwnerChanged();
            RaisePropertyChanged("DataviewOptionsVisibility");
            RaisePropertyChanged("ChartOptionsVisibility");
            RaisePropertyChanged("BubbleChartOptionsVisibility");
        }

        protected override void StartDrag(System.Windows.FrameworkElement source)
        {
            var layout = GetLayout();
            if (layout == null || source == null)
                return;
            // Dragging starts only from elements whose DataContext is a Block.
            var block = source.DataContext as Block;
            if (block == null)
                return;
            // The block is wrapped with the layout's database name, which CanDrop on a target
            // compares against its own layout.
            var reportConfiguratorItem = new BlockReportConfiguratorItem() { DbName = layout.DatabaseName, Block = block };
            StartDrag(reportConfiguratorItem, source, MyId);
        }

        /// <summary>
        /// Returns true if the argument CheckBox is to be Checked and the block referenced is to be plotted
        /// meaning the block ID is present in the NewChartLayout.ValueBlocsIds
        /// </summary>
        /// <param name="checkBox"></param>
        /// <returns></returns>
        bool PlotOnChartCanExecute(CheckBox checkBox)
        {
            // Null or non-block checkboxes are left alone; otherwise IsChecked is synced to
            // whether the block is plotted. Returns true in every case, so the command is never
            // disabled.
            if (checkBox == null) return true;
            Block block = (checkBox.DataContext as Block);
            if (block == null) return true;
            checkBox.IsChecked = IsBlockToBePlotted(block);
            return true;
        }

        void PlotOnChartChecked(Block b)
        {
            // Only a NewChartLayout holds plotted value blocks; with any other layout type, or a
            // null block, nothing changes.
            NewChartLayout chartLayout = GetFullLayout() as NewChartLayout;
            if (chartLayout == null || b == null) return;
            chartLayout.AddValueBlock(b);
        }

        void PlotOnChartUnchecked(Block b)
        {
            NewChartLayout chartLayout = GetFullLayout() as NewChartLayout;
            if (chartLayout == null || b == null) return;
            chartLayout.RemoveValueBlock(b);
        }

        bool IsBlockToBePlotted(Block block)
        {
            NewChartLayout chartLayout = GetFullLayout() as NewChartLayout;
            // A block counts as plotted when its ID is in the chart layout's ValueBlocksIds; the
            // result is false for non-chart layouts or a null block.
            return chartLayout != null && block != null && (chartLayout.ValueBlocksIds.Contains(block.ID));
        }
    }
}
