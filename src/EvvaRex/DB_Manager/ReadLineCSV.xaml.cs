/*
 * Shows a DataTable in a read-only Infragistics grid. Assigning CSVTable runs ValuesChanged, which
 * rebinds the grid to the table's DefaultView. OnInitialized sets the grid up so rows cannot be
 * edited, added, deleted or selected, while columns can still be resized and moved. The grid's
 * field-layout event is passed on to outside subscribers through FieldLayoutInitialized.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Interaction logic for ReadLineCSV.xaml
    /// </summary>
    public partial class ReadLineCSV : UserControl
    {
        public ReadLineCSV()
        {
            InitializeComponent();
            
        }

        public DataTable CSVTable
        {
            get { return (DataTable)this.GetValue(CSVTableProperty); }
            set { this.SetValue(CSVTableProperty, value); }
        }

        public static readonly DependencyProperty CSVTableProperty =
          DependencyProperty.Register("CSVTable", typeof (DataTable), typeof (ReadLineCSV),
                new PropertyMetadata(ValuesChanged));

        /// <summary>
        /// Runs on every change of CSVTable, including a change to null.
        /// </summary>
        private static void ValuesChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only for ReadLineCSV, but the as-cast plus null check
            // skips any other sender.
            var host = dpo as ReadLineCSV;
            if (host != null)
            {
                DataTable updatedDataTable = e.NewValue as DataTable;
                
                // A null table binds the view of a new empty table, so clearing the property
                // empties the grid instead of leaving the previous rows showing.
                host.XamCSVDataGrid.DataSource = updatedDataTable != null ? updatedDataTable.DefaultView : new DataTable().DefaultView;
            }
        }

        /// <summary>
        /// Runs once the XAML content is built, so XamCSVDataGrid already exists here.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            //Configure Field settings
            XamCSVDataGrid.FieldSettings.AllowResize = true;
            XamCSVDataGrid.FieldSettings.AllowEdit = false;
            XamCSVDataGrid.FieldLayoutSettings.AllowDelete = false;
            XamCSVDataGrid.FieldLayoutSettings.AllowAddNew = false;
            XamCSVDataGrid.FieldLayoutSettings.HighlightAlternateRecords = true;
            // Selection is turned off for fields, records and cells alike, leaving the grid as
            // display only.
            XamCSVDataGrid.FieldLayoutSettings.SelectionTypeField = SelectionType.None;
            XamCSVDataGrid.FieldLayoutSettings.SelectionTypeRecord = SelectionType.None;
            XamCSVDataGrid.FieldLayoutSettings.SelectionTypeCell = SelectionType.None;
            XamCSVDataGrid.FieldSettings.LabelClickAction = LabelClickAction.Nothing;
            XamCSVDataGrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.Yes;
            XamCSVDataGrid.FieldLayoutSettings.RecordSelectorLocation = RecordSelectorLocation.None;

            // Field Layout - Cell & Label setting
            XamCSVDataGrid.FieldSettings.EditorType = typeof(XamTextEditor);
            // Labels and cells share the same width of 100 so each header lines up over its
            // values.
            XamCSVDataGrid.FieldSettings.LabelWidth = 100;
            XamCSVDataGrid.FieldSettings.CellWidth = 100;
            XamCSVDataGrid.FieldSettings.CellContentAlignment = CellContentAlignment.LabelAboveValueAlignRight;

            XamCSVDataGrid.GroupByAreaLocation = GroupByAreaLocation.None;
        }
        /// <summary>
        /// Event handler for when the field layout has been initialized
        /// </summary>
        public delegate void FieldLayoutInitializedHandler(FieldLayoutInitializedEventArgs e);
        public event FieldLayoutInitializedHandler FieldLayoutInitialized;

        private void XamCSVDataGrid_OnFieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Raised only when someone has subscribed; the handler gets just the event args, not
            // the grid as sender.
            if (FieldLayoutInitialized != null)
                FieldLayoutInitialized(e);
        }
    }
}
