using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using BoardClientLibrary;
using BoardProcedures;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager
{
    using String = System.String;

    public partial class SQLETL
    {
        /// <summary>
        /// Rows from the last query that returned any rows. It stays null until then, and the row
        /// buttons check for that.
        /// </summary>
        private DataTable m_CachedTable = null;

        #region Properties

        /// <summary>
        /// The constructor stores an ODBCDataReadProtocol in m_Protocol, and this cast relies on
        /// it.
        /// </summary>
        private ODBCDataReadProtocol Protocol { get { return (ODBCDataReadProtocol)m_Protocol; } }

        #endregion

        #region Constructor

        public SQLETL(ODBCDataReadProtocol protocol, List<DB_Group> groups, String DBName)
        {
            DataContext = this;
            Loaded += SQLETL_Loaded;

            InitializeComponent();
            
            m_DBname = DBName;

            m_Protocol = protocol;
            m_Groups = groups;

            _connectButton.ToolTip = string.Format(Localize.Me("Connect to \"{0}\""), protocol.ProtocolConnection.ConName);
            // The row buttons stay disabled until a query completes.
            _nextRowButton.IsEnabled = false;
            _backRowButton.IsEnabled = false;
        }

        private void SQLETL_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the grid is built only once, even though WPF can raise
            // Loaded again when the control re-enters the visual tree.
            Loaded -= SQLETL_Loaded;
            InitETL(FormulaEngineGrid, Protocol.Fields.Count + 2);
        }
        #endregion

        #region Functions

        #region Functional overrides from AbstractETL

        protected override void InitSpecificETL(FormulaEngineControl formulaEngineGrid, int rows)
        {
            TitleTextBox.Content = m_Protocol.Title;

            // 0 means no cached row is shown yet; rows that are shown are counted from 1.
            CurrentRow = 0;

            int line = 2;
            foreach (ODBCDataReadField field in Protocol.Fields)
            {
                // Each call receives the line counter and returns it, so each field continues
                // where the previous one stopped, on the same lines that SetDataRowToFields fills.
                line = SetTypeAndNameOnGrid(formulaEngineGrid, line, field);
            }
        }

        /// <summary>
        ///  Returns the formula engine with the read line grid upon init
        /// </summary>
        /// <returns>the formula engine control of this ETL template</returns>
        protected override FormulaEngineControl GetFormulaEngineGrid()
        {
            return FormulaEngineGrid;
        }

        /// <summary>
        /// Correct save method for this specific ETL type
        /// </summary>
        protected override void Save()
        {
            // save odbc specific
            BoardServerInterface.BoardServerInterface.DataReader_SetODBCProtocol(m_DBname, Protocol, m_Groups);
            BoardServerInterface.BoardServerInterface.DataReader_SetODBCGroups(m_DBname, m_Groups);
        }
        #endregion

        #region GUI functions

        private void ConnectClick(object sender, RoutedEventArgs e)
        {
            // The GUI stays disabled while the worker fetches the table, and both the completed
            // and the failed handlers enable it again.
            DisableGUI();

            BoardBackgroundWorker<object, DataTable> bw = new BoardBackgroundWorker<object, DataTable>();
            bw.DoWork += (o, workEvents) => workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_GetSqlDataTable(m_DBname, Protocol);

            bw.RunWorkerCompleted += (o, workEvents) =>
                {
                    EnableGUI();

                    _nextRowButton.IsEnabled = true;
                    _backRowButton.IsEnabled = true;

                    // An empty result keeps any table cached earlier, so the row buttons, which
                    // are now enabled, keep stepping through the old rows.
                    if (workEvents.Result.Rows.Count > 0)
                    {
                        // cache the table
                        m_CachedTable = workEvents.Result;

                        // Rows[0] is shown as CurrentRow 1; the row buttons use 1-based numbers
                        // and subtract one to index the table.
                        SetDataRowToFields(m_CachedTable.Rows[0]);
                        CurrentRow = 1;
                    }
                    else
                    {
                        BoardMessageBox.Show("Empty query, no rows returned.", "Server error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                };

            bw.RunWorkerFailed += (param0, param1) =>
                {
                    EnableGUI();
                    BoardMessageBox.Show("Cannot connect to database.", "Server error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                };

            bw.RunWorkerAsync();
        }

        private void BackRowButtonClicked(object sender, RoutedEventArgs e)
        {
            if (m_CachedTable == null)
            {
                return;
            }

            int currentRow = CurrentRow;
            int newRow = currentRow - 1;

            // Stepping back from row 1 wraps to the last row: with 3 rows, CurrentRow 1 gives
            // newRow 0, which becomes 3, and Rows[2] is shown.
            if (newRow == 0)
            {
                // wrap around behaviour
                newRow = m_CachedTable.Rows.Count;
            }

            SetDataRowToFields(m_CachedTable.Rows[newRow - 1]);
            CurrentRow = newRow;

            e.Handled = true;
        }

        private void NextRowButtonClicked(object sender, RoutedEventArgs e)
        {
            if (m_CachedTable == null)
            {
                return;
            }

            int currentRow = CurrentRow;
            int newRow = currentRow + 1;

            // Stepping past the last row wraps to the first: with 3 rows, CurrentRow 3 gives 4,
            // which is reset to 1, and Rows[0] is shown.
            if (newRow > m_CachedTable.Rows.Count)
            {
                // wrap around behaviour
                newRow = 1;
            }

            SetDataRowToFields(m_CachedTable.Rows[newRow - 1]);
            CurrentRow = newRow;
        }

        /// <summary>
        /// Field k (counting from 0) takes table column k and is written to column 2 of grid line k
        /// + 2. Each cell is made writable just for the write and then read-only again, and
        /// readLine advances in that last call. A null row, or a table with fewer columns than
        /// fields, blanks the remaining lines. A database NULL arrives as DBNull, whose ToString is
        /// empty, so it also shows blank.
        /// </summary>
        private void SetDataRowToFields(DataRow row)
        {
            // set fields
            int readLine = 2;
            if (row != null)
            {
                foreach (ODBCDataReadField field in Protocol.Fields)
                {
                    if (readLine - 2 < row.ItemArray.Length && row[readLine - 2] != null)
                    {
                        FormulaEngineGrid.SetReadOnly(false, readLine, 2);
                        FormulaEngineGrid.SetCellValue(row[readLine - 2].ToString(), readLine, 2);
                        FormulaEngineGrid.SetReadOnly(true, readLine++, 2);
                    }
                    else
                    {
                        FormulaEngineGrid.SetReadOnly(false, readLine, 2);
                        FormulaEngineGrid.SetCellValue(String.Empty, readLine, 2);
                        FormulaEngineGrid.SetReadOnly(true, readLine++, 2);
                    }
                }
            }
            else
            {
                foreach (ODBCDataReadField field in Protocol.Fields)
                {
                    FormulaEngineGrid.SetReadOnly(false, readLine, 2);
                    FormulaEngineGrid.SetCellValue(String.Empty, readLine, 2);
                    FormulaEngineGrid.SetReadOnly(true, readLine++, 2);
                }
            }
        }
        #endregion

        #endregion

    }
}
