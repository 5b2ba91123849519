// Stand-in for the Infragistics XamDataGrid (vendor library not served by any registry): a WPF DataGrid that shows its DataSource in its field layouts and reports its active and selected records.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Selection;
using Infragistics.Windows.Themes;

[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.Windows.DataPresenter")]

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// This class derives from the WPF DataGrid, whereas the Infragistics XamDataGrid derives from
    /// its own DataPresenterBase, so DataGrid members inherited here do not exist on the real
    /// control.
    /// </summary>
    public class XamDataGrid : DataGrid
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource", typeof(IEnumerable), typeof(XamDataGrid),
            new PropertyMetadata(null, (d, e) => ((XamDataGrid)d).OnDataSourceChanged()));

        public static readonly DependencyProperty ActiveDataItemProperty = DependencyProperty.Register(
            "ActiveDataItem", typeof(object), typeof(XamDataGrid),
            new PropertyMetadata(null, (d, e) => ((XamDataGrid)d).ActivateDataItem(e.NewValue)));

        private readonly ConditionalWeakTable<object, DataRecord> records = new ConditionalWeakTable<object, DataRecord>();
        private FieldLayoutSettings fieldLayoutSettings;
        private FieldLayout shownLayout;
        private Record activeRecord;
        private bool selectionDisabled;

        public XamDataGrid()
        {
            AutoGenerateColumns = false;
            FieldLayouts = new ObservableCollection<FieldLayout>();
            FieldLayouts.CollectionChanged += FieldLayoutsChanged;
            FieldSettings = new FieldSettings();
            FieldSettings.Changed += (s, e) => RefreshColumns();
            FieldLayoutSettings = new FieldLayoutSettings();
            ViewSettings = new GridViewSettings();
            ViewSettings.Changed += (s, e) => ApplyOrientation();
            ((INotifyCollectionChanged)Items).CollectionChanged += (s, e) =>
            {
                if (FieldLayouts.Count == 0)
                    BuildColumns();
            };
            AddHandler(MouseDownEvent, new MouseButtonEventHandler(HoldRecordPress), true);
            AddHandler(MouseUpEvent, new MouseButtonEventHandler(ReleaseRecordPress), true);
        }

        /// <summary>
        /// Only after-the-fact events are raised here, whereas Infragistics also raises cancellable
        /// events such as RecordActivating and SelectedItemsChanging before the change.
        /// </summary>
        public event EventHandler<RecordActivatedEventArgs> RecordActivated;
        public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged;
        public event EventHandler<FieldLayoutInitializedEventArgs> FieldLayoutInitialized;

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public object ActiveDataItem
        {
            get { return GetValue(ActiveDataItemProperty); }
            set { SetValue(ActiveDataItemProperty, value); }
        }

        public ObservableCollection<FieldLayout> FieldLayouts { get; }

        public FieldSettings FieldSettings { get; }

        public FieldLayoutSettings FieldLayoutSettings
        {
            get { return fieldLayoutSettings; }
            set
            {
                if (fieldLayoutSettings != null)
                    fieldLayoutSettings.Changed -= LayoutSettingsChanged;
                fieldLayoutSettings = value ?? new FieldLayoutSettings();
                fieldLayoutSettings.Changed += LayoutSettingsChanged;
                ApplyLayoutSettings();
            }
        }

        public GridViewSettings ViewSettings { get; }

        // The grid offers no group-by area; the location is kept for callers that set it.
        public GroupByAreaLocation GroupByAreaLocation { get; set; }

        public Record ActiveRecord
        {
            get { return activeRecord; }
            set { Activate(value, true, true); }
        }

        public ReadOnlyCollection<Record> Records
        {
            get { return new ReadOnlyCollection<Record>(DataItems().Select(i => (Record)RecordOf(i)).ToList()); }
        }

        public new SelectedItemHolder SelectedItems
        {
            get { return new SelectedItemHolder(this); }
        }

        public IScrollInfo ScrollInfo
        {
            get { return FindScrollInfo(this); }
        }

        // The grid is flat, so a record is found at the top level whether or not the search is recursive.
        public DataRecord GetRecordFromDataItem(object dataItem, bool recursive)
        {
            return dataItem != null && Items.Contains(dataItem) ? RecordOf(dataItem) : null;
        }

        public void BringDataItemIntoView(object dataItem, bool activate)
        {
            if (dataItem == null)
                return;
            ScrollIntoView(dataItem);
            if (activate)
                ActiveRecord = GetRecordFromDataItem(dataItem, false);
        }

        internal IEnumerable<Field> ShownFields
        {
            get { return shownLayout?.Fields ?? Enumerable.Empty<Field>(); }
        }

        // Fields without a width of their own share the grid's width unless the layout, or else the grid, never auto-fits.
        internal bool AutoFitsFields
        {
            get
            {
                var mode = shownLayout?.Settings.AutoFitMode ?? AutoFitMode.Default;
                return (mode == AutoFitMode.Default ? FieldLayoutSettings.AutoFitMode : mode) == AutoFitMode.Default;
            }
        }

        internal IEnumerable<Field> ExportedFields
        {
            get
            {
                return Columns.OfType<FieldColumn>().Where(c => c.Visibility == Visibility.Visible)
                    .OrderBy(c => c.DisplayIndex).Select(c => c.Field);
            }
        }

        internal DataRecord RecordOf(object dataItem)
        {
            return dataItem == null ? null : records.GetValue(dataItem, item => new DataRecord(this, item));
        }

        internal IEnumerable<Record> SelectedRecords()
        {
            return base.SelectedItems.Cast<object>().Where(i => i != null && i != CollectionView.NewItemPlaceholder).Select(i => (Record)RecordOf(i));
        }

        internal IEnumerable<Cell> SelectedCellsOfFields()
        {
            if (SelectionUnit == DataGridSelectionUnit.FullRow)
                return Enumerable.Empty<Cell>();
            return SelectedCells.Where(c => c.Column is FieldColumn && c.Item != null && c.Item != CollectionView.NewItemPlaceholder)
                .Select(c => new Cell(RecordOf(c.Item), ((FieldColumn)c.Column).Field));
        }

        internal void Select(ISelectableItem item, bool selected)
        {
            var cell = item as Cell;
            var dataItem = cell != null ? cell.Record.DataItem : ((DataRecord)item).DataItem;
            if (cell != null && cell.Field.Column != null && SelectionUnit != DataGridSelectionUnit.FullRow)
            {
                var info = new DataGridCellInfo(dataItem, cell.Field.Column);
                if (selected)
                    SelectedCells.Add(info);
                else
                    SelectedCells.Remove(info);
            }
            else if (SelectionUnit != DataGridSelectionUnit.Cell)
            {
                if (selected)
                    base.SelectedItems.Add(dataItem);
                else
                    base.SelectedItems.Remove(dataItem);
            }
        }

        internal void SelectField(FieldColumn column)
        {
            var type = LayoutSelection(s => s.SelectionTypeField, SelectionType.Extended);
            if (column.Setting(s => s.LabelClickAction) != LabelClickAction.SelectField || type == SelectionType.None
                || SelectionUnit == DataGridSelectionUnit.FullRow || SelectionMode == DataGridSelectionMode.Single)
                return;
            if (type == SelectionType.Single || (Keyboard.Modifiers & ModifierKeys.Control) == 0)
                UnselectAllCells();
            foreach (var item in DataItems())
                SelectedCells.Add(new DataGridCellInfo(item, column));
        }

        protected override void OnInitialized(EventArgs e)
        {
            BuildColumns();
            base.OnInitialized(e);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataRecordPresenter();
        }

        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            if (CurrentItem != null && CurrentItem != CollectionView.NewItemPlaceholder)
                Activate(RecordOf(CurrentItem), true, false);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (selectionDisabled && base.SelectedItems.Count > 0)
                UnselectAll();
            else if (SelectionUnit == DataGridSelectionUnit.FullRow)
                SelectedItemsChanged?.Invoke(this, new SelectedItemsChangedEventArgs());
        }

        protected override void OnSelectedCellsChanged(SelectedCellsChangedEventArgs e)
        {
            base.OnSelectedCellsChanged(e);
            if (SelectionUnit != DataGridSelectionUnit.FullRow)
                SelectedItemsChanged?.Invoke(this, new SelectedItemsChangedEventArgs());
        }

        private void ActivateDataItem(object dataItem)
        {
            Activate(GetRecordFromDataItem(dataItem, false), false, true);
        }

        // Activation from code or from the bound ActiveDataItem moves the current row and selects it; activation by the user keeps the selection.
        private void Activate(Record record, bool updateDataItem, bool moveCurrent)
        {
            if (activeRecord == record)
                return;
            activeRecord = record;
            var item = (record as DataRecord)?.DataItem;
            if (updateDataItem)
                ActiveDataItem = item;
            if (item == null)
                return;
            if (moveCurrent)
            {
                CurrentItem = item;
                if (SelectionUnit != DataGridSelectionUnit.Cell)
                    SelectedItem = item;
            }
            RecordActivated?.Invoke(this, new RecordActivatedEventArgs(record));
        }

        private IEnumerable<object> DataItems()
        {
            return Items.Cast<object>().Where(i => i != null && i != CollectionView.NewItemPlaceholder);
        }

        private void OnDataSourceChanged()
        {
            ItemsSource = DataSource;
            foreach (var layout in FieldLayouts.Where(l => l.IsGenerated).ToList())
                FieldLayouts.Remove(layout);
            if (FieldLayouts.Count == 0)
                BuildColumns();
            else
                ApplySort();
        }

        private void FieldLayoutsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (FieldLayout layout in e.NewItems ?? new FieldLayout[0])
            {
                layout.Fields.CollectionChanged += (s, a) => BuildColumns();
                layout.Settings.Changed += LayoutSettingsChanged;
                layout.SortedFields.CollectionChanged += (s, a) => ApplySort();
            }
            BuildColumns();
        }

        // The first field layout is shown; without one, a layout is generated from the properties of the data items.
        private void BuildColumns()
        {
            if (!IsInitialized)
                return;
            // The first layout is always taken here, whereas Infragistics matches a field layout
            // to each record by its key or by the data item's type.
            var layout = FieldLayouts.FirstOrDefault();
            if (layout == null)
            {
                var properties = ItemProperties();
                if (properties != null && FieldLayoutSettings.AutoGenerateFields != false)
                {
                    layout = new FieldLayout { IsGenerated = true };
                    foreach (PropertyDescriptor property in properties)
                        layout.Fields.Add(new Field { Name = property.Name });
                    FieldLayouts.Add(layout);
                    return;
                }
            }
            foreach (FieldColumn column in Columns)
                column.Field.Column = null;
            Columns.Clear();
            shownLayout = layout;
            if (layout != null)
            {
                for (int i = 0; i < layout.Fields.Count; i++)
                    layout.Fields[i].Index = i;
                if (!layout.IsInitialized)
                {
                    layout.IsInitialized = true;
                    FieldLayoutInitialized?.Invoke(this, new FieldLayoutInitializedEventArgs(layout));
                }
                foreach (var field in layout.Fields)
                    Columns.Add(field.Column = new FieldColumn(field));
            }
            ApplyLayoutSettings();
            ApplySort();
        }

        private PropertyDescriptorCollection ItemProperties()
        {
            var typedList = DataSource as ITypedList;
            if (typedList != null)
                return typedList.GetItemProperties(null);
            var first = DataSource?.Cast<object>().FirstOrDefault();
            return first == null ? null : TypeDescriptor.GetProperties(first);
        }

        private void LayoutSettingsChanged(object sender, EventArgs e)
        {
            ApplyLayoutSettings();
        }

        private T? LayoutSetting<T>(Func<FieldLayoutSettings, T?> get) where T : struct
        {
            return (shownLayout == null ? null : get(shownLayout.Settings)) ?? get(FieldLayoutSettings);
        }

        private SelectionType LayoutSelection(Func<FieldLayoutSettings, SelectionType> get, SelectionType fallback)
        {
            var value = shownLayout == null ? SelectionType.Default : get(shownLayout.Settings);
            if (value == SelectionType.Default)
                value = get(FieldLayoutSettings);
            return value == SelectionType.Default ? fallback : value;
        }

        private void ApplyLayoutSettings()
        {
            var recordSelection = LayoutSelection(s => s.SelectionTypeRecord, SelectionType.Extended);
            var cellSelection = LayoutSelection(s => s.SelectionTypeCell, SelectionType.None);
            var cellMode = cellSelection != SelectionType.None;
            SelectionUnit = !cellMode ? DataGridSelectionUnit.FullRow
                : recordSelection == SelectionType.None ? DataGridSelectionUnit.Cell : DataGridSelectionUnit.CellOrRowHeader;
            SelectionMode = (cellMode ? cellSelection : recordSelection) == SelectionType.Single
                ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
            selectionDisabled = !cellMode && recordSelection == SelectionType.None;
            CanUserDeleteRows = LayoutSetting(s => s.AllowDelete) ?? false;
            CanUserAddRows = LayoutSetting(s => s.AllowAddNew) ?? false;
            CanUserReorderColumns = LayoutSetting(s => s.AllowFieldMoving) == AllowFieldMoving.Yes;
            AlternatingRowBackground = LayoutSetting(s => s.HighlightAlternateRecords) == true ? GridTheme.AlternateRecordBackground : null;
            HeadersVisibility =
                (LayoutSetting(s => s.LabelLocation) == LabelLocation.Hidden ? DataGridHeadersVisibility.None : DataGridHeadersVisibility.Column)
                | (LayoutSetting(s => s.RecordSelectorLocation) == RecordSelectorLocation.None ? DataGridHeadersVisibility.None : DataGridHeadersVisibility.Row);
            RefreshColumns();
        }

        private void RefreshColumns()
        {
            foreach (FieldColumn column in Columns)
                column.Refresh();
        }

        private void ApplySort()
        {
            if (shownLayout == null || !Items.CanSort)
                return;
            Items.SortDescriptions.Clear();
            foreach (var sort in shownLayout.SortedFields)
                Items.SortDescriptions.Add(new SortDescription(sort.FieldName, sort.Direction));
        }

        private void ApplyOrientation()
        {
            // Horizontal orientation here only stacks the rows side by side, with the labels still
            // across the top, whereas Infragistics turns records into columns with the labels down
            // the left.
            var panel = new FrameworkElementFactory(typeof(DataGridRowsPresenter));
            panel.SetValue(VirtualizingStackPanel.OrientationProperty, ViewSettings.Orientation);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }

        // While a record is pressed in record selection, the grid holds the mouse, so the release is reported by the grid itself.
        private void HoldRecordPress(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && Mouse.Captured == this && SelectionUnit == DataGridSelectionUnit.FullRow)
                Mouse.Capture(this, CaptureMode.Element);
        }

        private void ReleaseRecordPress(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && Mouse.Captured == this)
                ReleaseMouseCapture();
        }

        private static IScrollInfo FindScrollInfo(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var info = child as IScrollInfo;
                if (info != null && info.ScrollOwner != null)
                    return info;
                info = FindScrollInfo(child);
                if (info != null)
                    return info;
            }
            return null;
        }
    }

    // The column of one field: its cells are CellValuePresenters, its header a LabelPresenter.
    internal class FieldColumn : DataGridColumn
    {
        internal FieldColumn(Field field)
        {
            Field = field;
            Header = new LabelPresenter(this);
        }

        internal Field Field { get; }

        private XamDataGrid Grid
        {
            get { return (XamDataGrid)DataGridOwner; }
        }

        internal T? Setting<T>(Func<FieldSettings, T?> get) where T : struct
        {
            return get(Field.Settings) ?? (Grid == null ? null : get(Grid.FieldSettings));
        }

        internal void Refresh()
        {
            if (Grid == null)
                return;
            var pixels = Setting(s => s.CellWidth) ?? Setting(s => s.LabelWidth);
            Visibility = Field.Visibility;
            Width = Field.Width.HasValue ? new DataGridLength(Field.Width.Value.Pixels)
                : pixels.HasValue ? new DataGridLength(pixels.Value)
                : Grid.AutoFitsFields ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.Auto;
            CanUserResize = Setting(s => s.AllowResize) ?? true;
            SortMemberPath = Field.SortPath;
            CanUserSort = Setting(s => s.LabelClickAction) == null && !string.IsNullOrEmpty(SortMemberPath);
            // Here, any CellValuePresenterStyle makes the column read-only, whereas in
            // Infragistics a presenter style leaves AllowEdit in charge of editing.
            IsReadOnly = Setting(s => s.AllowEdit) == false || CellStyle() != null;
            NotifyPropertyChanged("Field");
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var presenter = new CellValuePresenter(Grid.RecordOf(dataItem));
            var binding = Field.CreateBinding(dataItem, BindingMode.OneWay);
            if (binding != null)
                presenter.SetBinding(ContentControl.ContentProperty, binding);
            Present(presenter);
            return presenter;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if (!Field.CanEdit(dataItem))
                return GenerateElement(cell, dataItem);
            // In this stub, an EditorType that is not a TextBox is replaced by XamTextEditor,
            // whereas Infragistics editors such as XamTextEditor derive from its ValueEditor
            // rather than from TextBox.
            var editor = Activator.CreateInstance(Field.Settings.EditorType ?? Grid.FieldSettings.EditorType ?? typeof(Editors.XamTextEditor)) as TextBox
                ?? new Editors.XamTextEditor();
            var binding = Field.CreateBinding(dataItem, BindingMode.TwoWay);
            binding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            editor.SetBinding(TextBox.TextProperty, binding);
            return editor;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var editor = editingElement as TextBox;
            if (editor != null)
            {
                editor.Focus();
                editor.SelectAll();
            }
            return null;
        }

        protected override bool CommitCellEdit(FrameworkElement editingElement)
        {
            BindingOperations.GetBindingExpression(editingElement, TextBox.TextProperty)?.UpdateSource();
            return true;
        }

        protected override void RefreshCellContent(FrameworkElement element, string propertyName)
        {
            var presenter = element as CellValuePresenter;
            if (presenter != null)
                Present(presenter);
            else
                base.RefreshCellContent(element, propertyName);
        }

        internal void SelectCells()
        {
            Grid?.SelectField(this);
        }

        private Style CellStyle()
        {
            return Field.Settings.CellValuePresenterStyle ?? Grid?.FieldSettings.CellValuePresenterStyle;
        }

        private void Present(CellValuePresenter presenter)
        {
            var style = CellStyle();
            if (style != null)
                presenter.Style = style;
            else
                presenter.ClearValue(FrameworkElement.StyleProperty);
            var alignment = Setting(s => s.CellContentAlignment);
            presenter.HorizontalContentAlignment = alignment == CellContentAlignment.LabelAboveValueAlignRight ? HorizontalAlignment.Right
                : alignment == CellContentAlignment.LabelAboveValueAlignCenter ? HorizontalAlignment.Center : HorizontalAlignment.Left;
        }
    }

    // The row of one data record.
    public class DataRecordPresenter : DataGridRow
    {
    }

    // A cell's value, with the cell's record as its data context so templates can bind to DataItem.
    public class CellValuePresenter : ContentControl
    {
        internal CellValuePresenter(DataRecord record)
        {
            DataContext = record;
            Focusable = false;
        }
    }

    // A field's label in the column header; clicking it selects the field's cells when the field says so.
    public class LabelPresenter : ContentControl
    {
        private readonly FieldColumn column;

        internal LabelPresenter(FieldColumn column)
        {
            this.column = column;
            Content = column.Field.Label ?? column.Field.Name;
            Focusable = false;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            column.SelectCells();
        }
    }
}
