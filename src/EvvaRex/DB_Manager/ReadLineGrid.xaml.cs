/*
 * Draws a read line as a grid of single-character cells, 50 per row, so a packed text can be shown
 * one character per cell and a span of it can be selected with the mouse or from code. Row 0 holds
 * five headers that each span ten columns, column 0 of each later row labels its 50-position
 * range, and cell (r, c) stands for 1-based position (r - 1) * 50 + c. Each cell's Border Tag
 * holds its selected flag: clicks, drags, SelectThisRange and DeselectGrid write it, and
 * CalculateMinMax and GetSelectionBounds read it back. InitReadLineGrid or PutString must run
 * before the other methods, because those two build the cells that everything else scans.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BoardUtilities;

namespace EvvaRex.DB_Manager
{
    public partial class ReadLineGrid : UserControl
    {
        #region Private fields
        /// <summary>
        /// ListView passed to InitReadLineGrid; it is kept only so that PutString can rebuild the
        /// grid with the same one.
        /// </summary>
        private ListView m_DropZone;
        /// <summary>
        /// First cell clicked in the current selection. DeselectGrid(true) spares it, so a drag
        /// always spans from this cell to the cell under the pointer.
        /// </summary>
        private Border m_SelectionStart;
        /// <summary>
        /// Set when the left button goes down on an already selected cell, and while it is true,
        /// mouse moves leave the selection alone. The next click on an unselected cell clears it.
        /// </summary>
        private bool m_Dragging = false;
        #endregion

        public ReadLineGrid()
        {
            InitializeComponent();
        }

        #region Functions

        /// <summary>
        /// Rebuilds the grid from scratch, so any earlier cells, text and selection are lost. rows
        /// counts the header row too: rows = 4 gives a 20-pixel header and three 16-pixel data rows
        /// covering positions 1 to 150, next to a 50-pixel label column and 50 cell columns.
        /// </summary>
        public void InitReadLineGrid(int rows, ListView drop)
        {
            m_DropZone = drop;

            // clear every element
            MainGrid.Children.Clear();
            MainGrid.RowDefinitions.Clear();
            MainGrid.ColumnDefinitions.Clear();

            // make the rows and columns
            RowDefinition rowDef = new RowDefinition();
            rowDef.Height = new GridLength(20);
            MainGrid.RowDefinitions.Add(rowDef);

            for (int i = 1; i < rows; i++)
            {
                rowDef = new RowDefinition();
                rowDef.Height = new GridLength(16);
                MainGrid.RowDefinitions.Add(rowDef);
            }

            ColumnDefinition columnDef = new ColumnDefinition();
            columnDef.Width = new GridLength(50);
            MainGrid.ColumnDefinitions.Add(columnDef);

            for (int i = 1; i <= 50; i++)
            {
                columnDef = new ColumnDefinition();
                columnDef.Width = new GridLength(16);
                MainGrid.ColumnDefinitions.Add(columnDef);
            }

            // The headers start at columns 1, 11, 21, 31 and 41 and span ten columns each, and
            // column 0 of row 0 gets no cell.
            CreateReadLineCell("01-10", 0, 1, true);
            CreateReadLineCell("11-20", 0, 11, true);
            CreateReadLineCell("21-30", 0, 21, true);
            CreateReadLineCell("31-40", 0, 31, true);
            CreateReadLineCell("41-50", 0, 41, true);

            // create cells, row by row
            for (int i = 1; i < rows; i++)
            {
                for (int j = 0; j <= 50; j++)
                {
                    // Row i covers positions i*50 - 49 to i*50, so row 2 is labelled 51-100.
                    if (j == 0)
                    {
                        // left header
                        CreateReadLineCell((i*50 - 49) + "-" + (i*50), i, j, false);
                    }
                    else
                    {
                        // normal
                        CreateReadLineCell(" ", i, j, false);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one bordered TextBlock and places it at (row, column). Tag starts as false and
        /// always holds a bool, which the casts in the handlers and in CalculateMinMax rely on.
        /// Only data cells (row and column above 0) get mouse handlers, so headers and labels can't
        /// be selected by hand.
        /// </summary>
        private void CreateReadLineCell(string text, int row, int column, bool header)
        {
            var content = new TextBlock();
            content.FontSize = 12;
            content.Text = text;

            var cell = new Border();
            cell.BorderBrush = Brushes.Gray;
            cell.BorderThickness = new Thickness(1);
            cell.Child = content;
            content.HorizontalAlignment = HorizontalAlignment.Stretch;
            content.VerticalAlignment = VerticalAlignment.Stretch;

            cell.Tag = false;

            if (header)
            {
                Grid.SetColumnSpan(cell, 10);

            }
            else if (column > 0 && row > 0)
            {
                // for mouse selection
                content.MouseMove += (sender, e) =>
                    {
                        // Dragging with the button down reselects from m_SelectionStart to this
                        // cell. Everything else is cleared, this cell is marked, and then every
                        // data cell strictly between the first and last marked cells in reading
                        // order is filled in. For example, a start at (1,48) with the pointer at
                        // (2,3) also marks (1,49), (1,50), (2,1) and (2,2).
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            if (!m_Dragging)
                            {
                                DeselectGrid(true);
                                cell.Background = Brushes.LightBlue;
                                cell.Tag = true;

                                // Do the current grid calculation to select all cells between the two
                                short minRow = short.MaxValue, maxRow = 0, minCol = 100, maxCol = 0;
                                CalculateMinMax(ref minRow, ref maxRow, ref minCol, ref maxCol);

                                foreach (UIElement el in MainGrid.Children)
                                {
                                    if (el is Border)
                                    {
                                        Border borderTest = el as Border;
                                        int c = Grid.GetColumn(borderTest);
                                        int r = Grid.GetRow(borderTest);

                                        if (c > 0 && r > 0)
                                        {
                                            // The comparisons are strict, so the two end cells are
                                            // covered only by the marks they already carry. With a
                                            // single marked cell, maxRow stays 0 and nothing is
                                            // added.
                                            bool afterStart = r > minRow || (r == minRow && c > minCol);
                                            bool beforeEnd = r < maxRow || (r == maxRow && c < maxCol);

                                            if (afterStart && beforeEnd)
                                            {
                                                borderTest.Background = Brushes.LightBlue;
                                                borderTest.Tag = true;
                                            }
                                        }
                                    }
                                }
                                e.Handled = true;
                            }
                        }
                    };

                // for click selection
                content.MouseLeftButtonDown += (sender, arg) =>
                    {
                    // if not already selected, select and set the starting point
                    if (!(bool)cell.Tag)
                    {
                        // A click on an unselected cell starts a new one-cell selection anchored
                        // here. A click on a cell that is already selected only sets m_Dragging,
                        // which keeps the selection and stops mouse moves from redrawing it.
                        DeselectGrid(false);
                        cell.Background = Brushes.LightBlue;
                        cell.Tag = true;
                        m_SelectionStart = cell;
                        m_Dragging = false;
                    }
                    else
                    {
                        m_Dragging = true;
                    }
                        arg.Handled = true;
                    };
            }

            // Put in place cell
            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, column);
            // Children are added row by row, left to right, so a scan of MainGrid.Children visits
            // the cells in reading order; PutString and CalculateMinMax depend on this.
            MainGrid.Children.Add(cell);
        }

        /// <summary>
        /// Turns a 1-based start and a width into one (row, column) pair per position. A position
        /// divisible by 50 falls on column 50 of the row above the one that integer division gives:
        /// 50 maps to (1,50), 51 to (2,1) and 5 to (1,5).
        /// </summary>
        private List<TypedPair<int, int>> FromStartWidthToCellPosition(int start, int width)
        {
            List<TypedPair<int,int>> XYStartPoints = new List<TypedPair<int, int>>();

            // calculate start point but from zero
            for (int i = 0; i < width; i++)
            {
                int pos = start + i;
                int rowStart = pos / 50;
                int colStart = pos % 50;

                if (colStart == 0)
                {
                    rowStart--;
                    colStart = 50;
                }

                XYStartPoints.Add(new TypedPair<int, int>(rowStart + 1, colStart));
            }

            //X is row, Y is column
            return XYStartPoints;
        }

        /// <summary>
        /// Selects the given text, on this grid with this linestart and linewidth
        /// </summary>
        /// <param name="start">the position in the read line</param>
        /// <param name="width">the position with this length</param>
        public void SelectThisRange(int start, int width)
        {
            // A zero width returns before anything is cleared, so the previous selection stays
            // visible.
            if (width == 0)
            {
                return;
            }

            List<TypedPair<int, int>> startPoints = FromStartWidthToCellPosition(start, width);

            // The old selection is cleared before marking, m_SelectionStart included, so the
            // result is exactly the requested span.
            DeselectGrid(false);

            foreach (var pos in startPoints)
            {
                int X = pos.First;
                int Y = pos.Second;

                // Each position rescans all the children to find its cell, and a position that has
                // no matching data cell marks nothing.
                foreach (UIElement el in MainGrid.Children)
                {
                    if (el is Border)
                    {
                        var borderTest = el as Border;
                        var c = Grid.GetColumn(borderTest);
                        var r = Grid.GetRow(borderTest);
                        if (c > 0 && Y == c && X == r && r > 0)
                        {
                            borderTest.Background = Brushes.LightBlue;
                            borderTest.Tag = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the selected flag and the background of every Border, headers and labels
        /// included. With keepFirst set, the anchor cell keeps its mark.
        /// </summary>
        private void DeselectGrid(bool keepFirst)
        {
            foreach (UIElement el in MainGrid.Children)
            {
                if (el is Border)
                {
                    var borderTest = el as Border;

                    // mind the cast!
                    if (!keepFirst || borderTest != m_SelectionStart)
                    {
                        borderTest.Tag = false;
                        borderTest.Background = null;
                    }
                }
            }
        }

        /// <summary>
        /// The outer start position on the line, thus respecting the rest of the width
        /// </summary>
        /// <returns>the start and the width of the selection</returns>
        public TypedPair<short, short> GetSelectionBounds()
        {
            // Returns the 1-based start position and the width of the span from the first to the
            // last marked cell. For example, (1,48) to (2,3) gives start 48 and width (3 + 50) -
            // 48 + 1 = 6.
            short minRow = short.MaxValue, maxRow = 0, minCol = 100, maxCol = 0;
            CalculateMinMax(ref minRow, ref maxRow, ref minCol, ref maxCol);

            // calculate the endings of these cells on a one continuous row
            // calculate start point but from zero
            int start = minCol + (minRow - 1)*50;
            int width = (maxCol + (maxRow - 1)*50) - start + 1;
            // With one marked cell, maxRow and maxCol stay 0 and the width comes out negative
            // (start 5 gives -54), so a single cell is reported with width 1.
            if (width < 0)
            {
                width = 1;
            }

            return new TypedPair<short, short>((short) start, (short) width);
        }

        /// <summary>
        /// Puts the packed string representation of the data into the read line.
        /// </summary>
        /// <param name="text"></param>
        public void PutString(string text)
        {
            // Sizes the grid at text.Length / 50 + 2 rows, which leaves at least one free cell
            // after the text: 120 characters give 4 rows, that is 150 cells. The cap of 500 rows
            // allows at most 24,950 cells, so longer text is cut off and gets no end marker.
            if (text != null)
            {
                int textIndex = 0;

                InitReadLineGrid(Math.Min((text.Length / 50 + 2), 500), m_DropZone);

                foreach (UIElement el in MainGrid.Children)
                {
                    if (el is Border)
                    {
                        var borderTest = el as Border;
                        var c = Grid.GetColumn(borderTest);
                        var r = Grid.GetRow(borderTest);

                        if (c > 0 && r > 0)
                        {
                            // Writes one character per data cell in reading order, then a pilcrow
                            // in the next cell to mark the end. The scan stops at the cell after
                            // that and leaves the rest blank.
                            if (textIndex <= text.Length - 1)
                            {
                                ((TextBlock)borderTest.Child).Text = text[textIndex++] + "";
                            }
                            else if (textIndex == text.Length)
                            {
                                ((TextBlock)borderTest.Child).Text = "¶";
                                textIndex++;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // A null text gives an empty grid of five data rows.
                InitReadLineGrid(6, m_DropZone);
            }
        }

        /// <summary>
        /// Finds the marked data cells and returns, through the ref arguments, the first one in
        /// reading order as min and the last as max. Cells are visited in reading order, so the
        /// first marked cell takes the min branch and each later one moves max forward. Because of
        /// the else, a cell taken as min is never also max. Callers must seed min with high values
        /// and max with 0.
        /// </summary>
        private void CalculateMinMax(ref short minRow, ref short maxRow, ref short minCol, ref short maxCol)
        {
            foreach (UIElement el in MainGrid.Children)
            {
                if (el is Border)
                {
                    var borderTest = el as Border;

                    if ((bool)borderTest.Tag)
                    {
                        short c = (short)Grid.GetColumn(borderTest);
                        short r = (short)Grid.GetRow(borderTest);

                        if (r > 0 && c > 0)
                        {
                            if (r < minRow || r <= minRow && c <= minCol)
                            {
                                minCol = c;
                                minRow = r;
                            }
                            else if (r > maxRow || r >= maxRow && c >= maxCol)
                            {
                                maxCol = c;
                                maxRow = r;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
