using System;

using System.ComponentModel;

namespace TelriVio
{
    /// <summary>
    /// Represents a virtualized Column Header
    /// </summary>
    public class VirtualizedColumnHeader<RowHeaderContentType, CellContentType>
		: BoardBaseClasses.BoardBindableClass
		where RowHeaderContentType : BoardBaseClasses.BoardBindableClass 
		where CellContentType : BoardBaseClasses.BoardBindableClass
    {
        /// <summary>
        /// The GenericVirtualizedGridView object that holds the header 
        /// </summary>
		GenericVirtualizedGridView<RowHeaderContentType,CellContentType> _gridView;

        /// <summary>
        /// The column of the header
        /// </summary>
        int _column;

        /// <summary>
        /// Gets the column
        /// </summary>
        public int Column
        {
            get
            {
                // The header's slot plus the grid's Offset gives the data column. For example,
                // slot 2 with Offset 10 reads column 12. With no grid the column is 0.
                return _gridView == null ? 0 : (_column + _gridView.Offset);
            }
        }

        /// <summary>
        /// Gets the data contained in the Header
        /// </summary>
        public object Data
        {
            get
            {
                // Returns null when there is no grid or source, or when the computed column is at
                // or past ColumnsCount.
                if (_gridView != null && _gridView.ItemsSource != null && Column < _gridView.ItemsSource.ColumnsCount)
                    return _gridView.ItemsSource.GetColumnHeader(Column);
                return null;
            }
        }          

        /// <summary>
        /// Default constructor
        /// </summary>
        private VirtualizedColumnHeader(){ }
        /// <summary>
        /// Creates a virtualized header
        /// </summary>
        /// <param name="gridView">The GenericVirtualizedGridView object which holds the cell</param>
        /// <param name="column">The column of the header</param>
		public VirtualizedColumnHeader(GenericVirtualizedGridView<RowHeaderContentType,CellContentType> gridView, int column) : base()
        {
            // The grid and its ItemsSource must both be non-null here, because events are attached
            // at once. The handlers listen to the source present now, and they keep this header
            // reachable from the grid and that source.
            _gridView = gridView;
            _column = column;
			_gridView.PropertyChanged += new PropertyChangedEventHandler(gridView_PropertyChanged);
            _gridView.ItemsSource.DataSourceColumnChanged += new DataSourceColumnChangeEventHandler(ItemsSource_DataSourceColumnChanged);             
        }

        void ItemsSource_DataSourceColumnChanged(object sender, DataSourceColumnChangeEventArgs e)
        {
            // Any column change refreshes Data, whichever column the event names.
            NotifyPropertyChanged("Data");
        }      

        /// <summary>
        /// Handle the changed on the GenericVirtualizedGridView 
        /// </summary>
        void gridView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Column headers also refresh when InternalDataModel changes. Row headers and cells
            // react only to Offset.
            if (e.PropertyName == "Offset" || e.PropertyName == "InternalDataModel")
            {
                this.NotifyPropertyChanged("Data");
            }
        }      
    }


    /// <summary>
    /// Represents a virtualized Row Header
    /// </summary>
    public class VirtualizedRowHeader<RowHeaderContentType, CellContentType> : BoardBaseClasses.BoardBindableClass
		where RowHeaderContentType : BoardBaseClasses.BoardBindableClass
		where CellContentType : BoardBaseClasses.BoardBindableClass
    {
        /// <summary>
        /// The GenericVirtualizedGridView object that holds the header 
        /// </summary>
		GenericVirtualizedGridView<RowHeaderContentType, CellContentType> _gridView;

        /// <summary>
        /// The row of the header
        /// </summary>
        int _row;

        /// <summary>
        /// Gets the data source
        /// </summary>
        public IDataSource<RowHeaderContentType, CellContentType> ItemsSource
        {
            get
            {
                return _gridView.ItemsSource;
            }
        }

        /// <summary>
        /// Gets the row
        /// </summary>
        public int Row
        {
            // Unlike columns, the row is not shifted by Offset, so it is the data row itself.
            get { return _row; }
        }
        /// <summary>
        /// Gets the vertical header data
        /// </summary>
        public RowHeaderContentType Data
        {
            get
            {
				// Returns null when there is no grid or source, or when the row is at or past
				// RowsCount.
				if (_gridView != null && _gridView.ItemsSource != null && Row < _gridView.ItemsSource.RowsCount)
                {
                    return _gridView.ItemsSource.GetRowHeader(_row);
                }
				return default(RowHeaderContentType);
            }
        }
        /// <summary>
        /// Default constructor
        /// </summary>
        private VirtualizedRowHeader() : base()
        { }

        /// <summary>
        /// Creates a new VirtualizedRowHeader
        /// </summary>
        /// <param name="gridView">The GenericVirtualizedGridView object which holds the cell</param>
        /// <param name="row">The row of the header</param>
		public VirtualizedRowHeader(GenericVirtualizedGridView<RowHeaderContentType, CellContentType> gridView, int row)
            : this()
        {
            _gridView = gridView;
            _row = row;
			_gridView.PropertyChanged += new PropertyChangedEventHandler(gridView_PropertyChanged);
            // Row headers listen for row changes only, so column changes do not refresh them.
            _gridView.ItemsSource.DataSourceRowChanged += new DataSourceRowChangeEventHandler(ItemsSource_RowChanged);               
        }

        void ItemsSource_RowChanged(object sender, DataSourceRowChangeEventArgs e)
        {
            NotifyPropertyChanged("Data");
        }
        /// <summary>
        /// Handle the changed on the GenericVirtualizedGridView 
        /// </summary>
        void gridView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An Offset change is re-raised as a Data change even though Row does not use Offset.
            if (e.PropertyName == "Offset")
                NotifyPropertyChanged("Data");
        }
    }

    /// <summary>
    /// Represents a virtualized cell
    /// </summary>
	public class VirtualizedCell<RowHeaderContentType, CellContentType>
		: BoardBaseClasses.BoardBindableClass
		where RowHeaderContentType : BoardBaseClasses.BoardBindableClass
		where CellContentType : BoardBaseClasses.BoardBindableClass
    {
		/// <summary>
		/// The GenericVirtualizedGridView object that holds the header 
		/// </summary>
		GenericVirtualizedGridView<RowHeaderContentType, CellContentType> _gridView;

        /// <summary>
        /// The row of the cell
        /// </summary>
        int _row;

        /// <summary>
        /// The column of the cell
        /// </summary>
        int _column;

        /// <summary>
        /// Gets the data source
        /// </summary>
        public IDataSource<RowHeaderContentType, CellContentType> ItemsSource
        {
            get
            {
                return _gridView.ItemsSource;
            }
        }

        /// <summary>
        /// Gets the row
        /// </summary>
        public int Row
        {
            get { return _row; }
        }

        /// <summary>
        /// Gets the column
        /// </summary>
        public int Column
        {
            get
            {
                // Uses the same mapping as the column header: view column plus the grid's Offset.
                return _gridView == null ? 0 : (_column + _gridView.Offset);
            }
        }        

        /// <summary>
        /// Gets the cell's header
        /// </summary>
		public RowHeaderContentType CellHeader
        {
            get
            {
				// Returns the row header of this cell's row, under the same row bounds rule as
				// Data.
				if (_gridView != null && _gridView.ItemsSource != null && Row < _gridView.ItemsSource.RowsCount)
                {
                    return _gridView.ItemsSource.GetRowHeader(Row);
                }
				return default(RowHeaderContentType);
            }
        }

        /// <summary>
        /// Gets or sets the cell's data
        /// </summary>
        public CellContentType Data
        {
            get
            {
                // Reads at the fixed row and the offset column, with both checked against the
                // source counts.
                if (_gridView != null && _gridView.ItemsSource != null && Row < _gridView.ItemsSource.RowsCount && Column < _gridView.ItemsSource.ColumnsCount)
                    return _gridView.ItemsSource.GetData(_row, Column);
				return default(CellContentType);
            }
            set
            {
                // A null value writes nothing but still raises the change, so bindings read back
                // the current data. A non-null value needs a grid and source or this throws. A
                // column at or past ColumnsCount is skipped without error.
                if (value != null)
                {
                    if (_gridView == null || _gridView.ItemsSource == null)
                        throw new Exception(BoardUtilities.Globalization.Localize.Me("DataSource cannot be null"));
                    if (Column < _gridView.ItemsSource.ColumnsCount)
                        _gridView.ItemsSource.SetData(_row, Column, value);                                   
                }
                NotifyPropertyChanged("Data");
            }             
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        private VirtualizedCell() : base()
        { }

        /// <summary>
        /// Creates a virtualized cell
        /// </summary>
        /// <param name="gridView">The GenericVirtualizedGridView object which holds the cell</param>
        /// <param name="row">The row of the cell</param>
        /// <param name="column">The column of the cell</param>
		public VirtualizedCell(GenericVirtualizedGridView<RowHeaderContentType, CellContentType> gridView, int row, int column): this()
        {
            _gridView = gridView;
            _row = row;
            _column = column;
			_gridView.PropertyChanged += new PropertyChangedEventHandler(gridView_PropertyChanged);
            // Cells refresh on row changes and Offset changes, but not on column changes.
            _gridView.ItemsSource.DataSourceRowChanged += new DataSourceRowChangeEventHandler(ItemsSource_RowChanged);                    
        }

        void ItemsSource_RowChanged(object sender, DataSourceRowChangeEventArgs e)
        {
            // Every cell refreshes on any row change, not just the cells in the affected row.
            NotifyPropertyChanged("Data");
        }

        /// <summary>
        /// Handle the changed on the GenericVirtualizedGridView 
        /// </summary>
        void gridView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Offset")
                NotifyPropertyChanged("Data");
        }
    }
}
