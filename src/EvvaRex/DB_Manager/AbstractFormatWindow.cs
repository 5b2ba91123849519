/*
 * Builds a read-only preview grid of formatting for a list of elements and lets ribbon commands
 * and bound properties edit that formatting cell by cell. GetTableFromElements turns each element
 * into one row of four RowFormatterValue cells (label, actual, total, grand total), and
 * GetFormattedValue styles each cell from the shared RowsFormat map. Every command and property
 * setter follows the same path: read the grid's selected cells, find or create the RowFormat for
 * the cell's element index, change the CellFormat for the cell's column type, then update the
 * displayed value. Borders are redrawn across the whole table by RefreshBorders, which hands each
 * cell and its right and lower neighbours to a border routine loaded by reflection. RowsFormat
 * must be assigned before any command or property runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using BoardClientLibrary;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using BoardBaseClasses;


namespace EvvaRex.DB_Manager
{
    public partial class AbstractFormatWindow : BoardBindableUserControl
    {
        /// <summary>
        /// Grid vertical offset saved before the data source is replaced; 0.0 means no restore is
        /// pending, and GridLayoutUpdated resets it to 0.0 after restoring.
        /// </summary>
        private double _verticalScroll;     //recupero dello scroll verticale

        #region BoardDataView format

        /// <summary>
        /// Static placeholder passed by reference to SetBorderOnValue from RefreshBorders; it is
        /// shared by every instance of the control.
        /// </summary>
        private static Brush _dummyBrush = Brushes.Black;

        /// <summary>
        /// Formats keyed by element Idx; each RowFormat holds a separate CellFormat per column
        /// type, reached through GetBasedOnType and SetBasedOnType.
        /// </summary>
        private GenericSerializableHashtable<int, RowFormat> _rowsFormat;

        /// <summary>
        /// When set by derived code, BorderPicker_MarginChanged does nothing, so the picker can be
        /// updated to show the selection's state without writing that state back to the cells.
        /// </summary>
        protected bool _ignoreBorderPickerChanges = false;

        /// <summary>
        /// Wires the editing and row-format commands to their handlers and configures the data grid
        /// once the control has been initialized, so GetDataGrid must already return the grid at
        /// this point.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            //global
            CommandBindings.Add(new CommandBinding(EditingCommands.DecreaseFontSize, DecreaseFontSizeCommandExecute, CanAlwaysExecute));
            CommandBindings.Add(new CommandBinding(EditingCommands.IncreaseFontSize, IncreaseFontSizeCommandExecute, CanAlwaysExecute));
            CommandBindings.Add(new CommandBinding(EditingCommands.ToggleBold, ToggleBoldCommandExecute, CanAlwaysExecute));
            CommandBindings.Add(new CommandBinding(EditingCommands.ToggleItalic, ToggleItalicCommandExecute, CanAlwaysExecute));

            // Foreground and background use their own CanExecute handlers, which stay enabled but
            // also report the first selected cell's current brush back to the picker; all the
            // other commands simply use CanAlwaysExecute.
            CommandBindings.Add(new CommandBinding(RowFormatCommands.ApplyForeground, ApplyForegroundCommandExecute, CanExecuteForeground));
            CommandBindings.Add(new CommandBinding(RowFormatCommands.ApplyDefaultForeground, ApplyDefaultForegroundCommandExecute, CanAlwaysExecute));
            CommandBindings.Add(new CommandBinding(RowFormatCommands.ApplyBackground, ApplyBackgroundCommandExecute, CanExecuteBackground));
            CommandBindings.Add(new CommandBinding(RowFormatCommands.ApplyDefaultBackground, ApplyDefaultBackgroundCommandExecute, CanAlwaysExecute));

            CommandBindings.Add(new CommandBinding(RowFormatCommands.ApplyBorder, ApplyBorderCommandExecute, CanAlwaysExecute));
            CommandBindings.Add(new CommandBinding(RowFormatCommands.ApplyDefaultBorder, ApplyDefaultBorderCommandExecute, CanAlwaysExecute));

            CommandBindings.Add(new CommandBinding(RowFormatCommands.CellFontFamily, CellFontFamilyCommandExecute, CanAlwaysExecute));
            CommandBindings.Add(new CommandBinding(RowFormatCommands.CellFontSize, CellFontSizeCommandExecute, CanAlwaysExecute));

            // Any change of selection re-raises the text box properties, so bound controls re-read
            // their getters, which all look at the first selected cell.
            GetDataGrid().SelectedItemsChanged += (sender, args) => RefreshTextBoxProperties();

            // Cells cannot be edited in place and field labels do nothing when clicked; formatting
            // is only changed through the commands and properties below.
            GetDataGrid().FieldSettings.AllowEdit = false;
            GetDataGrid().FieldSettings.AllowResize = true;
            GetDataGrid().FieldSettings.AllowFixing = AllowFieldFixing.No;
            GetDataGrid().FieldSettings.AllowGroupBy = false;
            GetDataGrid().FieldSettings.LabelClickAction = LabelClickAction.Nothing;
            GetDataGrid().FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.Yes;
            // Cells and records allow extended multi-selection, while whole fields cannot be
            // selected and record selectors are hidden.
            GetDataGrid().FieldLayoutSettings.SelectionTypeCell = Infragistics.Windows.Controls.SelectionType.Extended;
            GetDataGrid().FieldLayoutSettings.SelectionTypeField = Infragistics.Windows.Controls.SelectionType.None;
            GetDataGrid().FieldLayoutSettings.SelectionTypeRecord = Infragistics.Windows.Controls.SelectionType.Extended;
            GetDataGrid().FieldLayoutSettings.RecordSelectorLocation = RecordSelectorLocation.None;
        }

        /// <summary>
        /// Builds the table the grid shows: one row for each element, each with four columns that
        /// always follow the same order (LABEL, ACTUAL, TOTAL, GRANDT), which is the column count
        /// RefreshBorders assumes. A null sequence gives an empty table with the four columns. The
        /// method also arms GridLayoutUpdated so the grid's current vertical scroll is restored
        /// once the new table has been laid out.
        /// </summary>
        protected DataTable GetTableFromElements(IEnumerable<Element> elements)
        {
            var rToReturn = new DataTable();
            // Every column holds RowFormatterValue objects rather than plain text, so each cell
            // carries its own element, column type and style.
            rToReturn.Columns.Add(new DataColumn("Label", typeof(RowFormatterValue)));
            rToReturn.Columns.Add(new DataColumn("Value", typeof(RowFormatterValue)));
            rToReturn.Columns.Add(new DataColumn("Total", typeof(RowFormatterValue)));
            rToReturn.Columns.Add(new DataColumn("Grand Total", typeof(RowFormatterValue)));

            if (elements != null)
            {
                foreach (var element in elements)
                {
                    var row = rToReturn.NewRow();

                    // Column index and LTVGenum type must stay paired; the command handlers
                    // identify a cell's format only through the value's Element.Idx and Type.
                    row[0] = GetFormattedValue(element, LTVGenum.LABEL);
                    row[1] = GetFormattedValue(element, LTVGenum.ACTUAL);
                    row[2] = GetFormattedValue(element, LTVGenum.TOTAL);
                    row[3] = GetFormattedValue(element, LTVGenum.GRANDT);

                    rToReturn.Rows.Add(row);
                }

                // Borders are computed only after all rows exist, because each cell's border
                // depends on the cell to its right and the cell below it.
                RefreshBorders(rToReturn.DefaultView);
            }

            //per scrollmantenere lo stesso scroll verticale
            LayoutUpdated +=GridLayoutUpdated;

            // The offset is only captured when none is pending, so repeated rebuilds before a
            // layout pass keep the first saved position instead of overwriting it.
            if (GetDataGrid().ScrollInfo != null && _verticalScroll == 0.0)
            {
                _verticalScroll = GetDataGrid().ScrollInfo.VerticalOffset;
            }

            return rToReturn;
        }


        //metodi per l'aggiornamento dello scroll
        private void GridLayoutUpdated(object sender, EventArgs e)
        {
            // The handler unsubscribes itself first, so it runs on a single layout pass for each
            // time GetTableFromElements subscribes it.
            LayoutUpdated -=GridLayoutUpdated;

            // An offset of 0.0 means nothing to restore. For example, if the grid was scrolled to
            // 120 when the table was rebuilt, the offset is set back to 120 here and the field
            // returns to 0.0.
            if (GetDataGrid().ScrollInfo != null &&  _verticalScroll > 0.0)
            {
                GetDataGrid().ScrollInfo.SetVerticalOffset(_verticalScroll);
                _verticalScroll = 0.0;
            }
        }

        /// <summary>
        /// Replacing the whole map prunes its empty entries first and then notifies bindings.
        /// </summary>
        public GenericSerializableHashtable<int, RowFormat> RowsFormat
        {
            get { return _rowsFormat; }
            set
            {
                _rowsFormat = value;
                CheckCellFormatIsEmpty();
                NotifyPropertyChanged("RowsFormat");
            }
        }        

        /// <summary>
        /// Removes formats that carry no information, so the stored map only keeps elements that
        /// have real formatting. Many getters and commands add a blank RowFormat just by looking at
        /// a cell, and those blanks are dropped here the next time RowsFormat is assigned.
        /// </summary>
        protected void CheckCellFormatIsEmpty()
        {
            if (_rowsFormat != null)
            {
                // Keys are copied into a list first so entries can be removed from the map while
                // looping over them.
                var elements = new List<int>(_rowsFormat.Keys.Cast<int>());
                foreach(var idx in elements)
                {
                    var f = _rowsFormat[idx];

                    // Resetting the border thickness first lets a format whose only content is a
                    // default or all-sides thickness count as empty in the check that follows.
                    if(f.HasAllBorderOrDefaultThickness())
                        f.ResetBorderThickness();

                    if(f.IsEmpty())
                        _rowsFormat.Remove(idx);
                }
            }
        }

        #region commmand
      
        /// <summary>
        /// Shared CanExecute handler that keeps a command enabled and marks the query as handled so
        /// it does not travel further up the tree.
        /// </summary>
        public void CanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Always enabled; when the ribbon passes a BrushValueCommandParameter, it also fills in
        /// the first selected cell's foreground brush so the picker can show the current colour.
        /// </summary>
        public void CanExecuteForeground(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;

            var fontValue = e.Parameter as BrushValueCommandParameter;

            if (fontValue != null)
            {
                fontValue.UpdatedValue = GetCurrentForegroundBrush();
                fontValue.Handled = true;
            }
        }

        /// <summary>
        /// Reads the stored foreground of the first selected cell only; with no selection it
        /// returns null. Looking up a cell with no entry adds a blank RowFormat for its element as
        /// a side effect.
        /// </summary>
        protected Brush GetCurrentForegroundBrush()
        {
            var selectedCell = GetDataGrid().SelectedItems.Cells.FirstOrDefault();

            if (selectedCell != null)
            {
                var currCellValue = (RowFormatterValue)selectedCell.Value;

                if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                    RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                return RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).Foreground;
            }
            return null;
        }

        /// <summary>
        /// Same as CanExecuteForeground, but fills in the current background brush.
        /// </summary>
        public void CanExecuteBackground(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;

            var fontValue = e.Parameter as BrushValueCommandParameter;

            if (fontValue != null)
            {
                fontValue.UpdatedValue = GetCurrentBackgroundBrush();
                fontValue.Handled = true;
            }
        }

        /// <summary>
        /// Background counterpart of GetCurrentForegroundBrush, with the same first-cell rule, null
        /// result on an empty selection and side effect of adding a blank RowFormat.
        /// </summary>
        protected Brush GetCurrentBackgroundBrush()
        {
            var selectedCell = GetDataGrid().SelectedItems.Cells.FirstOrDefault();

            if (selectedCell != null)
            {
                var currCellValue = (RowFormatterValue)selectedCell.Value;

                if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                    RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                return RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).Background;
            }
            return null;
        }

        /// <summary>
        /// Flips the bold flag of each selected cell on its own, so in a mixed selection each cell
        /// changes state separately: a bold cell and a normal cell become normal and bold. The
        /// stored format is changed first, then copied to the displayed value.
        /// </summary>
        public void ToggleBoldCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {            
            foreach (var currCell in GetDataGrid().SelectedItems.Cells)
            {
                var currCellValue = (RowFormatterValue)currCell.Value;

                if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                    RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                // Toggle the current state.
                RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).IsBold =
                    !RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).IsBold;

                // The displayed value is set directly, not rebuilt, so only the bold flag changes
                // on screen.
                currCellValue.IsBold = RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).IsBold;
            }
        }

        /// <summary>
        /// Italic counterpart of ToggleBoldCommandExecute, with the same per-cell flip.
        /// </summary>
        public void ToggleItalicCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
           foreach (var currCell in GetDataGrid().SelectedItems.Cells)
            {
                var currCellValue = (RowFormatterValue)currCell.Value;

                if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                    RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                // Toggle the current state.
                RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).IsItalic =
                    !RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).IsItalic;

                currCellValue.IsItalic = RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).IsItalic;
            }
        }

        /// <summary>
        /// Sets the chosen background brush on every selected cell, both in the stored format and
        /// on the displayed value. Nothing happens when the parameter is missing or its value is
        /// not a Brush.
        /// </summary>
        public void ApplyBackgroundCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var colorValue = e.Parameter as IValueCommandParameter;
            if (colorValue != null)
            {
                var brush = colorValue.Value as Brush;
                if (brush != null)
                {

                    foreach (var cell in GetDataGrid().SelectedItems.Cells)
                    {
                        var currCellValue = (RowFormatterValue)cell.Value;

                        if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                            RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                        // Unlike GetFormattedValue, a transparent brush is shown as it is here; a
                        // later rebuild shows a transparent stored background as White.
                        currCellValue.BackColor = brush;
                        RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).Background = brush;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the background of each selected cell to Transparent both in the stored format and
        /// on screen; a later rebuild through GetFormattedValue will draw it as White.
        /// </summary>
        public void ApplyDefaultBackgroundCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var cell in GetDataGrid().SelectedItems.Cells)
            {
                var currCellValue = (RowFormatterValue)cell.Value;

                if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                    RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).Background = Brushes.Transparent;
                currCellValue.BackColor = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Stores the chosen foreground for every selected cell; a non-Brush or missing parameter
        /// changes nothing.
        /// </summary>
        public void ApplyForegroundCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var colorValue = e.Parameter as IValueCommandParameter;
            if (colorValue != null)
            {
                var brush = colorValue.Value as Brush;
               if (brush != null)
                {
                    foreach (var cell in GetDataGrid().SelectedItems.Cells)
                    {
                        var currCellValue = (RowFormatterValue)cell.Value;

                        if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                            RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                        RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).Foreground = brush;
                        // The stored brush is kept as chosen, but a transparent one is displayed
                        // as Black so the text stays visible; GetFormattedValue applies the same
                        // fallback on rebuild.
                        currCellValue.ForeColor = brush.IsTransparent() ? Brushes.Black : brush;
                    }
                }
            }
        }

        /// <summary>
        /// Sets both the stored and displayed foreground of every selected cell to Black.
        /// </summary>
        public void ApplyDefaultForegroundCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var cell in GetDataGrid().SelectedItems.Cells)
            {
                var currCellValue = (RowFormatterValue)cell.Value;

                if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                    RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).Foreground = Brushes.Black;
                currCellValue.ForeColor = Brushes.Black;
            }
        }

        /// <summary>
        /// Stores the chosen border brush for each selected cell and redraws borders; a missing
        /// parameter or non-Brush value leaves everything unchanged.
        /// </summary>
        public void ApplyBorderCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var colorValue = e.Parameter as IValueCommandParameter;

            if (colorValue != null)
            {
                var brush = colorValue.Value as Brush;
                if (brush != null)
                {
                    foreach (var cell in GetDataGrid().SelectedItems.Cells)
                    {
                        var currCellValue = (RowFormatterValue)cell.Value;

                        if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                            RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                        RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).Border = brush;                        
                        // The whole grid is redrawn once for each selected cell, and the grid's
                        // data source must be a DataView for this cast to succeed.
                        RefreshBorders((DataView)GetDataGrid().DataSource);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the border brush of each selected cell to Transparent, redrawing the borders of the
        /// whole DataView after each cell.
        /// </summary>
        public void ApplyDefaultBorderCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var cell in GetDataGrid().SelectedItems.Cells)
            {
                var currCellValue = (RowFormatterValue)cell.Value;

                if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                    RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).Border = Brushes.Transparent;
                RefreshBorders((DataView)GetDataGrid().DataSource);
            }
        }

        /// <summary>
        /// Applies the chosen font family to each selected cell, both in its stored format and on
        /// its displayed value.
        /// </summary>
        public void CellFontFamilyCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Get the command parameter value.
            var fontFamilyValue = e.Parameter as FontFamilyValueCommandParameter;
            // A missing parameter or a null family leaves all cells unchanged.
            if (fontFamilyValue != null && fontFamilyValue.Value != null)
            {
                // Update the font family of the selection.
                foreach (var cell in GetDataGrid().SelectedItems.Cells)
                {
                    var currCellValue = (RowFormatterValue)cell.Value;

                    if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                        RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FontFamily = fontFamilyValue.Value;
                    currCellValue.FontFamily = fontFamilyValue.Value;
                }

            }
        }

        /// <summary>
        /// Applies the chosen font size to each selected cell's stored format and displayed value.
        /// </summary>
        public void CellFontSizeCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Get the command parameter value.
            var fontSizeVal = e.Parameter as DoubleValueCommandParameter;
            // A NaN size, as well as a missing parameter, leaves every cell unchanged.
            if (fontSizeVal != null && !double.IsNaN(fontSizeVal.Value))
            {

                // Update the font size of the selection.
                foreach (var cell in GetDataGrid().SelectedItems.Cells)
                {
                    var currCellValue = (RowFormatterValue)cell.Value;

                    if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                        RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FontSize = fontSizeVal.Value;
                    currCellValue.FontSize = fontSizeVal.Value;
                }
            }
        }

        /// <summary>
        /// Lowers each selected cell's font size by one point, cell by cell, and shows the new
        /// size.
        /// </summary>
        public void DecreaseFontSizeCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {           
            foreach (var currCell in GetDataGrid().SelectedItems.Cells)
            {
                var currCellValue = (RowFormatterValue)currCell.Value;

                if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                    RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                // A size below 1 is treated as unset and starts from 12, so an unset cell goes
                // from 0 to 12 and then to 11 here.
                if (RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FontSize < 1.0)
                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FontSize = 12;

                RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FontSize =
                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FontSize - 1;

                currCellValue.FontSize = RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FontSize;
            }
        }

        /// <summary>
        /// Raises each selected cell's font size by one point; an unset size starts from 12, so the
        /// first increase gives 13.
        /// </summary>
        public void IncreaseFontSizeCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {           
            foreach (var currCell in GetDataGrid().SelectedItems.Cells)
            {
                var currCellValue = (RowFormatterValue)currCell.Value;

                if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                    RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                // Same unset-size rule as DecreaseFontSizeCommandExecute: any size below 1.0 is
                // first replaced with 12.
                if (RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FontSize < 1.0)
                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FontSize = 12;

                RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FontSize =
                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FontSize + 1;

                currCellValue.FontSize = RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FontSize;
            }
        }

        #endregion

        /// <summary>
        /// Recomputes borders for every cell in the underlying table, not just the selection. It
        /// walks the table's rows in storage order, ignoring the view's sort or filter, and always
        /// assumes four columns.
        /// </summary>
        protected void RefreshBorders(DataView view)
        {
            for (int i = 0; i < view.Table.Rows.Count; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    var crntCell = view.Table.Rows[i][j] as RowFormatterValue;
                    // The right neighbour exists only for columns 0 to 2; column 3 gets null.
                    var crntRCell = j + 1 < 4 ? 
                        view.Table.Rows[i][j + 1] as RowFormatterValue : null;
                    // The lower neighbour is the same column in the next table row, or null for
                    // the last row. In a two-row table, cell (0,3) gets no right neighbour and
                    // (1,3) below it, while cell (1,0) gets (1,1) on its right and nothing below.
                    var crntDCell = i + 1 < view.Table.Rows.Count ? 
                        view.Table.Rows[i + 1][j] as RowFormatterValue : null;

                    // Each call wraps the current RowsFormat in new settings, and the first-column
                    // flag is true for LABEL cells, which GetTableFromElements always puts in
                    // column 0.
                    SetBorderOnValue(crntCell, ref _dummyBrush, new RowFormatterSettings() { RowFormatter = RowsFormat }, crntRCell, crntDCell, crntCell.Type == LTVGenum.LABEL);                    
                }
            }
        }

        /// <summary>
        /// Questo metodo serve ad applicare i bordi che il template di grid assegna. 
        /// Non sono riuscito a trovare un altro metodo di applicazione
        /// per i valori della cella all'interno di un determinato range.
        /// Avendo a disposizione un dataview caricato con i valori di RowFormatterValue si potrebbe agire sulle singole celle
        /// per aggiustare il bordo di ogni cella, sfruttando il VisibilityRange, che purtroppo è relativo solo alla ViewList e non alla Table.
        /// </summary>
        public static void SetBorderOnValue(BoardDataViewValue value, ref Brush propertiesBorder, RowFormatterSettings formatter, BoardDataViewValue rightValue, BoardDataViewValue downValue, bool firstColumn)
        {
            var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            if (entryAssembly == null)
            {
                return;  //questo è il caso in BoardData, che lancia l'assembly come dll
            }

            // Any failure while loading the library, finding the type or method, or invoking it is
            // caught and ignored, so the cell's borders simply stay as they were.
            try
            {
                string path = entryAssembly.Location;
                System.IO.FileInfo fi = new System.IO.FileInfo(path);
                string directoryPath = fi.DirectoryName;

                // The helper library is loaded from the folder that holds the entry assembly, not
                // from the normal probing paths.
                var assembly = System.Reflection.Assembly.LoadFrom(directoryPath + "\\BoardToolbox.dll");

                // Get the type to use.
                var type = assembly.GetType("BoardToolbox.Controls.DataViewAbstractControl");

                // The method is looked up by name only, so the target type must have just one
                // public method with this name.
                var mi = type.GetMethod("SetBorderOnValue");

                // A null argument is inserted as the fourth parameter between the formatter and
                // the right neighbour, so the argument list does not match this wrapper's
                // signature one to one. For a static target the first argument to Invoke is
                // ignored.
                mi.Invoke(type, new object[] { value, propertiesBorder, formatter, null, rightValue, downValue, firstColumn });
            }
            catch { }
        }

        /// <summary>
        /// Raises change notifications for the properties that bound text boxes and pickers read
        /// from the first selected cell. SummaryFunction is not part of this list.
        /// </summary>
        protected void RefreshTextBoxProperties()
        {
            NotifyPropertyChanged("DecDigits");
            NotifyPropertyChanged("PreSymbol");
            NotifyPropertyChanged("PostSymbol");
            NotifyPropertyChanged("UserTypedPreSymbol");
            NotifyPropertyChanged("TextAlignment");
            NotifyPropertyChanged("FormatNegativeNumbersWithParentheses");
        }

        /// <summary>
        /// Builds the display value for one element in one column. Labels show the element's code
        /// and description aligned left; every other column shows the fixed number 12345.6789
        /// aligned right, so only its styling changes. Stored formatting for the element and type
        /// then overrides these defaults.
        /// </summary>
        protected RowFormatterValue GetFormattedValue(Element e, LTVGenum type)
        {
            var toReturn = new RowFormatterValue()
            {
                Element = e,
                Type = type,
                FormattedValue = (type == LTVGenum.LABEL) ? e.CodeAndDesc : 12345.6789.ToString(),
                TextAlignment = (type == LTVGenum.LABEL) ? System.Windows.TextAlignment.Left : System.Windows.TextAlignment.Right,
                ColumnAttribute = new SpreadColAttribute(),
                RowAttribute = new SpreadRowAttribute()
            };

            // Looking up the element here does not add an entry, unlike the command handlers, so
            // building the table leaves RowsFormat unchanged.
            var f = RowsFormat.ContainsKey(e.Idx)
                ? RowsFormat[e.Idx].GetBasedOnType(type)
                : null;

            if (f != null)
            {
                // Transparent stored colours fall back to a White background and Black text.
                toReturn.BackColor = (!f.Background.IsTransparent()) ? f.Background : Brushes.White;
                toReturn.ForeColor = (!f.Foreground.IsTransparent()) ? f.Foreground : Brushes.Black;
                toReturn.FontSize = f.FontSize;
                toReturn.FontFamily = f.FontFamily;
                toReturn.PreSymbol = f.PreSymbol;
                toReturn.PostSymbol = f.PostSymbol;
                toReturn.IsBold = f.IsBold;
                toReturn.IsItalic = f.IsItalic;

                // A null stored alignment keeps the default chosen above, left for labels and
                // right for other columns.
                if (f.TextAlignment != null)
                {
                    toReturn.TextAlignment = (System.Windows.TextAlignment)f.TextAlignment;
                }

                // Non-label cells apply the stored decimal digits with the "N" format. With 2
                // digits, an en-US culture shows 12,345.68, and with 0 digits 12,346; -1 keeps the
                // plain ToString result 12345.6789.
                if (type != LTVGenum.LABEL)
                {
                    toReturn.FormattedValue = f.DecDigits > -1
                     ? 12345.6789.ToString("N" + f.DecDigits)
                     : 12345.6789.ToString();
                }
            }
            else
            {
                // Without stored formatting the background stays Transparent rather than the White
                // used when a format exists.
                toReturn.BackColor = Brushes.Transparent;
                toReturn.ForeColor = Brushes.Black;              
            }

            // The attributes record the column type and the element's index and description
            // alongside the display value.
            toReturn.ColumnAttribute.LTVGtype = type;
            toReturn.RowAttribute.ElementDescription = e.Description;
            toReturn.RowAttribute.ElementIdx = e.Idx;

            return toReturn;
        }

        /// <summary>
        /// Both defaults always return the normal style, whatever is selected.
        /// </summary>
        public FontStyle DefaultItalic
        {
            get
            {
                return FontStyles.Normal;
            }
        }

        public FontWeight DefaultBold
        {
            get
            {
                return FontWeights.Normal;
            }
        }

        /// <summary>
        /// Applies the margin chosen in the border picker to the selection unless
        /// _ignoreBorderPickerChanges is set.
        /// </summary>
        protected void BorderPicker_MarginChanged(object sender, PresetBorderPickerEventArgs e)
        {
            if (!_ignoreBorderPickerChanges)
            {
                ApplyBordersToSelection(e.SelectedMargin);
            }
        }

        /// <summary>
        /// Stores the given border thickness on every selected cell, replaces each displayed value
        /// with a freshly built one, and redraws borders once for the whole grid after the loop.
        /// </summary>
        protected void ApplyBordersToSelection(Thickness borders)
        {
            foreach (var currCell in GetDataGrid().SelectedItems.Cells)
            {
                var currCellValue = (RowFormatterValue)currCell.Value;

                if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                    RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                if (RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).BorderThickness == null)
                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).BorderThickness =
                        new Thickness(0, 0, 1, 1);

                RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).BorderThickness
                    = borders;

                // Each cell's display value is rebuilt from the stored format, so every other
                // stored setting is applied again along with the new thickness.
                RefreshCellValue(currCell, GetFormattedValue(currCellValue.Element, currCellValue.Type));
            }

            // After updating the cell state, refresh the border settings.
            RefreshBorders((DataView)GetDataGrid().DataSource);
        }

        /// <summary>
        /// Replaces a cell's value by clearing it first so the grid goes through a change even when
        /// it might otherwise treat the assignment as unchanged.
        /// </summary>
        protected static void RefreshCellValue(Cell cell, BoardDataViewValue value)
        {
            cell.Value = null;
            cell.Value = value;
        }

        /// <summary>
        /// Resets all formatting of the selected cells by giving each cell a new, blank CellFormat
        /// for its column type, then rebuilds the displayed values, borders and bound properties.
        /// </summary>
        protected void ClearSelection(object sender, RoutedEventArgs e)
        {
            foreach (var currCell in GetDataGrid().SelectedItems.Cells)
            {
                var currCellValue = (RowFormatterValue)currCell.Value;

                if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                    RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                // Only the CellFormat for this cell's column type is replaced; the same element's
                // other columns keep their formats.
                RowsFormat[currCellValue.Element.Idx].SetBasedOnType(currCellValue.Type, new CellFormat());

                RefreshCellValue(currCell, GetFormattedValue(currCellValue.Element, currCellValue.Type));
            }

            // Borders are redrawn after the loop, because a cleared cell can also change how its
            // left and upper neighbours draw their shared edges.
            RefreshBorders((DataView)GetDataGrid().DataSource);
            RefreshTextBoxProperties();
        }

        /// <summary>
        /// Sets the border thickness of every cell in the grid to zero, not just the selected
        /// cells, then redraws borders and refreshes the bound properties.
        /// </summary>
        protected void ClearBorders(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            // Records that are not DataRecord instances are skipped; each data record's cells all
            // get a RowFormat entry if they lack one.
            foreach (var record in GetDataGrid().Records)
            {
                var dataRecord = record as DataRecord;
                if (dataRecord != null)
                {
                    
                    foreach (var cell in dataRecord.Cells)
                    {
                        var currCellValue = (RowFormatterValue)cell.Value;

                        if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                            RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                        var currCellFormat = RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type);

                        // Only the stored thickness changes; the displayed values are not rebuilt,
                        // and RefreshBorders below applies the new borders.
                        currCellFormat.BorderThickness = new Thickness(0);

                    }
                }
            }

           RefreshBorders((DataView)GetDataGrid().DataSource);
           RefreshTextBoxProperties();

        }

        /// <summary>
        /// The getter reports the first selected cell's setting, or false when there is no grid or
        /// no selection. The setter writes the value to every selected cell and rebuilds its
        /// displayed value.
        /// </summary>
        public bool FormatNegativeNumbersWithParentheses
        {
            get
            {
                if (GetDataGrid() != null)
                {
                    // The loop returns on its first pass, so only the first selected cell is read;
                    // the lookup also adds a blank RowFormat for that cell's element if it has
                    // none.
                    foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                    {
                        var currCellValue = (RowFormatterValue)currCell.Value;

                        if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                            RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                        return RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FormatNegativeNumbersWithParentheses;
                    }
                }

                return false;
            }
            set
            {
                foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                {
                    var currCellValue = (RowFormatterValue)currCell.Value;

                    if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                        RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).FormatNegativeNumbersWithParentheses = value;
                    RefreshCellValue(currCell, GetFormattedValue(currCellValue.Element, currCellValue.Type));
                }

                RefreshBorders((DataView)GetDataGrid().DataSource);
                // The notification is raised even when nothing was selected, so bindings read the
                // getter again.
                NotifyPropertyChanged("FormatNegativeNumbersWithParentheses");
            }
        }

        /// <summary>
        /// The getter returns the first selected cell's stored post symbol, or null when there is
        /// no grid or no selection. The setter stores the value for every selected cell and
        /// rebuilds its display value from the stored format.
        /// </summary>
        public string PostSymbol
        {
            get
            {
                if (GetDataGrid() != null)
                {
                    foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                    {
                        var currCellValue = (RowFormatterValue)currCell.Value;

                        if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                            RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                        return RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).PostSymbol;
                    }
                }

                return null;
            }
            set
            {
                // The displayed value is updated first, then replaced by the value that
                // RefreshCellValue builds from the stored format.
                foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                {
                    var currCellValue = (RowFormatterValue)currCell.Value;

                    currCellValue.PostSymbol = value;

                    if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                        RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).PostSymbol = value;

                    RefreshCellValue(currCell, GetFormattedValue(currCellValue.Element, currCellValue.Type));
                }

                RefreshBorders((DataView)GetDataGrid().DataSource);
                NotifyPropertyChanged("PostSymbol");
            }
        }

        /// <summary>
        /// Decimal digits of the first selected cell, or -1 when there is no grid or no selection,
        /// which GetFormattedValue treats as no fixed digit count.
        /// </summary>
        public int DecDigits
        {
            get
            {
                if (GetDataGrid() != null)
                {
                    foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                    {
                        var currCellValue = (RowFormatterValue)currCell.Value;

                        if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                            RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                        return RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).DecDigits;
                    }
                }

                return -1;
            }
            set
            {
                // Each selected cell gets the value both on its current display value and in its
                // stored format before the display value is rebuilt.
                foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                {
                    var currCellValue = (RowFormatterValue)currCell.Value;

                    currCellValue.DecDigits = value;

                    // Labels keep their text; only value cells reformat the fixed number, for
                    // example to 12,345.7 for 1 digit in an en-US culture.
                    if(currCellValue.Type != LTVGenum.LABEL)
                        currCellValue.FormattedValue = value > -1
                            ? 12345.6789.ToString("N" + value)
                            : 12345.6789.ToString();

                    if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                        RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).DecDigits = value;

                    // The rebuilt value from GetFormattedValue is what the cell finally shows,
                    // using the DecDigits just stored.
                    RefreshCellValue(currCell, GetFormattedValue(currCellValue.Element, currCellValue.Type));
                }

                RefreshBorders((DataView)GetDataGrid().DataSource);
                NotifyPropertyChanged("DecDigits");
            }
        }

        /// <summary>
        /// Getter returns the first explicit alignment found among the selected cells. Without any,
        /// it returns LEFT when the selection is empty or holds only labels and RIGHT once any
        /// non-label cell is seen, matching the defaults in GetFormattedValue. For example, a label
        /// and a total without stored alignment give RIGHT.
        /// </summary>
        public HorizontalAlign TextAlignment
        {
            get
            {
                // Starts true and is cleared by the first non-label cell that has no stored
                // alignment.
                bool multipleValues = true;

                if (GetDataGrid() != null)
                {
                    foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                    {
                        var currCellValue = (RowFormatterValue)currCell.Value;

                        if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                            RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                        // An explicit alignment on any selected cell wins as soon as it is found,
                        // even if earlier cells had none.
                        if (RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).TextAlignment != null)
                        {
                            return BoardClientUtils.ToHorizontalAlign((System.Windows.TextAlignment)RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).TextAlignment);                           
                        }

                        if(currCellValue.Type != LTVGenum.LABEL)
                            multipleValues = false;
                    }
                }
                if (multipleValues)
                    return HorizontalAlign.LEFT;
                else
                {
                    return HorizontalAlign.RIGHT;
                }

            }
            // Converts the chosen alignment once per cell, stores it on both the display value and
            // the format, and rebuilds each cell before redrawing borders.
            set
            {
                foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                {
                    var currCellValue = (RowFormatterValue)currCell.Value;

                    currCellValue.TextAlignment = BoardClientUtils.ToTextAlignment(value);

                    if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                        RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).TextAlignment = BoardClientUtils.ToTextAlignment(value);

                    RefreshCellValue(currCell, GetFormattedValue(currCellValue.Element, currCellValue.Type));
                }

                RefreshBorders((DataView)GetDataGrid().DataSource);
                NotifyPropertyChanged("TextAlignment");
            }
        }

        /// <summary>
        /// The getter returns the first selected cell's stored prefix symbol, or null when there is
        /// no grid or no selection; the setter stores it on every selected cell and rebuilds the
        /// cell.
        /// </summary>
        public string PreSymbol
        {
            get
            {
                if (GetDataGrid() != null)
                {
                    foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                    {
                        var currCellValue = (RowFormatterValue)currCell.Value;

                        if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                            RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                        return RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).PreSymbol;
                    }
                }

                return null;
            }
            // Sets the symbol on the display value and in the stored format for each selected
            // cell, then replaces the display value with a rebuilt one.
            set
            {
                foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                {
                    var currCellValue = (RowFormatterValue)currCell.Value;

                    currCellValue.PreSymbol = value;

                    if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                        RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).PreSymbol = value;

                    RefreshCellValue(currCell, GetFormattedValue(currCellValue.Element, currCellValue.Type));
                }

                RefreshBorders((DataView)GetDataGrid().DataSource);
                NotifyPropertyChanged("PreSymbol");
            }
        }

        /// <summary>
        /// Reads the stored summary function of the first selected cell, or null without a grid or
        /// selection; unlike the other text properties, it is not refreshed by
        /// RefreshTextBoxProperties.
        /// </summary>
        public string SummaryFunction
        {
            get
            {
                if (GetDataGrid() != null)
                {
                    foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                    {
                        var currCellValue = (RowFormatterValue)currCell.Value;

                        if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                            RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                        return RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).SummaryFunction;
                    }
                }

                return null;
            }
            // Stores the summary function for every selected cell, rebuilds each displayed value
            // from the stored format and then redraws borders.
            set
            {
                foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                {
                    var currCellValue = (RowFormatterValue)currCell.Value;

                    currCellValue.PreSymbol = value;

                    if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                        RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).SummaryFunction = value;

                    RefreshCellValue(currCell, GetFormattedValue(currCellValue.Element, currCellValue.Type));
                }

                RefreshBorders((DataView)GetDataGrid().DataSource);
                NotifyPropertyChanged("SummaryFunction");
            }
        }

        /// <summary>
        /// The getter returns the first selected cell's stored user-typed pre symbol, or null when
        /// there is no grid or no selection.
        /// </summary>
        public string UserTypedPreSymbol
        {
            get
            {
                if (GetDataGrid() != null)
                {
                    foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                    {
                        var currCellValue = (RowFormatterValue)currCell.Value;

                        if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                            RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                        return RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).UserTypedPreSymbol;
                    }
                }

                return null;
            }
            // Stores the value as UserTypedPreSymbol for every selected cell, rebuilds each cell
            // from its stored format, then redraws borders and notifies.
            set
            {
                foreach (var currCell in GetDataGrid().SelectedItems.Cells)
                {
                    var currCellValue = (RowFormatterValue)currCell.Value;

                    currCellValue.PreSymbol = value;

                    if (!RowsFormat.ContainsKey(currCellValue.Element.Idx))
                        RowsFormat.Add(currCellValue.Element.Idx, new RowFormat());

                    RowsFormat[currCellValue.Element.Idx].GetBasedOnType(currCellValue.Type).UserTypedPreSymbol = value;

                    RefreshCellValue(currCell, GetFormattedValue(currCellValue.Element, currCellValue.Type));
                }

                RefreshBorders((DataView)GetDataGrid().DataSource);
                NotifyPropertyChanged("UserTypedPreSymbol");
            }
        }

        #endregion
    }
}
