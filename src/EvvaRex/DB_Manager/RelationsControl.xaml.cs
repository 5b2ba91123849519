/*
 * A WPF control that shows the relations between the entities of the current database and lets the
 * user edit them in two ways. Clicking a grid cell opens a modal editor for the element-level
 * relations of a row entity (less) and a column entity (more). The result is usually buffered in
 * pendingRelationsChanges next to the server snapshot kept in originalRelations. Save then sends
 * only the positions that differ. In the graph view, a ribbon button starts a dashed line that
 * follows the mouse, and clicking a target popup button redefines the child's aggregate list on a
 * background worker. Scans, fixes, normalization and graph edits first call MustSave, so they run
 * only when no buffered edits remain.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using EvvaRex.DB_Manager.Relations;
using EvvaRex;
using BoardClientLibrary;
using BoardBaseClasses;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardSharedStructures;
using BoardServerInterface;
using BoardSilverlightSharedStructures;
using HierarchicalGraph;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls.Commands;
using System.Windows.Shapes;
using BoardSelectionConfigurator;
using Button = System.Windows.Controls.Button;
using Slider = System.Windows.Controls.Slider;

namespace EvvaRex.DB_Manager {
    /// <summary>
    /// Interaction logic for RelationsControl.xaml
    /// </summary>
    public partial class RelationsControl : AbstractDBManagerControlWithDBComboBox
    {
        #region Variables

        /// <summary>
        /// Fixed at construction. It is passed to RelationsDataSource and the relation dialogs, and
        /// while it is true the Normalize button stays disabled.
        /// </summary>
        private bool _isTemporal;
        private RelationsDataSource _rds;
        private RelationsAccessModeEnum _relationsAccessMode;
        /// <summary>
        /// Holds the pairs returned by the last scan; the ResidualRelations getter creates it
        /// lazily.
        /// </summary>
        private List<TypedPair<Int32, Int32>> _residualRelations;

        /// <summary>
        /// Kept in step with ClientSettings.AutoExpandEntities by the expand and collapse handlers.
        /// </summary>
        private bool m_IsGraphTreeExpanded;

        private HierarchicalGraphDirection m_graphDirection;

        private Button _quitButton;

        /// <summary>
        /// Records which graph operation a click on a target popup button will complete.
        /// </summary>
        private enum ActionType : byte
        {
            CreateRelation = 0,
            DeleteRelation,
        }

        private ActionType m_CurrentAction;
        /// <summary>
        /// Ribbon button that started a pending graph operation; its Tag holds the child entity,
        /// and a non-null value means a line drag is in progress.
        /// </summary>
        private ActiproSoftware.Windows.Controls.Ribbon.Controls.Button m_CurrentButton;

        /// <summary>
        /// Dashed line on drawingCanvas from the source popup button to the pointer; it is null
        /// whenever no drag is active.
        /// </summary>
        private Line line;
        private double initialZoom;
        /// <summary>
        /// Border that carries the drop shadow during a drag; StopFollowingMouse clears its effect
        /// and resets it to null.
        /// </summary>
        private Border currentButtonBorder;
        #endregion

        #region Properties
        /// <summary>
        /// True only for a non-temporal control with a database selected; UpdateWindow raises its
        /// change notification once a database is set.
        /// </summary>
        public bool IsNormalizeButtonEnabled
        {
            get
            {
                return !_isTemporal && IsCurrentDatabaseSet;
            }
        }

        public bool IsTemporal
        {
            get
            {
                return _isTemporal;
            }
            set
            {
                _isTemporal = value;
                NotifyPropertyChanged("IsTemporal");
            }
        }

        /// <summary>
        /// The getter never returns null, because a missing list is replaced by an empty one, so
        /// bindings always get a collection. Scans replace the whole list through the private
        /// setter.
        /// </summary>
        public List<TypedPair<int, int>> ResidualRelations
        {
            get
            {
                if (_residualRelations == null)
                {
                    _residualRelations = new List<TypedPair<Int32, Int32>>();
                }

                return _residualRelations;
            }
            private set
            {
                _residualRelations = value;
                NotifyPropertyChanged("ResidualRelations");
            }
        }

        /// <summary>
        /// The DataSource to be used for generating the relations tables and 
        /// mapping the entities into left-columns and header-rows.
        /// </summary>
        public RelationsDataSource DataSource
        {
            get
            {
                return _rds;
            }
            // Setting the value also scrolls the first ListViewWithoutSelection found under this
            // control back to its first item, and only that first list is touched.
            private set
            {
                _rds = value;
                NotifyPropertyChanged("DataSource");
                //Following lines of code ensure that when update is called, the first element of the ListView of Less Entities 
                //is made visible so that is not always necessary to scroll back to the top position because the result ListView
                //keeps scrolling position and gives the user the impression of the visualization of a different List than the
                //one that he is working with.
                List<DependencyObject> list = BoardClientUtils.FindControl(this, typeof(ListViewWithoutSelection));
                if (list.Count > 0)
                {
                    ListViewWithoutSelection lvEntities = (ListViewWithoutSelection)list[0];
                    //For time efficiency at the start of the application, we use lvEntities.Items.Count instead of
                    //lvEntities.HasItems because the first is much faster.
                    if (lvEntities.Items.Count > 0)
                    {
                        lvEntities.ScrollIntoView(lvEntities.Items[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Has no change notification. Cell clicks read it to choose the Analytic, Residual or
        /// Summarized editor; any other value opens the default-member picker.
        /// </summary>
        public RelationsAccessModeEnum RelationsAccessMode
        {
            get
            {
                return _relationsAccessMode;
            }
            set
            {
                _relationsAccessMode = value;
            }
        }

        #endregion

        // Relations are given as a sort of "matrix" representation.
        // Indexes are stored in the hash table: less -> more -> int[]
        // Being:
        //   "less" = SourceEntity whose (aggregate) relationships shall be defined.
        //   "more" = The attributes of "less" that the user is defining relations to.
        public SortedDictionary<int, SortedDictionary<int, int[]>> pendingRelationsChanges
       = new SortedDictionary<Int32, SortedDictionary<Int32, int[]>>();
        /// <summary>
        /// Server arrays as first read by GetElementsRelations, keyed like pendingRelationsChanges.
        /// The arrays are stored as received, while pending entries are clones, so Save can diff
        /// the two.
        /// </summary>
        public SortedDictionary<int, SortedDictionary<int, int[]>> originalRelations
       = new SortedDictionary<Int32, SortedDictionary<Int32, int[]>>();

        /// <summary>
        /// _isTemporal is assigned before InitializeComponent so the XAML bindings already see the
        /// mode, and DataContext is the control itself so XAML binds to these properties. When
        /// auto-expand is stored, the expand handler is called with null arguments to apply it at
        /// startup.
        /// </summary>
        public RelationsControl(bool isTemporal)
            : base()
        {
            _isTemporal = isTemporal;
            InitializeComponent();
            DataContext = this;
            if (ClientSettings.Default.AutoExpandEntities)
            {
                ButtonExpandGraph_Click(null, null);
            }
        }

        /// <summary>
        /// Defaults to the temporal mode.
        /// </summary>
        public RelationsControl()
            : this(true)
        {
        }

        #region Public Methods

        /// <summary>
        /// Determines if there is need for saving new data.
        /// </summary>
        /// <returns>True if unsaved changes exists, false otherwise.</returns>
        public override bool SaveIsNeeded()
        {
            // With no buffered dictionary the answer is false at once.
            if(pendingRelationsChanges == null || pendingRelationsChanges.Count == 0)
            {
                return false;
            }
            // The loop returns true at the first less key whose inner dictionary is non-null, so
            // any recorded cell edit counts as unsaved.
            foreach(int less in pendingRelationsChanges.Keys)
            {
                if(pendingRelationsChanges[less] != null &&
                    pendingRelationsChanges.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Nothing is sent when nothing is pending, and true is still returned.
        /// </summary>
        public override bool Save()
        {
            if(!SaveIsNeeded())
            {
                return true;
            }
            // Each buffered less/more pair is diffed against its snapshot and written
            // synchronously. Pairs whose arrays match send nothing. For example, original [3,0,7]
            // and pending [3,5,7] send {1:5}.
            foreach (int lessEntityIdx in pendingRelationsChanges.Keys)
            {
                if (pendingRelationsChanges[lessEntityIdx] != null)
                {
                    foreach (int moreEntityIdx in pendingRelationsChanges[lessEntityIdx].Keys)
                    {
                        GenericSerializableHashtable<int, int> changedRelations =
                            GetChangedRelations(lessEntityIdx, moreEntityIdx);
                        if (changedRelations != null && changedRelations.Count > 0)
                        {
                            BoardServerInterface.BoardServerInterface.RelationElementsSetIdx(
                                CurrentDatabase, lessEntityIdx, moreEntityIdx, changedRelations);
                        }
                    }
                }
            }
            // Both maps are replaced once every pair is sent, so the next GetElementsRelations
            // reads fresh arrays from the server and takes a new snapshot.
            pendingRelationsChanges =
                new SortedDictionary<int, SortedDictionary<int, int[]>>();
            originalRelations =
                new SortedDictionary<int, SortedDictionary<int, int[]>>();
            return true;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Rebuilds the grid from the current DataDictionary and drops all buffered edits and
        /// snapshots. Any exception disables the GUI instead of propagating.
        /// </summary>
        protected override void UpdateWindow(OperationCallback OnAfterUpdateDelegate)
        {
            try
            {
                if(IsCurrentDatabaseSet)
                {
                    NotifyPropertyChanged("IsNormalizeButtonEnabled");
                }
                // Assigning DataSource already raises its notification and scrolls the list to the
                // top; the next line raises the notification a second time.
                DataSource = new RelationsDataSource(this.DataDictionary, _isTemporal);
                NotifyPropertyChanged("DataSource");
                // The maps are reset before base.UpdateWindow runs, so nothing from the previous
                // database survives.
                pendingRelationsChanges =
                new SortedDictionary<int, SortedDictionary<int, int[]>>();
                originalRelations =
                    new SortedDictionary<int, SortedDictionary<int, int[]>>();
                base.UpdateWindow(OnAfterUpdateDelegate);

                EnableGUI();
            }
            catch (Exception)
            {
                DisableGUI();
            }
        }

        /// <summary>
        /// Drops the data source after an error, so the grid has nothing to show.
        /// </summary>
        protected override void CleanUpOnError()
        {
            base.CleanUpOnError();
            DataSource = null;
        }

        /// <summary>
        /// Besides the base controls, disables the scan, fix and normalize buttons, both views and
        /// the access mode selector; EnableGUI mirrors this list.
        /// </summary>
        protected override void DisableGUI()
        {
            base.DisableGUI();

            _scanBottomUp_Button.IsEnabled = false;
            _scanTopDown_Button.IsEnabled = false;
            _fixRelations_Button.IsEnabled = false;
            _normalizeButton.IsEnabled = false;
            _relationsListView.IsEnabled = false;
            GraphicalTreeview.IsEnabled = false;
            RelationsAccessModeComboBox.IsEnabled = false;
        }

        protected override void EnableGUI()
        {
            base.EnableGUI();

            _scanBottomUp_Button.IsEnabled = true;
            _scanTopDown_Button.IsEnabled = true;
            _fixRelations_Button.IsEnabled = true;
            _normalizeButton.IsEnabled = true;
            _relationsListView.IsEnabled = true;
            GraphicalTreeview.IsEnabled = true;
            RelationsAccessModeComboBox.IsEnabled = true;
        }

        #endregion

        /// <summary>
        /// Found by name in the main window; it is null when missing or when the lookup throws.
        /// StartFollowingMouse and the scroll handler read its Value directly.
        /// </summary>
        public Slider ZoomSlider
        {
            get
            {
                try
                {
                    return BoardContext.Current.MainWindow.FindName("scaleSlider") as Slider;
                }
                catch
                {
                    return null;
                }
            }
        }


        public HierarchicalGraphDirection GraphDirection
        {
            get
            {
                return m_graphDirection;
            }
            set
            {
                m_graphDirection = value;
                NotifyPropertyChanged("GraphDirection");
            }
        }

        /// <summary>
        /// A new two-item list on each read, offering left-to-right and bottom-up layouts.
        /// </summary>
        public List<HierarchicalGraphDirection> Directions
        {
            get
            {
                return new List<HierarchicalGraphDirection>() { HierarchicalGraphDirection.LeftToRight, HierarchicalGraphDirection.BottomUp };
            }
        }


        public bool IsGraphTreeExpanded
        {
            get
            {
                return m_IsGraphTreeExpanded;
            }
            set
            {
                m_IsGraphTreeExpanded = value;
                NotifyPropertyChanged("IsGraphTreeExpanded");
            }
        }


        private void GraphicalTreeview_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Clears any selection at once, so clicking tree items never leaves them selected.
            TreeViewUtils.UnselectItems((TreeView)sender);
        }

        private void ButtonExpandGraph_Click(object sender, RoutedEventArgs e)
        {
            // Refreshing regenerates the item containers so the new expansion state applies.
            // Storing the flag in ClientSettings makes the choice persist for later instances.
            GraphicalTreeview.Items.Refresh();
            ClientSettings.Default.AutoExpandEntities = true;
            IsGraphTreeExpanded = true;
        }

        private void ButtonCollapseGraph_Click(object sender, RoutedEventArgs e)
        {
            GraphicalTreeview.Items.Refresh();
            ClientSettings.Default.AutoExpandEntities = false;
            IsGraphTreeExpanded = false;
        }

        /// <summary>
        /// Opens DefineRelationsControl for the row entity. MustSave returning true means buffered
        /// edits remain, so the dialog is not shown.
        /// </summary>
        private void RelationsRowHeaderControl_Click(object sender, RoutedEventArgs e)
        {
            if ((sender is FrameworkElement) && ((((FrameworkElement)sender).DataContext) is Entity))
            {
                Entity lessEntity = (Entity)((FrameworkElement)sender).DataContext;
                if (lessEntity != null)
                {
                    if(MustSave())
                    {
                        return;
                    }
                    DefineRelationsControl drc = new DefineRelationsControl(this, lessEntity, _isTemporal);
                    BoardModalWindow window = new BoardModalWindow(drc, drc.GetClosingButtons());
                    window.Title = lessEntity.Extended;
                    window.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Only RelationsCellControl senders are handled. The grid stays disabled while a dialog is
        /// open, and the finally block re-enables it even if a dialog or server call throws.
        /// </summary>
        private void RelationsCellControl_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            if (!(sender is RelationsCellControl))
            {
                return;
            }

            RelationsGrid.IsEnabled = false;
            try
            {
            RelationsCellControl temp = (RelationsCellControl)sender;

            // The less entity is the row header of the clicked row and the more entity is the
            // cell's own data.
            Entity lessEntity = temp.VirtualizedCell.ItemsSource.GetRowHeader(temp.VirtualizedCell.Row);
            Entity moreEntity = temp.VirtualizedCell.Data;

            if (lessEntity != null && moreEntity != null)
            {
                // Goes through GetElementsRelations, so reopening a cell shows its earlier unsaved
                // edit instead of the server value.
                int[] relations = GetElementsRelations(lessEntity, moreEntity);

                if (RelationsAccessMode == RelationsAccessModeEnum.Analytic)
                {
                    DB_Manager.Relations.ElementToElementRelationshipsControl evec =
                   new DB_Manager.Relations.ElementToElementRelationshipsControl
                   (this, lessEntity, moreEntity, false, this.CurrentDatabase, relations);
                    BoardModalWindow window = new BoardModalWindow(evec, evec.GetClosingButtons());
                    window.Title = Localize.Me("Analytical Relationships");
                    window.ShowDialog();
                    if (evec.Result)
                    {
                        //[CACHING]
                        if (!lessEntity.Caching || !moreEntity.Caching)
                        {
                            // When either entity is not cached, the diff between the shown array
                            // and the dialog result is written at once and nothing is buffered.
                            // Only when both are cached is the change kept for Save.
                            BoardServerInterface.BoardServerInterface.RelationElementsSetIdx(
                                this.CurrentDatabase, lessEntity.Idx, moreEntity.Idx, 
                                GetChangedRelations(relations, evec.CurrentRelations));
                        }
                        else
                        {
                            AddElementsRelationsChange(lessEntity, moreEntity, evec.CurrentRelations);
                        }
						//[CACHING]
                    }
                }
                else if (RelationsAccessMode == RelationsAccessModeEnum.Residual)
                {
                    // Residual mode passes true where analytic mode passes false, and its result
                    // is always buffered.
                    DB_Manager.Relations.ElementToElementRelationshipsControl evec =
                   new DB_Manager.Relations.ElementToElementRelationshipsControl
                   (this, lessEntity, moreEntity, true, this.CurrentDatabase, relations);
                    BoardModalWindow window = new BoardModalWindow(evec, evec.GetClosingButtons());
                    window.Title = Localize.Me("Residual Relationships");
                    window.ShowDialog();
                    if (evec.Result)
                    {
                        AddElementsRelationsChange(lessEntity, moreEntity, evec.CurrentRelations);
                    }
                }
                else if (RelationsAccessMode == RelationsAccessModeEnum.Summarized)
                {
                    DB_Manager.Relations.SummarizedRelationshipsControl src =
                        new DB_Manager.Relations.SummarizedRelationshipsControl
                        (this, lessEntity, moreEntity, this.CurrentDatabase, relations, false);
                    BoardModalWindow window = new BoardModalWindow(src,
                        src.GetClosingButtons());
                    window.Title = Localize.Me("Summarized Relationships");
                    window.ShowDialog();
                    if (src.Result)
                    {
                        AddElementsRelationsChange(lessEntity, moreEntity, src.CurrentRelations);
                    }
                }
                else
                {
                    // Default mode opens a member picker for the more entity. The chosen element
                    // fills every slot that holds 0.
                    SelectMembersWindow smw = new SelectMembersWindow(
                        moreEntity.Idx,
                        null,
                        null,
                        CurrentDatabase,
                        false,
                        true,
                        true,
                        null);
                    smw.CloseOnSingleClick = true;
                    smw.SelectButtonLabel = Localize.Me("OK");
                    BoardModalWindow window = new BoardModalWindow(smw, smw.ClosingButtons);
                    window.Title = Localize.Me("Default Relationships for ") + lessEntity.Description;
                    window.ShowDialog();
                    // The change applies only when Select closed the picker and an element with a
                    // positive Idx was chosen.
                    if (smw.ExitButton == smw.Button_Select &&
                       smw.SingleSelectedElement != null &&
                        smw.SingleSelectedElement.Idx > 0)
                    {
                        // The array is cloned because it may be the stored snapshot or pending
                        // entry, which must not change in place. For example, [0,4,0] with default
                        // 9 gives [9,4,9] and cellsModified 2; an array without zeros records
                        // nothing.
                        int[] newRelations = (int[])relations.Clone();
                        int defaultIdx = smw.SingleSelectedElement.Idx;
                        int cellsModified = 0;
                        for (int i = 0; i < newRelations.Length; i++)
                        {
                            if (newRelations[i] == 0)
                            {
                                newRelations[i] = defaultIdx;
                                cellsModified++;
                            }
                        }
                        if (cellsModified > 0)
                        {
                            AddElementsRelationsChange(lessEntity, moreEntity, newRelations);
                        }
                    }
                }
            }
            }
            finally
            {
                RelationsGrid.IsEnabled = true;
            }
        }

        #region Relações

        /// <summary>
        /// A buffered edit wins over the server. Otherwise the array is fetched and recorded as the
        /// pair's snapshot, so each server fetch overwrites the earlier snapshot for that pair.
        /// </summary>
        public int[] GetElementsRelations(Entity less, Entity more)
        {
            if(pendingRelationsChanges.ContainsKey(less.Idx) &&
                pendingRelationsChanges[less.Idx].ContainsKey(more.Idx))
            {
                return pendingRelationsChanges[less.Idx][more.Idx];
            }
            int[] relations = BoardServerInterface.BoardServerInterface.RelationElementsGetIdx(
                            this.CurrentDatabase, less.Idx, more.Idx);
            if (originalRelations == null)
            {
                throw new BoardClientException(Localize.Me("Internal error: the server returned an invalid answer (empty relations)."),
                                            ExceptionTypeEnum.ErrorWarning
                    );
            }
            AddOriginalRelations(less, more, relations);

            return relations;
        }

        /// <summary>
        /// Replaces any earlier edit for the pair. A clone is stored, so later changes to the
        /// dialog's array do not alter the buffer.
        /// </summary>
        public void AddElementsRelationsChange(Entity less, Entity more, int[] updatedRelations)
        {
            if (!pendingRelationsChanges.ContainsKey(less.Idx))
            {
                pendingRelationsChanges.Add(less.Idx, new SortedDictionary<int, int[]>());
            }
            if (pendingRelationsChanges[less.Idx].ContainsKey(more.Idx))
            {
                pendingRelationsChanges[less.Idx].Remove(more.Idx);
            }
            pendingRelationsChanges[less.Idx].Add(more.Idx, (int[])updatedRelations.Clone());
        }

        /// <summary>
        /// Replaces any snapshot for the pair and stores the array reference itself, not a copy.
        /// </summary>
        public void AddOriginalRelations(Entity less, Entity more, int[] relations)
        {
            if (!originalRelations.ContainsKey(less.Idx))
            {
                originalRelations.Add(less.Idx, new SortedDictionary<int, int[]>());
            }
            if (originalRelations[less.Idx].ContainsKey(more.Idx))
            {
                originalRelations[less.Idx].Remove(more.Idx);
            }
            originalRelations[less.Idx].Add(more.Idx, relations);
        }

        /// <summary>
        /// Returns the hash of idx -> relations representing the
        /// pending changes to the original relations of (less, more).
        /// </summary>
        /// <param name="less"></param>
        /// <param name="more"></param>
        /// <returns></returns>
        private GenericSerializableHashtable<int,int> GetChangedRelations(
            int less, int more)
        {
            // Returns null when the pair has no pending array or that array is empty, and Save
            // then skips the pair.
            if (!pendingRelationsChanges.ContainsKey(less) ||
                !pendingRelationsChanges[less].ContainsKey(more) ||
                pendingRelationsChanges[less][more] == null ||
                pendingRelationsChanges[less][more].Length == 0)
            {
                return null;
            }

            // Assumes GetElementsRelations stored a snapshot for the pair before it was edited;
            // otherwise the indexer throws KeyNotFoundException.
            int[] originalRelations = this.originalRelations[less][more];
            int[] updatedRelations = this.pendingRelationsChanges[less][more];
            return GetChangedRelations(originalRelations, updatedRelations);
        }

        /// <summary>
        /// Compares position by position over the original's length and maps each differing
        /// position to its new value. For example, [1,2,3] against [1,9,3] gives {1:9}, and equal
        /// arrays give an empty table.
        /// </summary>
        private GenericSerializableHashtable<int, int> GetChangedRelations(
            int[] originalRelations,int[] updatedRelations)
        {
            GenericSerializableHashtable<int, int> relationsChanginer =
                new GenericSerializableHashtable<int, int>();

            for (int i = 0; i < originalRelations.Length; i++)
            {
                if (originalRelations[i] != updatedRelations[i])
                {
                    relationsChanginer.Add(i, updatedRelations[i]);
                }
            }
            return relationsChanginer;
        }

        public void DefineRelation(Entity lessEntity, List<Entity> moreEntities)
        {
            // Indexes of 0 or below are rejected before any server call.
            if (lessEntity.Idx <= 0)
            {
                throw new BoardClientException(Localize.Me("Entity Idx must be greater then 0"), ExceptionTypeEnum.Information);
            }

            // Callers pass the complete list of more entities, existing ones included, as
            // CreateEntityRelation and DeleteEntityRelation build it.
            List<int> moreEntitiesIdx = new List<int>();

            foreach (Entity e in moreEntities)
            {
                moreEntitiesIdx.Add(e.Idx);
            }

            BoardDoWorkEventHandler<Object, ServerResponse> doWork =
                delegate(object o, DoWorkEventArgs<Object, ServerResponse> workEvents)
                {                    
                    workEvents.Result = BoardServerInterface.BoardServerInterface.RelationDefine(
                        this.CurrentDatabase, lessEntity.Idx, moreEntitiesIdx);
                };

            // After the server call, the data dictionary is reloaded, and NewDataDictionary raises
            // CurrentDatabase so bindings refresh.
            RunWorkerCompletedDelegate<ServerResponse> runWorkCompleted =
                delegate(ServerResponse result)
                {
                    UpdateDataDictionary(this.NewDataDictionary);                    
                };

            this.LaunchBackgroundWorker<Object, ServerResponse>(doWork, runWorkCompleted, null);            
        }

        private void NewDataDictionary()
        {
            NotifyPropertyChanged("CurrentDatabase");
        }

        /// <summary>
        /// Same write as in Save, but on a background worker with no completion handler, so the
        /// buffered maps are not touched.
        /// </summary>
        public void SaveRelations(int lessEntityIdx, int moreEntityIdx, GenericSerializableHashtable<int, int> relationsChanged)
        {
            BoardDoWorkEventHandler<Object, bool> doWork =
                delegate(object o, DoWorkEventArgs<Object, bool> workEvents)
                {
                    workEvents.Result = BoardServerInterface.BoardServerInterface.RelationElementsSetIdx(
                        this.CurrentDatabase, lessEntityIdx, moreEntityIdx, relationsChanged);
                };            

            this.LaunchBackgroundWorker<Object, bool>(doWork, null, null);  
        }
        #endregion

        #region AbstractDBManagerControl overrides

        /// <summary>
        /// Override to get footer buttons that appear in the dock panel for the given application.
        /// </summary>
        /// <returns></returns>
        public override Button[] GetFooterButtons()
        {
            // This control adds no footer buttons.
            return new Button[0];
        }

        /// <summary>
        /// Override to get buttons that go below the TabControl to cause the Window to close.
        /// </summary>
        /// <returns>An array of Buttons.</returns>
        public override Button[] GetClosingButtons()
        {
            return new Button[0];
        }

        /// <summary>
        /// Sets any buttons (this method is a good place to initialize any buttons that will appear in the window)
        /// </summary>
        protected override void InitializeButtons()
        {
            // Created with a localized label, but GetClosingButtons returns an empty array.
            _quitButton = new Button();
            _quitButton.Content = Localize.Me("OK");
        }

        /// <summary>
        /// The normalize dialog opens only when a database is set and no buffered edits remain.
        /// </summary>
        private void _normalizeButton_Click(object sender, RoutedEventArgs e)
        {
            if(IsCurrentDatabaseSet)
            {
                if(MustSave())
                {
                    return;
                }
                NormalizeControl normalizeWindow = new NormalizeControl(CurrentDatabase, DataDictionary);
                BoardModalWindow window = new BoardModalWindow(normalizeWindow, normalizeWindow.GetClosingButtons());
                window.Title = Localize.Me("Normalize");
                window.ShowDialog();
            }
        }

        /// <summary>
        /// MustSave runs first so the scan sees saved data. The server scan runs off the UI thread,
        /// and its pair list replaces ResidualRelations before the notification appears.
        /// </summary>
        private void _scanBottomUp_Button_Click(object sender, RoutedEventArgs e)
        {
            if(MustSave())
            {
                return;
            }
            BoardDoWorkEventHandler<object,List<TypedPair<Int32,Int32>>> doWork = 
                delegate(Object o, DoWorkEventArgs<Object, List<TypedPair<Int32, Int32>>> workEvents)
                {
                    workEvents.Result = BoardServerInterface.BoardServerInterface.RelationsScanBottomUp(this.CurrentDatabase);
                };
                        

            RunWorkerCompletedDelegate<List<TypedPair<Int32, Int32>>> runWorkCompleted =
                delegate(List<TypedPair<Int32, Int32>> result)
                {
                    ResidualRelations = result;
                  
                    ((RoutedCommand)WorkspaceCommands.ShowNotification).Execute(new Notification("Scan completed."), this);

                };

            this.LaunchBackgroundWorker<Object, List<TypedPair<Int32, Int32>>>(
                doWork, runWorkCompleted, null);

            
        }

        /// <summary>
        /// Same flow as the bottom-up scan, calling the top-down scan instead.
        /// </summary>
        private void _scanTopDown_Button_Click(object sender, RoutedEventArgs e)
        {
            if (MustSave())
            {
                return;
            }
            BoardDoWorkEventHandler<object, List<TypedPair<Int32, Int32>>> doWork =
                delegate(Object o, DoWorkEventArgs<Object, List<TypedPair<Int32, Int32>>> workEvents)
                {
                    workEvents.Result = BoardServerInterface.BoardServerInterface.RelationsScanTopDown(this.CurrentDatabase);
                };


            RunWorkerCompletedDelegate<List<TypedPair<Int32, Int32>>> runWorkCompleted =
                delegate(List<TypedPair<Int32, Int32>> result)
                {
                    ResidualRelations = result;
                  
                    ((RoutedCommand)WorkspaceCommands.ShowNotification).Execute(new Notification("Scan completed."), this);
                };

            this.LaunchBackgroundWorker<Object, List<TypedPair<Int32, Int32>>>(
                doWork, runWorkCompleted, null);

            
        }

        /// <summary>
        /// Adjusts top-down and then bottom-up in that order, with false and then true as the flag,
        /// and empty strings and 0 for the other arguments.
        /// </summary>
        private void _fixRelations_Button_Click(object sender, RoutedEventArgs e)
        {
            if(MustSave())
            {
                return;
            }
            BoardDoWorkEventHandler<object, List<TypedPair<Int32, Int32>>> doWork =
                delegate(Object o, DoWorkEventArgs<Object, List<TypedPair<Int32, Int32>>> workEvents)
                {
                    BoardServerInterface.BoardServerInterface.RelationsAdjustTopDown(this.CurrentDatabase,
                                                                      false,
                                                                      string.Empty, string.Empty, 0);
                    BoardServerInterface.BoardServerInterface.RelationsAdjustBottomUp(this.CurrentDatabase,
                                                                      true,
                                                                      string.Empty, string.Empty, 0);
                };


            RunWorkerCompletedDelegate<List<TypedPair<Int32, Int32>>> runWorkCompleted =
                delegate(List<TypedPair<Int32, Int32>> result)
                {
                    ResidualRelations = result;

                    ((RoutedCommand)WorkspaceCommands.ShowNotification).Execute(new Notification("Relationships fixed."), this);
                };

            this.LaunchBackgroundWorker<Object, List<TypedPair<Int32, Int32>>>(
                doWork, runWorkCompleted, null);       
        }        

        #endregion

        public override FrameworkElement ZoomableControl
        {
            get
            {
                return _ZoomableControl;
            }
        }

        /// <summary>
        /// The entity in the button's Tag becomes the child of the relation. m_CurrentButton is set
        /// before StartFollowingMouse because that method finds the popup from it, and the
        /// enclosing border gets a shadow as a visual cue.
        /// </summary>
        private void CreateRelation_Click(Object sender, ExecuteRoutedEventArgs e)
        {
            ActiproSoftware.Windows.Controls.Ribbon.Controls.Button button = sender as ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;
            if (button != null)
            {
                Entity entity = button.Tag as Entity;
                if (entity != null)
                {
                    if(MustSave())
                    {
                        return;
                    }
                    m_CurrentButton = button;
                    StartFollowingMouse();
                    m_CurrentAction = ActionType.CreateRelation;
                    DependencyObject border = BoardClientUtils.FindParent(button, typeof(Border));
                    currentButtonBorder = border as Border;
                    if (currentButtonBorder != null)
                    {
                        currentButtonBorder.Effect = new DropShadowEffect();
                    }
                }
            }
        }

        private void DeleteRelation_Click(Object sender, ExecuteRoutedEventArgs e)
        {
            // Unlike creation, buffered edits are checked before the Tag is read.
            ActiproSoftware.Windows.Controls.Ribbon.Controls.Button button = sender as ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;
            if (button != null)
            {
                if(MustSave())
                {
                    return;
                }
                Entity entity = button.Tag as Entity;
                if (entity != null)
                {
                    m_CurrentButton = button;
                    StartFollowingMouse();
                    m_CurrentAction = ActionType.DeleteRelation;
                    DependencyObject border = BoardClientUtils.FindParent(button, typeof(Border));
                    currentButtonBorder = border as Border;
                    if (currentButtonBorder != null)
                    {
                        currentButtonBorder.Effect = new DropShadowEffect();
                    }
                }
            }
        }

        /// <summary>
        /// The line starts at the middle of the source popup button's right edge, in canvas
        /// coordinates, and both ends begin there. For example, a popup at (100,40) with size 80x20
        /// gives X1 = 180 and Y1 = 50.
        /// </summary>
        void StartFollowingMouse()
        {
            BoardUtilities.MouseManager.SetHand();
            ActiproSoftware.Windows.Controls.Ribbon.Controls.PopupButton popupButton =
                (ActiproSoftware.Windows.Controls.Ribbon.Controls.PopupButton)BoardClientUtils.FindParent(m_CurrentButton,
                typeof(ActiproSoftware.Windows.Controls.Ribbon.Controls.PopupButton));

            line = new Line();
            line.Stroke = System.Windows.Media.Brushes.Blue;
            line.X1 = popupButton.TranslatePoint(new System.Windows.Point(0, 0), drawingCanvas).X + popupButton.ActualWidth;
            line.Y1 = popupButton.TranslatePoint(new System.Windows.Point(0, 0), drawingCanvas).Y + popupButton.ActualHeight / 2;
            line.X2 = line.X1;
            line.Y2 = line.Y1;
            line.StrokeThickness = 2;
            line.StrokeDashArray = new DoubleCollection() { 2, 4 };
            line.Opacity = 0.5;
            // Reads the slider's current value, so a missing slider makes this throw.
            initialZoom = ZoomSlider.Value;
            GraphicalTreeview.Focus();
            drawingCanvas.Children.Add(line);
            GraphicalTreeview.MouseMove += new MouseEventHandler(GraphicalViewGrid_MouseMove);
        }

        void StopFollowingMouse()
        {
            BoardUtilities.MouseManager.SetToNull();
            // Removing a new delegate works because delegates on the same method and target
            // compare equal.
            GraphicalTreeview.MouseMove -= new MouseEventHandler(GraphicalViewGrid_MouseMove);
            drawingCanvas.Children.Remove(line);
            line = null;
            if (currentButtonBorder != null)
            {
                currentButtonBorder.Effect = null;
                currentButtonBorder = null;
            }
        }

        /// <summary>
        /// Does nothing once the drag has ended.
        /// </summary>
        void GraphicalViewGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (line == null)
                return;
            if (initialZoom != ZoomSlider.Value)
            {
                initialZoom = ZoomSlider.Value;
            }


            // The end is placed 3 units up and left of the pointer; a pointer at (200,120) gives
            // (197,117).
            line.X2 = e.GetPosition(drawingCanvas).X - 3;
            line.Y2 = e.GetPosition(drawingCanvas).Y - 3;
        }

        private void GraphicalTreeview_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (line == null)
                return;
            // The start moves against the scroll, divided by the zoom factor, so it stays over the
            // button. Scrolling down 30 at zoom 1.5 lowers Y1 by 20.
            line.X1 -= e.HorizontalChange / ZoomSlider.Value;
            line.Y1 -= e.VerticalChange / ZoomSlider.Value;
        }

        /// <summary>
        /// Ignored when no drag is active. Clicking the source entity itself ends the drag without
        /// a server call.
        /// </summary>
        private void PopupButton_Click(Object sender, MouseButtonEventArgs e)
        {
            if (m_CurrentButton == null)
                return;
            ActiproSoftware.Windows.Controls.Ribbon.Controls.PopupButton button = sender as ActiproSoftware.Windows.Controls.Ribbon.Controls.PopupButton;
            if (button != null)
            {
                // With buffered edits the click returns before StopFollowingMouse, so the line and
                // drag stay active.
                if(MustSave())
                {
                    return;
                }
                Entity entity = button.Tag as Entity;
                if (entity != null)
                {
                    StopFollowingMouse();
                    Entity currentEntity = m_CurrentButton.Tag as Entity;
                    if (currentEntity != null && currentEntity != entity)
                    {
                        switch (m_CurrentAction)
                        {
                            case ActionType.CreateRelation:
                                CreateEntityRelation(currentEntity, entity, false);
                                break;
                            case ActionType.DeleteRelation:
                                DeleteEntityRelation(currentEntity, entity, false);
                                break;
                        }
                    }
                }
                // The shadow and m_CurrentButton are cleared even when the clicked button has no
                // entity, and marking the event handled stops it going further.
                DependencyObject border = BoardClientUtils.FindParent(m_CurrentButton, typeof(Border));
                Border bd = border as Border;
                if (bd != null)
                {
                    bd.Effect = null;
                }
                m_CurrentButton = null;
                e.Handled = true;

            }
        }

        private void GraphicalTreeview_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape cancels a pending drag without calling the server.
            if (e.Key == Key.Escape && m_CurrentButton != null)
            {
                StopFollowingMouse();
                m_CurrentButton = null;
                e.Handled = true;
            }
        }

        private void GraphicalTreeview_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        #region Relationships Manager
        /// <summary>
        /// Define "entity1" and his children as a child of  "entity2".
        /// </summary>
        /// <param name="childEntity">The entity to define as child.</param>
        /// <param name="parentEntity">The defined entity parent.</param>
        /// <param name="recursive">Indication if the user is defining children entities also.</param>        
        public void CreateEntityRelation(Entity childEntity, Entity parentEntity, bool recursive)
        {
            //If the user is trying to make a relation between a temporal entity and another entity,
            //and the temporal entity is not yet defined in the temporal mapping, sometimes an error will arise.
            //To avoid this, we make the restriction of not allowing to connect two temporal entities.
            if (childEntity.IsDefaultTemporal && parentEntity.IsDefaultTemporal)
            {
                BoardMessageBox.Show("You cannot create relations between two native temporal entities.", "Cannot Create Relation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The child's existing aggregates are kept. If the parent is already among them the
            // method returns and nothing is sent; otherwise the parent is appended and the full
            // list is redefined.
            List<Entity> moreIdxs = new List<Entity>();
            foreach (Entity item in childEntity.GetMoreAggregates(DataDictionary))
            {
                if (item == parentEntity)
                {
                    return;
                }
                moreIdxs.Add(item);
            }
            moreIdxs.Add(parentEntity);
            DefineRelation(childEntity, moreIdxs);
        }

        /// <summary>
        /// Remove the relation of "parentEntity" and his children from "childEntity".
        /// </summary>
        /// <param name="childEntity">The entity that is defined as being the child.</param>
        /// <param name="parentEntity">The entity that is defined as parent.</param>
        /// <param name="recursive">Indication if the user is removing all "parentEntity" children from "childEntity" relation.</param>
        public void DeleteEntityRelation(Entity childEntity, Entity parentEntity, bool recursive)
        {
            if (childEntity.IsDefaultTemporal && parentEntity.IsDefaultTemporal)
            {
                BoardMessageBox.Show("You cannot remove a relation between two native temporal entities.", "Cannot Delete Relation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            //If the two entities are not in the same tree.
            if (childEntity.Tree != parentEntity.Tree || childEntity.IsStandAlone)
            {
                BoardMessageBox.Show("These entities are not in the same tree.", "Cannot Delete Relation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Every aggregate except the parent is kept. If the parent was not an aggregate, the
            // same list is sent again unchanged.
            List<Entity> moreIdxs = new List<Entity>();
            foreach (Entity item in childEntity.GetMoreAggregates(DataDictionary))
            {
                if (item != parentEntity)
                {
                    moreIdxs.Add(item);
                }
            }

            DefineRelation(childEntity, moreIdxs);
        }
        #endregion

        /// <summary>
        /// Returns true when the caller must abort. With nothing pending it returns false without a
        /// prompt.
        /// </summary>
        private bool MustSave()
        {
            if (!SaveIsNeeded())
            {
                return false;
            }
            MessageBoxResult res =
                BoardMessageBox.Show("You have to save the pending changes in order to perform this operation.\r\nSave changes?",
                "Save Needed", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            if (res == MessageBoxResult.Yes)
            {
                // After saving, the result is whether changes still remain. Save clears both maps,
                // so this is normally false and the operation continues. Answering No returns
                // true.
                Save();
                return SaveIsNeeded();
            }
            return true;
        }
    }
}
