/*
 * A DataGrid-based spreadsheet that keeps cell texts and formula results in a FormulaSheet and
 * shows them through one SheetRow per grid row. ResetGrid must run first: it sizes the sheet and
 * builds one template column per sheet column. Each column's display template binds to the row's
 * indexer and its editing template binds to Raw. A committed edit goes through RawCells into
 * SetCellValue, which writes the sheet and then refreshes every row. Read-only cells are kept as
 * packed row/column keys and checked both when an edit starts and when Raw is written.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardUtilities.Wpf.Controls
{
    /// <summary>The grid a FormulaEngineControl shows; its Fields are its columns.</summary>
    public class FormulaGrid : DataGrid
    {
        public IList<DataGridColumn> Fields
        {
            get { return Columns; }
        }
    }
}

namespace BoardClientLibrary
{
    using BoardUtilities.Wpf.Controls;

    /// <summary>
    /// A small spreadsheet (a data reader's ETL): each cell holds a text or a formula, shows the formula's result (or
    /// the formula, with ShowFormulas), and may be read-only.
    /// </summary>
    public class FormulaEngineControl : UserControl
    {
        private readonly FormulaSheet _sheet = new FormulaSheet();
        /// <summary>
        /// Holds the keys made by Key for the cells that refuse edits; ResetGrid clears it.
        /// </summary>
        private readonly HashSet<long> _readOnly = new HashSet<long>();
        private readonly ObservableCollection<SheetRow> _rows = new ObservableCollection<SheetRow>();
        private bool _showFormulas;

        public FormulaEngineControl()
        {
            Grid = new FormulaGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, CanUserSortColumns = false, SelectionUnit = DataGridSelectionUnit.Cell, ItemsSource = _rows };
            // Uses the row's index and the column's display index, so a cell is looked up by where
            // it is currently shown.
            Grid.BeginningEdit += (s, e) => e.Cancel = IsReadOnly(e.Row.GetIndex(), e.Column.DisplayIndex);
            // Refresh is posted rather than called, so the rows are re-read after the edit has
            // been committed to the sheet.
            Grid.CellEditEnding += (s, e) => Dispatcher.BeginInvoke(new System.Action(Refresh));
            Content = Grid;
        }

        public FormulaGrid Grid { get; private set; }

        public bool ShowFormulas
        {
            get { return _showFormulas; }
            set { _showFormulas = value; Refresh(); }
        }

        private static long Key(int row, int col)
        {
            // Row goes in the high 32 bits and the column in the low 32; casting the column to
            // uint keeps a negative value from spreading into the row bits. For example, row 2 and
            // column 3 give 2 << 32 | 3 = 8589934595.
            return ((long)row << 32) | (uint)col;
        }

        private bool IsReadOnly(int row, int col)
        {
            return _readOnly.Contains(Key(row, col));
        }

        /// <summary>Empties the sheet and gives it rows x columns cells, with columns named A, B, C...</summary>
        public void ResetGrid(int rows, int columns)
        {
            _sheet.Reset(rows, columns);
            _readOnly.Clear();
            Grid.Columns.Clear();
            for (int c = 0; c < columns; c++)
            {
                var text = new FrameworkElementFactory(typeof(TextBlock));
                // Binds to SheetRow's indexer, which only has a getter, so the binding is one-way.
                text.SetBinding(TextBlock.TextProperty, new Binding("[" + c + "]") { Mode = BindingMode.OneWay });
                var edit = new FrameworkElementFactory(typeof(TextBox));
                // Two-way through RawCells, so the text reaches SetCellValue only when the editor
                // loses focus.
                edit.SetBinding(TextBox.TextProperty, new Binding("Raw[" + c + "]") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
                Grid.Columns.Add(new DataGridTemplateColumn { Header = ((char)('A' + c)).ToString(), CellTemplate = new DataTemplate { VisualTree = text }, CellEditingTemplate = new DataTemplate { VisualTree = edit } });
            }
            // Rows are rebuilt after the columns, and each one keeps its index as its row number
            // in the sheet.
            _rows.Clear();
            for (int r = 0; r < rows; r++)
                _rows.Add(new SheetRow(this, r));
        }

        public void SetCellValue(string value, int row, int col)
        {
            _sheet.SetText(value, row, col);
            // Every row is refreshed, not just this one, so that cells in other rows are read
            // again after the change.
            Refresh();
        }

        /// <summary>The cell's value (what its formula gives); null when it is empty.</summary>
        public object GetCellValue(int row, int col)
        {
            return _sheet.GetValue(row, col);
        }

        public bool HasFormulaAt(int row, int col)
        {
            return _sheet.HasFormula(row, col);
        }

        public void SetReadOnly(bool readOnly, int row, int col)
        {
            // This only blocks edits made in the grid; SetCellValue itself still writes the cell.
            if (readOnly)
                _readOnly.Add(Key(row, col));
            else
                _readOnly.Remove(Key(row, col));
        }

        public void SetWidth(DataGridColumn column, double width)
        {
            column.Width = new DataGridLength(width);
        }

        /// <summary>The sheet's formulas, with their cells counted from 1.</summary>
        public List<ETLFormula> GetSheetFormulas()
        {
            return _sheet.GetFormulas();
        }

        private void Refresh()
        {
            // Each row raises a change for its indexer, so every bound cell is read again,
            // including in ShowFormulas mode.
            foreach (var row in _rows)
                row.Changed();
        }

        /// <summary>A row of the grid: its cells shown ([col]) and as written (Raw[col]).</summary>
        public class SheetRow : INotifyPropertyChanged
        {
            private readonly FormulaEngineControl _owner;
            private readonly int _row;

            public SheetRow(FormulaEngineControl owner, int row)
            {
                _owner = owner;
                _row = row;
                Raw = new RawCells(this);
            }

            public string this[int col]
            {
                // ShowFormulas chooses between the written text and the result of the cell's
                // formula.
                get { return _owner._showFormulas ? _owner._sheet.GetText(_row, col) : _owner._sheet.GetValueText(_row, col); }
            }

            public RawCells Raw { get; private set; }

            public event PropertyChangedEventHandler PropertyChanged;

            internal void Changed()
            {
                // Binding.IndexerName marks every indexer binding on this row as stale in a single
                // notification.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Binding.IndexerName));
            }

            public class RawCells : INotifyPropertyChanged
            {
                private readonly SheetRow _row;

                public RawCells(SheetRow row)
                {
                    _row = row;
                }

                public string this[int col]
                {
                    get { return _row._owner._sheet.GetText(_row._row, col); }
                    // Writes to read-only cells are dropped without any error.
                    set { if (!_row._owner.IsReadOnly(_row._row, col)) _row._owner.SetCellValue(value, _row._row, col); }
                }

                public event PropertyChangedEventHandler PropertyChanged;
            }
        }
    }
}
