/*
 * Shows how an ASCII or CSV data-reader protocol splits a source row into fields and lets the user
 * edit the ETL formulas applied to them, on the grid laid out by AbstractETL. When the control
 * loads, each protocol field gets a grid row from row 2 on, and the file list is fetched in the
 * background. Choosing a file, connecting or stepping rows calls GetNewLine, which gets one row
 * from the server or from a connector query and writes its pieces into the INPUT column. Save
 * writes the protocol and groups back to the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using BoardClientLibrary;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using BoardUtilities.Wpf.Controls;
using Infragistics.Documents.Excel;
using System.Data;
using System.Linq;

namespace EvvaRex.DB_Manager
{
	public partial class ASCIIETL
	{
		/// <summary>
		/// Loaded is hooked before the fields are assigned. The grid is only built once the control
		/// has loaded, and by then m_Protocol, m_Groups and m_DBname are set. The row buttons stay
		/// disabled until a first row has been read.
		/// </summary>
		public ASCIIETL(AsciiDataReadProtocol protocol, List<BoardSharedStructures.DBManagement.DB_Group> groups, string DBName)
		{
			// DataContext points at the control itself so XAML bindings can reach Protocol,
			// AvailableFiles and CurrentRow.
			DataContext = this;
			Loaded += ASCIIETL_Loaded;
			InitializeComponent();
			m_DBname = DBName;
			m_Protocol = protocol;
			m_Groups = groups;
            _nextRowButton.IsEnabled = false;
            _backRowButton.IsEnabled = false;
		}

        void ASCIIETL_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the grid setup run once, even if the control is loaded again.
            // The grid gets two header rows plus one row per field.
            Loaded -= ASCIIETL_Loaded;
            InitETL(FormulaEngineGrid, Protocol.Fields.Count + 2);
        }
        /// <summary>
        /// CurrentRow starts at 0 because no row has been read yet; the first fetch sets it to 1.
        /// </summary>
        protected override void InitSpecificETL(FormulaEngineControl formulaEngineGrid, int rows)
        {
            CurrentRow = 0;

            PathTextBox.Content = Protocol.Path;
            PatternTextBox.Content = Protocol.Pattern;

            RefreshFileCombo();

            // Rows 0 and 1 hold the validation condition and the column headers. Each call returns
            // the next row index.
            int i = 2;
            foreach (AsciiDataReadField field in Protocol.Fields)
            {
                i = SetTypeAndNameOnGrid(formulaEngineGrid, i, field);
            }

            NotifyPropertyChanged("Protocol");
        }
        protected override FormulaEngineControl GetFormulaEngineGrid()
        {
            return FormulaEngineGrid;
        }

        protected override void Save()
        {
            // The text protocol is sent before the null check, so Protocol is assumed non-null
            // here. Groups then go to the connector, SAP or ASCII store depending on the protocol.
            BoardServerInterface.BoardServerInterface.DataReader_SetTextProtocol(m_DBname, Protocol, m_Groups);
            if (Protocol != null)
            {
                if (Protocol.IsConnector)
                {
                    BoardServerInterface.BoardServerInterface.DataReader_SetBoardConnectorGroups(m_DBname, m_Groups);
                }
                else if (Protocol.TheobaldConnector)
                {
                    BoardServerInterface.BoardServerInterface.DataReader_SetSAPGroups(m_DBname, m_Groups);
                }
                else
                {
                    BoardServerInterface.BoardServerInterface.DataReader_SetASCIIGroups(m_DBname, m_Groups);
                }
            }
        }

        /// <summary>
        /// Returns an empty list while no protocol is set. The setter writes into Protocol.Files,
        /// so it needs a protocol.
        /// </summary>
        public List<DataReaderFile> AvailableFiles
		{
            get { return m_Protocol != null ? Protocol.Files : new List<DataReaderFile>(); }
			set
			{
				Protocol.Files = value;
				NotifyPropertyChanged("AvailableFiles");
			}
		}

        public AsciiDataReadProtocol Protocol
		{
            get { return (AsciiDataReadProtocol)m_Protocol; }
		}

		/// <summary>
		/// The GUI stays disabled while a worker asks the server for the files matching
		/// Protocol.Path and Protocol.Pattern. The completion handler stores the list and
		/// re-enables the GUI.
		/// </summary>
		private void RefreshFileCombo()
		{
            DisableGUI();
            BoardBackgroundWorker<string, List<DataReaderFile>> worker = new BoardBackgroundWorker<string, List<DataReaderFile>>();
            worker.DoWork += (o, workEvents) => { workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_GetFileList(workEvents.Argument, Protocol.Path, Protocol.Pattern); };
            worker.RunWorkerCompleted += (o, workEvents) =>
                                             {
                                                 AvailableFiles = workEvents.Result;
                                                 EnableGUI();
                                             };
            worker.RunWorkerAsync(m_DBname);
		}

		private void BackRowButtonClicked(object sender, RoutedEventArgs e)
		{
            // In file mode nothing happens until a file is chosen. The CurrentRow > 1 guard keeps
            // the row at 1 or above, since rows are counted from 1.
            if (!Protocol.HTTPMode && FilesCombo.SelectedValue == null) return;
			if (CurrentRow > 1)
			{
				ChangeRow(CurrentRow - 1);
			}
			e.Handled = true;
		}

		private void NextRowButtonClicked(object sender, RoutedEventArgs e)
		{
            if (!Protocol.HTTPMode && FilesCombo.SelectedValue == null) return;
            // No upper limit is checked here. In connector mode, a row past the end of the query
            // yields no table.
            ChangeRow(CurrentRow + 1);
			e.Handled = true;
		}

		private void ChangeRow(int newRow)
		{
			GetNewLine(newRow);
		}

		/// <summary>
		/// Reads row newRow of the current source on a worker and shows its pieces in the grid.
		/// CurrentRow and the row buttons change only when the worker completes. A failure just
		/// re-enables the GUI and keeps the previous row.
		/// </summary>
		private void GetNewLine(int newRow)
		{
			string fileName = null;
			if (FilesCombo.SelectedValue != null)
			fileName = ((BoardFile)(DataReaderFile)FilesCombo.SelectedValue).FileName;

            // Nothing is fetched without a source: a file in file mode, a URL (or a connector's
            // query) in HTTP mode, and a delimiter in CSV mode. Only the first character of the
            // delimiter is used.
            if (!Protocol.HTTPMode && fileName == null) return;
            if (Protocol.HTTPMode && string.IsNullOrEmpty(Protocol.URL) && !Protocol.IsConnector) return;
            if (Protocol.CSVMode && Protocol.CSVDelimiter.Length == 0) return;

            string url = Protocol.URL;
            // When TheobaldConnector is set, "&preview=true" is appended unless the URL already
            // contains it in any letter case. Only the CSV request below uses this url.
            if (Protocol.TheobaldConnector && !url.ToLower().Contains("&preview=true")) url += "&preview=true";
            DisableGUI();
            if (Protocol.CSVMode)
            {
                var worker = new BoardBackgroundWorker<object, CSVParseFileResponse>();
                worker.DoWork += (o, workEvents) =>
                                     {
                                         // Connector protocols run their query instead of reading
                                         // a file. In file mode the path and file name are sent.
                                         // In HTTP mode the path is null and the URL takes the
                                         // place of the file name. One row is requested, split at
                                         // the first character of the delimiter.
                                         workEvents.Result = Protocol.IsConnector ? ParseConnectorRow(newRow) : BoardServerInterface.BoardServerInterface.DataReader_ParseCSVFile(m_DBname, Protocol.HTTPMode ? null : Protocol.Path, Protocol.HTTPMode ? url : fileName, newRow, 1, Protocol.CSVDelimiter.ToCharArray().First(), Protocol.CSVFirstRowAsHeader);
                                     };
                worker.RunWorkerCompleted += (o, workEvents) =>
                {
                    // A null result, such as a connector row past the end, leaves the INPUT column
                    // as it was.
                    if (workEvents != null && workEvents.Result != null)
                    {
                        SetParsedTableToFields(workEvents.Result.DataTable);
                    }
                    CurrentRow = newRow;
                    // Back is enabled only beyond row 1. Next stays enabled after every read.
                    _backRowButton.IsEnabled = newRow > 1;
                    _nextRowButton.IsEnabled = true;
                    EnableGUI();
                };
                worker.RunWorkerFailed += (o, workEvents) =>
                {
                    EnableGUI();
                };

                worker.RunWorkerAsync();
            }
            else
            {
                var worker = new BoardBackgroundWorker<object, ParseFileResponse>();
                worker.DoWork += (o, workEvents) =>
                {
                    // In fixed-width mode the server returns the raw text of row newRow, and it is
                    // cut into fields on the client.
                    workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_ParseFile(m_DBname, Protocol.HTTPMode ? null : Protocol.Path, Protocol.HTTPMode ? Protocol.URL : fileName, newRow);
                };
                worker.RunWorkerCompleted += (o, workEvents) =>
                                                 {
                                                     SetParsedStringToFields(workEvents.Result.RowText);
                                                     CurrentRow = newRow;
                                                     _backRowButton.IsEnabled = newRow > 1;
                                                     _nextRowButton.IsEnabled = true;
                                                     EnableGUI();
                                                 };
                worker.RunWorkerFailed += (o, workEvents) =>
                                             {
                                                 EnableGUI();
                                             };

                worker.RunWorkerAsync();
            }
		}

		private void FileSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only a selection that adds exactly one DataReaderFile reloads, always from row 1.
			// Handled keeps the routed event from reaching parent handlers.
			if (e.AddedItems.Count != 1) return;
			if (e.AddedItems[0] is DataReaderFile)
			{
                var selectedFile = e.AddedItems[0] as DataReaderFile;
                if (selectedFile != null)
                {
                    GetNewLine(1);
                }
            }           
            e.Handled = true;
		}

        /// <summary>
        /// Clears the INPUT column of every field row first. It then copies the cell of the table's
        /// first row whose column index is the field's Start minus one, so Start is a 1-based
        /// column number. For example, Start 3 reads column 2. A Start of 0 or past the column
        /// count leaves the row empty but still advances j, which keeps fields and grid rows
        /// aligned.
        /// </summary>
        private void SetParsedTableToFields(DataTable table)
        {
            if (table == null) return;
            int j = 2;
            for (int i = 0; i < Protocol.Fields.Count; i++)
            {
                // Each write unlocks the cell, sets it and locks it again, so the INPUT column
                // stays read-only to the user.
                FormulaEngineGrid.SetReadOnly(false, j, 2);
                FormulaEngineGrid.SetCellValue(String.Empty, j, 2);
                FormulaEngineGrid.SetReadOnly(true, j++, 2);
            }

            j = 2;
            foreach (AsciiDataReadField field in Protocol.Fields)
            {
                var idx = field.Start - 1;
                if (idx > -1 && idx < table.Columns.Count)
                {
                    FormulaEngineGrid.SetReadOnly(false, j, 2);
                    FormulaEngineGrid.SetCellValue(table.Rows[0][idx].ToString(), j, 2);
                    FormulaEngineGrid.SetReadOnly(true, j++, 2);
                }
                else
                {
                    j++;
                }
            }            
        }

        /// <summary>
        /// Cuts a fixed-width line into fields by Start (1-based) and Width, trimming trailing
        /// spaces. A null line leaves every INPUT cell empty after the clearing loop.
        /// </summary>
        private void SetParsedStringToFields(String file)
        {
            int j = 2;
            for (int i = 0; i < Protocol.Fields.Count; i++)
            {
                FormulaEngineGrid.SetReadOnly(false, j, 2);
                FormulaEngineGrid.SetCellValue(String.Empty, j, 2);
                FormulaEngineGrid.SetReadOnly(true, j++, 2);
            }
            if (file != null)
            {
                j = 2;
                foreach (AsciiDataReadField field in Protocol.Fields)
                {
                    if (field.Width > 0 && field.Start > 0 && file.Length >= field.Start)
                    {
                        // Width is shortened when a field runs past the end of the line. Take an
                        // 8-character line. Start 3, Width 4 gives 8 > 6, so the width stays 4 and
                        // characters 3 to 6 are shown. Start 6, Width 5 gives 8 > 10, which is
                        // false, so the width becomes 8 - 6 + 1 = 3, the last three characters.
                        var stringWidth = file.Length > field.Start - 1 + field.Width ? field.Width : file.Length - field.Start + 1;

                        FormulaEngineGrid.SetReadOnly(false, j, 2);
                        FormulaEngineGrid.SetCellValue(file.Substring(field.Start - 1, stringWidth).TrimEnd(), j, 2);
                        FormulaEngineGrid.SetReadOnly(true, j++, 2);
                    }
                    else
                    {
                        // Fields with no width, no start, or a start past the end of the line show
                        // an empty cell.
                        FormulaEngineGrid.SetReadOnly(false, j, 2);
                        FormulaEngineGrid.SetCellValue(String.Empty, j, 2);
                        FormulaEngineGrid.SetReadOnly(true, j++, 2);
                    }
                }
            }
        }

        /// <summary>Row newRow (from 1) of a connector protocol's query, as a one-row table; null past its end.</summary>
        private CSVParseFileResponse ParseConnectorRow(int newRow)
        {
            // Runs on the worker thread. The whole query is executed on every call, and only the
            // requested row is kept.
            var query = BoardServerInterface.BoardServerInterface.BoardConnector_GetQueries(m_DBname).Find(x => x.Name == Protocol.BoardConnectorQueryName);
            var rows = BoardServerInterface.BoardServerInterface.ExecuteQuery(m_DBname, AdaptersFactoryForClient.GetAdapter(query), query, query.Connection);
            if (newRow > rows.Rows.Count) return null;
            // Clone copies the columns but no rows, so the result is a one-row table with the
            // query's schema.
            var table = rows.Clone();
            table.ImportRow(rows.Rows[newRow - 1]);
            return new CSVParseFileResponse { DataTable = table };
        }

		private void ConnectClick(object sender, RoutedEventArgs e)
		{
			// Loads the first row of the current source.
			GetNewLine(1);
		}
	}
}
