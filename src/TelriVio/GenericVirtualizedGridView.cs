/*
 * Shows an IDataSource as a WPF GridView by mirroring it into an internal DataTable. Column 0 of
 * that table holds a row-header object, and every other column holds a cell object built with this
 * view and its row and column index. Assigning ItemsSource or ColumnNumber rebuilds the table,
 * resets Offset and moves the row-changed subscription to the current source; a source event
 * rebuilds again only when the row count differs from the table's. The GridView property is synced
 * on every read: a fixed 250-wide header column plus one column per visible data column, added or
 * trimmed to match. Offset changes only raise notifications, so bindings reread GridView.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using System.Windows.Data;
using System.Data;
using BoardClientLibrary;

namespace TelriVio
{
  public class GenericVirtualizedGridView<RowHeaderContentType, CellContentType> : BoardBindableControl
    where RowHeaderContentType : BoardBindableClass
    where CellContentType : BoardBindableClass
  {
    /// <summary>
    /// Changing the visible column count runs the same full rebuild as assigning a new ItemsSource.
    /// </summary>
    public static readonly DependencyProperty ColumnNumberProperty =
       DependencyProperty.Register("ColumnNumber", typeof(Int32), typeof(GenericVirtualizedGridView<RowHeaderContentType, CellContentType>), new PropertyMetadata(ItemsSourceChanged));
    /// <summary>
    /// Data columns default to 60 units wide.
    /// </summary>
    public static readonly DependencyProperty ColumnWidthProperty =
       DependencyProperty.Register("ColumnWidth", typeof(Double), typeof(GenericVirtualizedGridView<RowHeaderContentType, CellContentType>), new PropertyMetadata(60D));
    public static readonly DependencyProperty FixedColumnProperty =
       DependencyProperty.Register("FixedColumn", typeof(Boolean), typeof(GenericVirtualizedGridView<RowHeaderContentType, CellContentType>));
    /// <summary>
    /// Offset lowers the visible column count computed in GridView; changing it raises
    /// notifications but does not rebuild the table.
    /// </summary>
    public static readonly DependencyProperty OffsetProperty =
        DependencyProperty.Register("Offset", typeof(Int16), typeof(GenericVirtualizedGridView<RowHeaderContentType, CellContentType>), new PropertyMetadata(SourceChanged));
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register("ItemsSource", typeof(IDataSource<RowHeaderContentType, CellContentType>), typeof(GenericVirtualizedGridView<RowHeaderContentType, CellContentType>), new PropertyMetadata(default(IDataSource<RowHeaderContentType, CellContentType>), ItemsSourceChanged));
    public static readonly DependencyProperty CellTemplateProperty =
        DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(GenericVirtualizedGridView<RowHeaderContentType, CellContentType>), new PropertyMetadata(null));
    public static readonly DependencyProperty RowHeadersTemplateProperty =
      DependencyProperty.Register("RowHeadersTemplate", typeof(DataTemplate), typeof(GenericVirtualizedGridView<RowHeaderContentType, CellContentType>), new PropertyMetadata(null));
    public static readonly DependencyProperty ColumnHeadersTemplateProperty =
       DependencyProperty.Register("ColumnHeadersTemplate", typeof(DataTemplate), typeof(GenericVirtualizedGridView<RowHeaderContentType, CellContentType>), new PropertyMetadata(null));
    public static readonly DependencyProperty RowAndColumnHeaderTemplateProperty =
       DependencyProperty.Register("RowAndColumnHeaderTemplate", typeof(DataTemplate), typeof(GenericVirtualizedGridView<RowHeaderContentType, CellContentType>), new PropertyMetadata(null));
    
    private GridView _gridView;
    private DataTable _internalDataModel;

    private void ItemsSource_DataSourceRowChanged(object sender, DataSourceRowChangeEventArgs e)
    {
      // Row-count changes trigger a rebuild; changes that keep the count leave the table as it is.
      if (ItemsSource.RowsCount != _internalDataModel.Rows.Count)
      {
        GenerateInternalRows();
      }
    }

    public Int32 ColumnNumber
    {
      get { return (Int32)GetValue(ColumnNumberProperty); }
      set { SetValue(ColumnNumberProperty, value); }
    }

    public Double ColumnWidth
    {
      get { return (Double)GetValue(ColumnWidthProperty); }
      set { SetValue(ColumnWidthProperty, value); }
    }

    public Boolean FixedColumn
    {
      get { return (Boolean)GetValue(FixedColumnProperty); }
      set { SetValue(FixedColumnProperty, value); }
    }

    public Int16 Offset
    {
      get { return (Int16)GetValue(OffsetProperty); }
      set { SetValue(OffsetProperty, value); }
    }

    public IDataSource<RowHeaderContentType, CellContentType> ItemsSource
    {
      get { return (IDataSource<RowHeaderContentType, CellContentType>)GetValue(ItemsSourceProperty); }
      set { SetValue(ItemsSourceProperty, value); }
    }

    public static void SourceChanged(DependencyObject currentInstance, DependencyPropertyChangedEventArgs e)
    {
      ((GenericVirtualizedGridView<RowHeaderContentType, CellContentType>)currentInstance).NotifyPropertyChanged("Offset");
      ((GenericVirtualizedGridView<RowHeaderContentType, CellContentType>)currentInstance).NotifyPropertyChanged("GridView");
      ((GenericVirtualizedGridView<RowHeaderContentType, CellContentType>)currentInstance).NotifyPropertyChanged("ScrollableColumnNumber");
    }

    /// <summary>
    /// Unhooks before rebuilding; by then ItemsSource already holds the new value, so the old
    /// source is unhooked through e.OldValue.
    /// </summary>
    public static void ItemsSourceChanged(DependencyObject currentInstance, DependencyPropertyChangedEventArgs e)
    {
      // When the change is to ColumnNumber, OldValue is an Int32, so this cast yields null and
      // only the UnHook below runs.
      IDataSource<RowHeaderContentType, CellContentType> oldSource = e.OldValue as IDataSource<RowHeaderContentType, CellContentType>;
      if (oldSource != null)
      {
        oldSource.DataSourceRowChanged -= new DataSourceRowChangeEventHandler(((GenericVirtualizedGridView<RowHeaderContentType, CellContentType>)currentInstance).ItemsSource_DataSourceRowChanged);
      }
      ((GenericVirtualizedGridView<RowHeaderContentType, CellContentType>)currentInstance).UnHook();
      ((GenericVirtualizedGridView<RowHeaderContentType, CellContentType>)currentInstance).GenerateInternalRows();
      ((GenericVirtualizedGridView<RowHeaderContentType, CellContentType>)currentInstance).Hook();
    }

    private void UnHook()
    {
      if (ItemsSource != null)
      {
        // UnHook runs before Hook in ItemsSourceChanged, so a rebuild caused by ColumnNumber does
        // not leave the current source holding the handler twice.
        ItemsSource.DataSourceRowChanged -= new DataSourceRowChangeEventHandler(ItemsSource_DataSourceRowChanged);
      }
    }

    private void Hook()
    {
      if (ItemsSource != null)
      {
        ItemsSource.DataSourceRowChanged += new DataSourceRowChangeEventHandler(ItemsSource_DataSourceRowChanged);
      }
    }

    private void GenerateInternalRows()
    {
      // If Offset was nonzero this raises SourceChanged while the old table is still in place; the
      // notifications at the end cover the rebuilt state.
      Offset = 0;
      // A fresh table every time; with no source it stays empty and has no columns.
      _internalDataModel = new DataTable();
      if (ItemsSource != null)
      {
        // Makes ColumnNumber + 2 columns, c0 for the row header and the rest for cells;
        // ColumnNumber 5 gives c0 to c6, that is six cell columns.
        for (Int32 i = 0; i <= ColumnNumber + 1; i++)
        {
          DataColumn column = new DataColumn("c" + i);
          column.DataType = typeof(Object);
          _internalDataModel.Columns.Add(column);
        }

        for (Int32 i = 0; i < ItemsSource.RowsCount; i++)
        {
          DataRow row = _internalDataModel.NewRow();
          row[0] = new VirtualizedRowHeader<RowHeaderContentType, CellContentType>(this, i);
          for (Int32 j = 1; j < _internalDataModel.Columns.Count; j++)
          {
            // Each cell's column index is one less than its table column, so table column c1 holds
            // cell column 0.
            row[j] = new VirtualizedCell<RowHeaderContentType, CellContentType>(this, i, j - 1);
          }
          _internalDataModel.Rows.Add(row);
        }
      }

      NotifyPropertyChanged("InternalDataModel");
      NotifyPropertyChanged("GridView");
      NotifyPropertyChanged("ScrollableColumnNumber");
    }

    public DataTemplate CellTemplate
    {
      get { return (DataTemplate)GetValue(CellTemplateProperty); }
      set { SetValue(CellTemplateProperty, value); }
    }

    public DataTemplate RowHeadersTemplate
    {
      get { return (DataTemplate)GetValue(RowHeadersTemplateProperty); }
      set { SetValue(RowHeadersTemplateProperty, value); }
    }

    public DataTemplate ColumnHeadersTemplate
    {
      get { return (DataTemplate)GetValue(ColumnHeadersTemplateProperty); }
      set { SetValue(ColumnHeadersTemplateProperty, value); }
    }

    public DataTemplate RowAndColumnHeaderTemplate
    {
      get { return (DataTemplate)GetValue(RowAndColumnHeaderTemplateProperty); }
      set { SetValue(RowAndColumnHeaderTemplateProperty, value); }
    }

    public DataTable InternalDataModel
    {
      // Creates an empty table on first read, so bindings that read before any source is set never
      // get null.
      get { if (_internalDataModel == null) _internalDataModel = new DataTable(); return _internalDataModel; }
      private set { _internalDataModel = value; }
    }

    public Int32 ScrollableColumnNumber
    {
      get
      {
        if (ItemsSource != null)
        {
          // One less than the source's column count, for example 10 columns give 9; it is 0
          // without a source.
          return ItemsSource.ColumnsCount - 1;
        }
        return 0;
      }
    }

    public GridView GridView
    {
      get
      {
        if (ItemsSource != null)
        {
          // The GridView is created anew only the first time or when it has no columns; otherwise
          // the existing columns are reused and only their count changes.
          if (_gridView == null || _gridView.Columns.Count == 0)
          {
            _gridView = new GridView();
            _gridView.AllowsColumnReorder = false;

            var firstColumn = new FixedWidthColumn();
            // The row-header column keeps a fixed width of 250, whatever ColumnWidth holds.
            firstColumn.FixedWidth = 250;

            _gridView.Columns.Add(firstColumn);
          }
          
          // Shows the source columns left after Offset, capped at ColumnNumber: with 12 columns,
          // Offset 4 and ColumnNumber 5, min(8, 5) gives 5 data columns.
          Int32 columns = ItemsSource.ColumnsCount - Offset < ColumnNumber ? ItemsSource.ColumnsCount - Offset : ColumnNumber;
          CreateDynamicColumnsNeeded(columns);
          if (_gridView.Columns.Count > 0)
          {
            // The header column's templates are set again on every read, so a template changed
            // later is picked up the next time GridView is read.
            _gridView.Columns[0].CellTemplate = RowHeadersTemplate;
            _gridView.Columns[0].HeaderTemplate = RowAndColumnHeaderTemplate;
          }
        }
        else
        {
          // Without a source the view exposes no GridView.
          return null;
        }
        return _gridView;
      }
    }

    private void CreateDynamicColumnsNeeded(Int32 columns)
    {
      if (_gridView != null)
      {
        // Column 0 is the row header, so Count - 1 is the number of data columns; for example,
        // Count 3 with columns 5 adds indexes 3 to 5 and ends with 6 columns.
        if (_gridView.Columns.Count - 1 < columns)
        {
          for (Int32 i = _gridView.Columns.Count; i <= columns; i++)
          {
            _gridView.Columns.Add(GenerateColumn());
            // GridView column i binds table column ci; since columns never exceeds ColumnNumber, i
            // stays within the ColumnNumber + 2 columns that GenerateInternalRows creates.
            _gridView.Columns[i].CellTemplate = CreateCellTemplate(InternalDataModel.Columns[i]);
            // The header gets the data column index, one less than the GridView index.
            _gridView.Columns[i].Header = new VirtualizedColumnHeader<RowHeaderContentType, CellContentType>(this, i - 1);
            _gridView.Columns[i].HeaderTemplate = CreateHeaderTemplate(i);
          }
        }
        else if (_gridView.Columns.Count - 1 > columns)
        {
          while (_gridView.Columns.Count - 1 > columns)
          {
            // Columns are trimmed from the right, so the row-header column and the leftmost data
            // columns are kept.
            _gridView.Columns.RemoveAt(_gridView.Columns.Count - 1);
          }
        }
      }
    }

    private GridViewColumn GenerateColumn()
    {
      GridViewColumn column = null;
      // A fixed column stays at ColumnWidth; otherwise it starts at ColumnWidth and cannot shrink
      // below 40.
      if (FixedColumn)
      {
        column = new FixedWidthColumn();
        ((FixedWidthColumn)column).FixedWidth = ColumnWidth;
      }
      else
      {
        column = new MinWidthColumn();
        ((MinWidthColumn)column).MinWidth = 40;
        column.Width = ColumnWidth;
      }
      return column;
    }

    private DataTemplate CreateCellTemplate(DataColumn column)
    {
      // Binds the row's object from the named table column into the presenter's Tag, while
      // CellTemplate becomes its content template.
      Binding itemBinding = new Binding(column.ColumnName);
      itemBinding.Mode = BindingMode.TwoWay;
      DataTemplate datatemple = CellTemplate;

      FrameworkElementFactory eleFactory = new FrameworkElementFactory(typeof(ContentPresenter));
      eleFactory.SetBinding(ContentPresenter.TagProperty, itemBinding);
      eleFactory.SetValue(ContentPresenter.ContentTemplateProperty, datatemple);
      // The negative horizontal margin extends the presenter 6 units past each side of its cell
      // slot, and the stretch settings make it fill the cell.
      eleFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(-6, 0, -6, 0));
      eleFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
      eleFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);

      return new DataTemplate { VisualTree = eleFactory };
    }

    private DataTemplate CreateHeaderTemplate(Int32 i)
    {
      // Every data column shares ColumnHeadersTemplate, whatever its index.
      DataTemplate headerTemplate = ColumnHeadersTemplate;
      return headerTemplate;
    }

    public void Refresh()
    {
      // Raising GridView makes bindings reread the property, which brings the column count and
      // templates back in line with the current state.
      NotifyPropertyChanged("GridView");
    }

    public GenericVirtualizedGridView()
        : base()
    {
      // The style must be reachable from this control's resources at construction time, since
      // FindResource throws when the key is not found.
      Style = (Style)FindResource("VirtualizedGridViewStyle");
    }
  }
}
