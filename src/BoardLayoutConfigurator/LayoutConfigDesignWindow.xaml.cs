/*
 * Edits a copy of the layout it is given and, on OK, hands the edited copy back through
 * PersistentUserLayout. Each axis and block command changes TempUserLayout's CoreLayout in place
 * and then calls Refresh, so the bindings re-read DataDictionary, CoreLayout and Blocks. The axis
 * commands do this indirectly: NotifyStoplightChanged comes back as a "Stoplight" property change,
 * and TempUserLayout_PropertyChanged then calls Refresh. The constructor attaches that handler and
 * Dispose detaches it. AxisEntitiesConverter turns a list of entity indexes and a database name
 * into the matching entities of that database's data dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using TelriVio;
using Button = System.Windows.Controls.Button;

namespace BoardLayoutConfigurator
{
    /// <summary>
    /// The layout designer: the entities by row and by column, and the blocks, with how the layout can be
    /// executed. It edits a copy of the layout (TempUserLayout); OK and Apply hand the copy over as
    /// PersistentUserLayout.
    /// </summary>
    public partial class LayoutWindow : BoardBindableUserControl, IBoardBaseWindow, IDisposable
    {
        /// <summary>Raised when a block moved (from its old letter to its new one) or was removed.</summary>
        public delegate void BlockChangedHandler(string firstLetter, string secondLetter, bool update);

        /// <summary>
        /// RemoveBlock_Click raises BlockRemoved with the removed block's letter and an empty
        /// second letter. Move raises BlockMoved with the old and the new letter. Both pass update
        /// as true.
        /// </summary>
        public event BlockChangedHandler BlockRemoved;
        public event BlockChangedHandler BlockMoved;

        /// <summary>
        /// By default the database picker is hidden and the database label is shown.
        /// </summary>
        private Visibility _isDbChoiceVisible = Visibility.Collapsed;
        private Visibility _isDbLabelVisible = Visibility.Visible;

        public LayoutWindow(Layout layout, ClientFilters clientFilters, UserControl blocksFooter)
            : this(layout, clientFilters, blocksFooter, null, false)
        {
        }

        public LayoutWindow(Layout layout, ClientFilters clientFilters, bool canUseMultiValueAlert)
            : this(layout, clientFilters, null, null, canUseMultiValueAlert)
        {
        }

        /// <summary>For the layout of a screen object (objectName: "Label", "Sparkline"...).</summary>
        public LayoutWindow(Layout layout, bool isOfficeAddIn, string objectName, List<int> fixedEntities, bool canUseMultiValueAlert)
            : this(layout, null, null, fixedEntities, canUseMultiValueAlert)
        {
            IsOfficeAddIn = isOfficeAddIn;
            ObjectName = objectName;
        }

        /// <param name="fixedEntities">Entities the screen fixes to one member, which the layout analysis counts once.</param>
        public LayoutWindow(Layout layout, ClientFilters clientFilters, UserControl blocksFooter, List<int> fixedEntities, bool canUseMultiValueAlert)
        {
            PersistentUserLayout = layout;
            // All edits go to this copy, and PersistentUserLayout stays the object passed in until
            // ButtonOk_Click replaces it.
            TempUserLayout = Cloner.Clone(layout);
            // Dispose removes this subscription; until then the layout holds a reference to this
            // window through the handler.
            TempUserLayout.PropertyChanged += TempUserLayout_PropertyChanged;
            // Null filters and a null fixed-entity list are replaced with empty ones, so the rest
            // of the class never checks for null.
            ClientFilters = clientFilters ?? new ClientFilters();
            BlocksFooter = blocksFooter;
            FixedEntities = fixedEntities ?? new List<int>();
            CanUseMultiValueAlert = canUseMultiValueAlert;
            // InitializeComponent runs last, so bindings evaluated during it find every property
            // above already set.
            InitializeComponent();
        }

        public Layout PersistentUserLayout { get; private set; }

        public Layout TempUserLayout { get; private set; }

        public CoreLayout CoreLayout
        {
            // Every member reads the layout through TempUserLayout, so replacing
            // TempUserLayout.CoreLayout (as DatabaseName does) is seen everywhere at once.
            get { return TempUserLayout.CoreLayout; }
        }

        public ClientFilters ClientFilters { get; private set; }

        public List<int> FixedEntities { get; private set; }

        public bool CanUseMultiValueAlert { get; private set; }

        public bool IsOfficeAddIn { get; set; }

        /// <summary>The screen object the layout is for; null for a data view.</summary>
        public string ObjectName { get; private set; }

        /// <summary>Shown under the blocks (e.g. the expression of a data flow).</summary>
        public UserControl BlocksFooter { get; private set; }

        public Button OkButton { get { return ButtonOk; } }
        public Button CancelButton { get { return ButtonCancel; } }
        public Button ApplyButton { get { return ButtonApply; } }

        public Visibility IsDbChoiceVisible
        {
            get { return _isDbChoiceVisible; }
            set { _isDbChoiceVisible = value; NotifyPropertyChanged("IsDbChoiceVisible"); }
        }

        public Visibility IsDbLabelVisible
        {
            get { return _isDbLabelVisible; }
            set { _isDbLabelVisible = value; NotifyPropertyChanged("IsDbLabelVisible"); }
        }

        public ObservableCollection<string> AvailableDatabases
        {
            get { return BoardContext.Current.AvailableDatabases; }
        }

        /// <summary>Choosing another database starts the layout over, since its entities and cubes belong to the old one.</summary>
        public string DatabaseName
        {
            get { return CoreLayout.DatabaseName; }
            set
            {
                // Null or the current name is ignored, so picking the same database again keeps
                // the axes and blocks already set.
                if (value == null || value == CoreLayout.DatabaseName)
                    return;
                // Only the database name and the title carry over; axes and blocks are dropped.
                // Entities is notified as well because its list comes from the new database's
                // dictionary.
                TempUserLayout.CoreLayout = new CoreLayout { DatabaseName = value, Title = CoreLayout.Title };
                Refresh();
                NotifyPropertyChanged("DatabaseName");
                NotifyPropertyChanged("Entities");
            }
        }

        public DataDictionary DataDictionary
        {
            // The dictionary is looked up by name on every read, so it follows the database the
            // layout currently points to.
            get { return BoardContext.Current.GetDataDictionary(CoreLayout.DatabaseName); }
        }

        /// <summary>The entities that can go on the axes: all of them for a data flow, else those users may see.</summary>
        public ReadOnlyCollection<Entity> Entities
        {
            get { return TempUserLayout.IsDataFlowLayout ? DataDictionary.Entities_Normal : DataDictionary.Entities_Normal__UserView; }
        }

        public List<Block> Blocks
        {
            get { return CoreLayout.BlocksDisplayTable; }
        }

        /// <summary>Tells the bindings that the layout changed in place: its axes, its blocks, its analysis.</summary>
        private void Refresh()
        {
            NotifyPropertyChanged("DataDictionary");
            NotifyPropertyChanged("CoreLayout");
            NotifyPropertyChanged("Blocks");
        }

        private void TempUserLayout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "Stoplight" changes lead to Refresh; the axis handlers rely on this through
            // NotifyStoplightChanged.
            if (e.PropertyName == "Stoplight")
                Refresh();
        }

        #region Axes

        private void AddByRow_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var entity = EntitiesList.SelectedItem as Entity;
            // With no entity selected in the list, the command does nothing.
            if (entity == null)
                return;
            LayoutUtilities.AddEntityByRow(entity, CoreLayout);
            TempUserLayout.NotifyStoplightChanged();
        }

        private void AddByCol_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var entity = EntitiesList.SelectedItem as Entity;
            if (entity == null)
                return;
            LayoutUtilities.AddEntityByCol(entity, CoreLayout);
            TempUserLayout.NotifyStoplightChanged();
        }

        private void RemoveRowEntity_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // The clicked element's Tag carries the int that is passed to RemoveEntityByRow.
            CoreLayout.RemoveEntityByRow((int)((FrameworkElement)sender).Tag);
            TempUserLayout.NotifyStoplightChanged();
        }

        private void RemoveColEntity_Click(object sender, ExecuteRoutedEventArgs e)
        {
            CoreLayout.RemoveEntityByCol((int)((FrameworkElement)sender).Tag);
            TempUserLayout.NotifyStoplightChanged();
        }

        /// <summary>Places the entities by dragging them from the graph of the database's hierarchies.</summary>
        private void Graphical_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // The graph starts from the entities whose LessAggregate list is empty.
            var roots = DataDictionary.Entities_Normal.Where(en => en.LessAggregate.Count == 0).ToList();
            var graphical = new GraphicalEntitiesWindow(roots, TempUserLayout) { IsOfficeAddIn = IsOfficeAddIn };
            var window = new BoardModalWindow(graphical, graphical.ButtonOk) { Title = Localize.Me("Entities") };
            window.ShowDialog(700, 500, true);
            // Refresh runs however the dialog closed, since the graphical window is given
            // TempUserLayout itself.
            Refresh();
        }

        #endregion

        #region Blocks

        private Block SelectedBlock
        {
            get { return BlocksList.SelectedItem as Block; }
        }

        private void AddBlock_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // The new block's Position is the current block count, placing it after the existing
            // ones; with 3 blocks it gets position 3. Refresh is passed as onOk.
            EditBlock(new PlaceholderBlock(CoreLayout.DatabaseName) { Position = CoreLayout.Blocks.Count }, TempUserLayout, CanUseMultiValueAlert, IsOfficeAddIn, Refresh);
        }

        private void EditBlock_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedBlock != null)
                EditBlock(SelectedBlock, TempUserLayout, CanUseMultiValueAlert, IsOfficeAddIn, Refresh);
        }

        /// <summary>
        /// Configures a block of the layout in the block window. On OK the configured block takes the
        /// edited one's place (a new block, given the next position, joins the layout), then onOk runs.
        /// </summary>
        internal static void EditBlock(Block block, Layout layout, bool canUseMultiValueAlert, bool isOfficeAddIn, Action onOk)
        {
            // The block window gets the layout's display table along with the block.
            var blockWindow = new BlockWindow(block, canUseMultiValueAlert, layout, isOfficeAddIn, layout.CoreLayout.BlocksDisplayTable);
            var window = new BoardModalWindow(blockWindow, blockWindow.OkButton, blockWindow.CancelButton) { Title = Localize.Me("Block") };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton == blockWindow.OkButton)
                {
                    var configured = blockWindow.PersistentBlock;
                    // When the configured block's ID differs from the edited one's, the old entry
                    // is removed first, so one edit never leaves two blocks. Storing under the
                    // configured ID then replaces or adds it.
                    if (configured.ID != block.ID)
                        layout.CoreLayout.Blocks.Remove(block.ID);
                    layout.CoreLayout.Blocks[configured.ID] = configured;
                    onOk();
                }
                // The block window is disposed whichever button closed the dialog.
                blockWindow.Dispose();
            };
            // ShowDialog is modal and WindowClosed runs while the window closes, so onOk has
            // already run when EditBlock returns.
            window.ShowDialog(640, 640, true);
        }

        private void RemoveBlock_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var block = SelectedBlock;
            if (block == null)
                return;
            CoreLayout.RemoveBlock(block.ID);
            // The second letter is empty because a removed block has no new letter.
            BlockRemoved?.Invoke(block.Letter, string.Empty, true);
            Refresh();
        }

        private void MoveUp_Click(object sender, ExecuteRoutedEventArgs e)
        {
            Move(-1);
        }

        private void MoveDown_Click(object sender, ExecuteRoutedEventArgs e)
        {
            Move(1);
        }

        private void Move(int direction)
        {
            var block = SelectedBlock;
            if (block == null)
                return;
            // The old letter is read before MoveBlock, since block.Letter afterwards gives the new
            // one and BlockMoved needs both.
            var oldLetter = block.Letter;
            // A null result is taken as no move: no event is raised and nothing is refreshed.
            if (CoreLayout.MoveBlock(block.ID, direction) == null)
                return;
            BlockMoved?.Invoke(oldLetter, block.Letter, true);
            Refresh();
            // The moved block is selected again by ID, because Refresh rebinds the list.
            BlocksList.SelectedItem = Blocks.First(b => b.ID == block.ID);
        }

        /// <summary>Removes saved expressions of the database; on OK the server keeps only those left.</summary>
        private void Expressions_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // When CanManageExpressions returns false, the command does nothing.
            if (!BlockWindow.CanManageExpressions(CoreLayout.DatabaseName))
                return;
            var expressions = new ExpressionsConfigurator(CoreLayout.DatabaseName);
            var window = new BoardModalWindow(expressions, expressions.OKButton, expressions.CancelButton) { Title = Localize.Me("Expressions") };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton == expressions.OKButton)
                {
                    // The list left in the configurator is sent as a whole, so expressions removed
                    // from it are not kept by the server.
                    BoardServerInterface.BoardServerInterface.SaveExpressions(CoreLayout.DatabaseName, expressions.CurrentExpressions);
                    Refresh();
                }
            };
            window.ShowDialog(400, 400, true);
        }

        #endregion

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // The edited copy itself becomes PersistentUserLayout; no further copy is taken.
            PersistentUserLayout = TempUserLayout;
        }

        public void Dispose()
        {
            TempUserLayout.PropertyChanged -= TempUserLayout_PropertyChanged;
        }
    }

    /// <summary>The entities of an axis, as [entity indexes, database name].</summary>
    public class AxisEntitiesConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] must be the indexes and values[1] the database name. If either is missing
            // or of another type, the converter returns null.
            var indexes = values[0] as IEnumerable<int>;
            var databaseName = values[1] as string;
            if (indexes == null || databaseName == null)
                return null;
            var dataDictionary = BoardContext.Current.GetDataDictionary(databaseName);
            // Indexes the dictionary does not resolve are dropped; for [3, 99] with no entity 99,
            // one entity comes back.
            return indexes.Select(dataDictionary.GetEntity).Where(e => e != null).ToList();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding is one way; converting back always throws.
            throw new NotSupportedException();
        }
    }
}
