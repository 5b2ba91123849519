/*
 * Shows a DataTable read-only in a grid and can export that grid to an Excel file. OnInitialized
 * configures the grid and binds it to the DefaultView of the table set by either constructor. The
 * export uses .xlsx only when the detected Office version is Office12 or Office14 and .xls
 * otherwise. It opens the written file afterwards unless no Microsoft Office is found. Close
 * exposes the close button as a one-element array, built anew on each read.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using TelriVio;
using BoardUtilities;
using Microsoft.Win32;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.ExcelExporter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Documents.Excel;
using System.IO.Compression;
using BoardUtilities.Globalization;
using BoardServerInterface;
using System.Windows.Media.Effects;
using BoardClientLibrary;

namespace EvvaRex.DB_Manager
{
	/// <summary>
	/// Interaction logic for BrowseWindow.xaml
	/// </summary>
	public partial class BrowseWindow : System.Windows.Controls.UserControl
	{
		private readonly DataTable m_Table;
		private readonly string m_DrillDownText;

		#region PUBLIC METHODS

		public BrowseWindow(DataTable table, string drillDownText)
		{
			m_Table = table;
			m_DrillDownText = drillDownText;
			// m_Table is assigned first, since OnInitialized binds the grid to it.
			InitializeComponent();
		}

		/// <summary>
		/// Without drill-down text, DrillText stays null and the Excel button is hidden.
		/// </summary>
		public BrowseWindow(DataTable table)
		{
			m_Table = table;
			InitializeComponent();
			_excelButton.Visibility = Visibility.Collapsed;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// Rows cannot be edited, added or deleted, but columns can be resized and moved, and
			// fields, records and cells allow extended selection.
			XamBrowseDataGrid.FieldSettings.AllowResize = true;
			XamBrowseDataGrid.FieldSettings.AllowEdit = false;
			XamBrowseDataGrid.FieldLayoutSettings.AllowDelete = false;
			XamBrowseDataGrid.FieldLayoutSettings.AllowAddNew = false;
			XamBrowseDataGrid.FieldLayoutSettings.HighlightAlternateRecords = true;
			XamBrowseDataGrid.FieldLayoutSettings.SelectionTypeField = SelectionType.Extended;
			XamBrowseDataGrid.FieldLayoutSettings.SelectionTypeRecord = SelectionType.Extended;
			XamBrowseDataGrid.FieldLayoutSettings.SelectionTypeCell = SelectionType.Extended;
			XamBrowseDataGrid.FieldSettings.LabelClickAction = LabelClickAction.SelectField;
			XamBrowseDataGrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.Yes;
			XamBrowseDataGrid.FieldLayoutSettings.RecordSelectorLocation = RecordSelectorLocation.None;
			XamBrowseDataGrid.FieldSettings.EditorType = typeof(XamTextEditor);
			XamBrowseDataGrid.FieldSettings.LabelWidth = 100;
			XamBrowseDataGrid.FieldSettings.CellWidth = 100;
			XamBrowseDataGrid.FieldSettings.CellContentAlignment = CellContentAlignment.LabelAboveValueAlignCenter;
			XamBrowseDataGrid.GroupByAreaLocation = GroupByAreaLocation.Default;

			// The grid reads the table through its DefaultView, so any sort or filter already set
			// on that view applies here.
			XamBrowseDataGrid.DataSource = m_Table.DefaultView;
		}

		#endregion

		#region PUBLIC PROPERTIES

		public string DrillText
		{
			get
			{
				return m_DrillDownText;
			}
		}

		public System.Windows.Controls.Button[] Close
		{
			get
			{
				return new System.Windows.Controls.Button[] { this._closeButton };
			}
		}
		#endregion

		#region PRIVATE METHODS

        private void _excelButton_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
		{
			try
			{
				OfficeVersion version = BoardClientUtils.FindOfficeVersion(OfficeApplication.Excel);

				string filename = "Excel Workbooks (*.xls)|*.xls";
				WorkbookFormat format = WorkbookFormat.Excel97To2003;

				// For example, Office12 gives an .xlsx filter with Excel2007 format, while any
				// other version, including NoOffice, keeps the .xls Excel97To2003 default.
				if (version == OfficeVersion.Office14 || version == OfficeVersion.Office12)
				{
					filename = "Excel Workbooks (*.xlsx)|*.xlsx";
					format = WorkbookFormat.Excel2007;
				}

				//Export to Excel
				SaveFileDialog sfd = new SaveFileDialog
				{
					Title = Localize.Me("Export to Excel"),
					Filter = filename,
					FilterIndex = 1,
					OverwritePrompt = true
				};

				if (sfd.ShowDialog() == true)
				{
					DataPresenterExcelExporter DPExport = new DataPresenterExcelExporter();
					DPExport.Export(this.XamBrowseDataGrid, sfd.FileName, format);

					//without Microsoft Office, only write the file
					if (version == OfficeVersion.OpenOffice || version == OfficeVersion.NoOffice)
						return;

					try
					{
						var openWorkbook = new Process();
						openWorkbook.StartInfo.FileName = sfd.FileName;
						// Launches the exported file by its path; a failure here only reports that
						// Excel could not be run, since the file is already written.
						openWorkbook.Start();
					}
					catch
					{
						BoardMessageBox.Show("The export was successful but it's impossibile to run Excel.",
											 "Export failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}
				}
			}
			catch
			{
				// Catches any failure from version detection, the save dialog or the export
				// itself.
				BoardMessageBox.Show("Export to Excel failed.",
					 "Export failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		#endregion
	}
}
