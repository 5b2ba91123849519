// Stand-in for the Infragistics data presenter model (vendor library not served by any registry): field layouts, fields, their settings, records, cells and the selection of a XamDataGrid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Selection;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// In this enum, No is the only value, whereas Infragistics AllowFieldFixing also has Default,
    /// Near, Far and NearOrFar.
    /// </summary>
    public enum AllowFieldFixing { No }

    public enum AllowFieldMoving { Yes }

    public enum AutoFitMode { Default, Never }

    public enum CellContentAlignment { LabelAboveValueAlignRight, LabelAboveValueAlignCenter }

    /// <summary>
    /// In this enum, Pixel is the only value, whereas Infragistics FieldLengthUnitType also has
    /// Auto, InitialAuto and Star.
    /// </summary>
    public enum FieldLengthUnitType { Pixel }

    public enum GroupByAreaLocation { Default, None }

    /// <summary>
    /// This enum has only two actions, whereas Infragistics LabelClickAction also has Default and
    /// several sorting actions.
    /// </summary>
    public enum LabelClickAction { Nothing, SelectField }

    /// <summary>
    /// In this enum, Hidden is the only value, whereas Infragistics LabelLocation also has Default,
    /// InCells and SeparateHeader.
    /// </summary>
    public enum LabelLocation { Hidden }

    /// <summary>
    /// In this enum, None is the only value, whereas Infragistics RecordSelectorLocation also has
    /// Default and positions such as Left and Right.
    /// </summary>
    public enum RecordSelectorLocation { None }

    // Settings objects report each change, so the grid showing them applies it at once.
    public abstract class SettingsBase
    {
        internal event EventHandler Changed;

        protected void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class FieldSettings : SettingsBase
    {
        private bool? allowEdit, allowResize, allowGroupBy;
        private AllowFieldFixing? allowFixing;
        private LabelClickAction? labelClickAction;
        private Type editorType;
        private double? labelWidth, cellWidth;
        private CellContentAlignment? cellContentAlignment;
        private Style cellValuePresenterStyle;

        public bool? AllowEdit { get { return allowEdit; } set { Set(ref allowEdit, value); } }

        public bool? AllowResize { get { return allowResize; } set { Set(ref allowResize, value); } }

        // The grid offers neither fixing nor grouping of fields; these are kept for callers that set them.
        public AllowFieldFixing? AllowFixing { get { return allowFixing; } set { Set(ref allowFixing, value); } }

        public bool? AllowGroupBy { get { return allowGroupBy; } set { Set(ref allowGroupBy, value); } }

        public LabelClickAction? LabelClickAction { get { return labelClickAction; } set { Set(ref labelClickAction, value); } }

        public Type EditorType { get { return editorType; } set { Set(ref editorType, value); } }

        public double? LabelWidth { get { return labelWidth; } set { Set(ref labelWidth, value); } }

        public double? CellWidth { get { return cellWidth; } set { Set(ref cellWidth, value); } }

        public CellContentAlignment? CellContentAlignment { get { return cellContentAlignment; } set { Set(ref cellContentAlignment, value); } }

        public Style CellValuePresenterStyle { get { return cellValuePresenterStyle; } set { Set(ref cellValuePresenterStyle, value); } }
    }

    public class FieldLayoutSettings : SettingsBase
    {
        private bool? autoGenerateFields, allowDelete, allowAddNew, highlightAlternateRecords;
        private SelectionType selectionTypeCell, selectionTypeField, selectionTypeRecord;
        private AllowFieldMoving? allowFieldMoving;
        private RecordSelectorLocation? recordSelectorLocation;
        private LabelLocation? labelLocation;
        private AutoFitMode autoFitMode;

        public bool? AutoGenerateFields { get { return autoGenerateFields; } set { Set(ref autoGenerateFields, value); } }

        public bool? AllowDelete { get { return allowDelete; } set { Set(ref allowDelete, value); } }

        public bool? AllowAddNew { get { return allowAddNew; } set { Set(ref allowAddNew, value); } }

        public bool? HighlightAlternateRecords { get { return highlightAlternateRecords; } set { Set(ref highlightAlternateRecords, value); } }

        public SelectionType SelectionTypeCell { get { return selectionTypeCell; } set { Set(ref selectionTypeCell, value); } }

        public SelectionType SelectionTypeField { get { return selectionTypeField; } set { Set(ref selectionTypeField, value); } }

        public SelectionType SelectionTypeRecord { get { return selectionTypeRecord; } set { Set(ref selectionTypeRecord, value); } }

        public AllowFieldMoving? AllowFieldMoving { get { return allowFieldMoving; } set { Set(ref allowFieldMoving, value); } }

        public RecordSelectorLocation? RecordSelectorLocation { get { return recordSelectorLocation; } set { Set(ref recordSelectorLocation, value); } }

        public LabelLocation? LabelLocation { get { return labelLocation; } set { Set(ref labelLocation, value); } }

        public AutoFitMode AutoFitMode { get { return autoFitMode; } set { Set(ref autoFitMode, value); } }
    }

    public class GridViewSettings : SettingsBase
    {
        private Orientation orientation = Orientation.Vertical;

        public Orientation Orientation { get { return orientation; } set { Set(ref orientation, value); } }
    }

    public struct FieldLength
    {
        // Pixel is the only unit, so the length is kept in pixels.
        public FieldLength(double value, FieldLengthUnitType unitType)
        {
            // The unit argument is ignored here and the value is always taken as pixels, whereas
            // an Infragistics FieldLength honours Auto and Star units.
            Pixels = value;
        }

        internal double Pixels { get; }
    }

    public class FieldSortDescription
    {
        public string FieldName { get; set; }

        public ListSortDirection Direction { get; set; }
    }

    [ContentProperty("Fields")]
    public class FieldLayout
    {
        public ObservableCollection<Field> Fields { get; } = new ObservableCollection<Field>();

        public FieldLayoutSettings Settings { get; } = new FieldLayoutSettings();

        public ObservableCollection<FieldSortDescription> SortedFields { get; } = new ObservableCollection<FieldSortDescription>();

        internal bool IsGenerated { get; set; }

        internal bool IsInitialized { get; set; }
    }

    // A field bound to the data item's property of the same name.
    public class Field
    {
        private static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached("Value", typeof(object), typeof(Field));
        private FieldSettings settings;
        private Visibility visibility;
        private FieldLength? width;

        public Field()
        {
            Settings = new FieldSettings();
        }

        public string Name { get; set; }

        public object Label { get; set; }

        public int Index { get; internal set; }

        public FieldSettings Settings
        {
            get { return settings; }
            set
            {
                if (settings != null)
                    settings.Changed -= SettingsChanged;
                settings = value ?? new FieldSettings();
                settings.Changed += SettingsChanged;
                Column?.Refresh();
            }
        }

        public Visibility Visibility
        {
            get { return visibility; }
            set { visibility = value; Column?.Refresh(); }
        }

        public FieldLength? Width
        {
            get { return width; }
            set { width = value; Column?.Refresh(); }
        }

        internal FieldColumn Column { get; set; }

        internal virtual string SortPath
        {
            get { return Name; }
        }

        internal virtual PropertyPath GetPath(object dataItem)
        {
            var property = Property(dataItem);
            return property == null ? null : new PropertyPath("(0)", property);
        }

        internal virtual bool CanEdit(object dataItem)
        {
            var property = Property(dataItem);
            return property != null && !property.IsReadOnly;
        }

        internal Binding CreateBinding(object dataItem, BindingMode mode)
        {
            var path = GetPath(dataItem);
            return path == null ? null : new Binding { Source = dataItem, Path = path, Mode = mode, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
        }

        // Values are read and written through a binding on a probe element, so bound and unbound fields resolve their paths alike.
        internal object GetValue(object dataItem)
        {
            var probe = new FrameworkElement();
            var binding = CreateBinding(dataItem, BindingMode.OneWay);
            if (binding != null)
                BindingOperations.SetBinding(probe, ValueProperty, binding);
            return probe.GetValue(ValueProperty);
        }

        internal void SetValue(object dataItem, object value)
        {
            var binding = CreateBinding(dataItem, BindingMode.TwoWay);
            if (binding == null)
                return;
            var probe = new FrameworkElement();
            BindingOperations.SetBinding(probe, ValueProperty, binding);
            probe.SetValue(ValueProperty, value);
        }

        private PropertyDescriptor Property(object dataItem)
        {
            return dataItem == null || Name == null ? null : TypeDescriptor.GetProperties(dataItem).Find(Name, false);
        }

        private void SettingsChanged(object sender, EventArgs e)
        {
            Column?.Refresh();
        }
    }

    // A field whose value comes from its binding path instead of a property named like the field.
    public class UnboundField : Field
    {
        public PropertyPath BindingPath { get; set; }

        internal override string SortPath
        {
            get { return BindingPath?.Path; }
        }

        internal override PropertyPath GetPath(object dataItem)
        {
            return BindingPath;
        }

        internal override bool CanEdit(object dataItem)
        {
            return false;
        }
    }

    /// <summary>
    /// In this stub, Record has no members of its own, whereas the Infragistics Record exposes
    /// state such as IsSelected, IsActive and Index.
    /// </summary>
    public abstract class Record : ISelectableItem
    {
    }

    public class DataRecord : Record
    {
        private readonly XamDataGrid grid;

        internal DataRecord(XamDataGrid grid, object dataItem)
        {
            this.grid = grid;
            DataItem = dataItem;
        }

        public object DataItem { get; }

        // The position of the data item in the grid's data source, whatever the grid's sort order.
        public int DataItemIndex
        {
            get
            {
                var list = grid.DataSource as IList;
                if (list != null)
                    return list.IndexOf(DataItem);
                return grid.DataSource?.Cast<object>().ToList().IndexOf(DataItem) ?? -1;
            }
        }

        public ReadOnlyCollection<Cell> Cells
        {
            get { return new ReadOnlyCollection<Cell>(grid.ShownFields.Select(f => new Cell(this, f)).ToList()); }
        }
    }

    public class Cell : ISelectableItem
    {
        internal Cell(DataRecord record, Field field)
        {
            Record = record;
            Field = field;
        }

        internal DataRecord Record { get; }

        internal Field Field { get; }

        // Reads and writes the field's value on the record's data item.
        public object Value
        {
            get { return Field.GetValue(Record.DataItem); }
            set { Field.SetValue(Record.DataItem, value); }
        }
    }

    // The grid's selected records and cells at the time it is read; changing a collection changes the grid's selection.
    public class SelectedItemHolder : IEnumerable<ISelectableItem>
    {
        internal SelectedItemHolder(XamDataGrid grid)
        {
            Records = new SelectedCollection<Record>(grid, grid.SelectedRecords());
            Cells = new SelectedCollection<Cell>(grid, grid.SelectedCellsOfFields());
        }

        /// <summary>
        /// This holder has only records and cells, whereas the Infragistics SelectedItemHolder also
        /// has a Fields collection of selected fields.
        /// </summary>
        public SelectedCollection<Record> Records { get; }

        public SelectedCollection<Cell> Cells { get; }

        public IEnumerator<ISelectableItem> GetEnumerator()
        {
            return Records.Cast<ISelectableItem>().Concat(Cells).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SelectedCollection<T> : Collection<T> where T : ISelectableItem
    {
        private readonly XamDataGrid grid;

        internal SelectedCollection(XamDataGrid grid, IEnumerable<T> items) : base(items.ToList())
        {
            this.grid = grid;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            grid.Select(item, true);
        }

        protected override void RemoveItem(int index)
        {
            grid.Select(this[index], false);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                grid.Select(item, false);
            base.ClearItems();
        }
    }
}
