/*
 * Builds a text-read protocol from SAP query metadata: the user picks a stored connection and a
 * query, then maps database items onto the query's output columns by position. On initialization
 * the database's items are loaded into MDBListView, and fields already stored on the protocol are
 * matched into m_TmpFields, the working list that the main list view shows through Fields.
 * Drag-drop, the item-added event and the column pickers add items to m_TmpFields or set their
 * 1-based Start column, and RemoveField_Click and ClearClick undo this. OK copies m_TmpFields into
 * m_Protocol.Fields through MapFieldsToProtocol, validates them, and sends the protocol and group
 * slots to the server. Browse runs a preview extraction on a background worker and shows the rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;

namespace EvvaRex.DB_Manager
{
	public partial class SAPReader : AbstractDBManagerControl
	{
		#region Members

        /// <summary>
        /// Protocol being edited. Title, URL and CSVDelimiter read and write it directly, and Save
        /// sends it to the server after its Fields are rebuilt.
        /// </summary>
        private readonly AsciiDataReadProtocol m_Protocol;

        /// <summary>
        /// Working list of chosen items in output order. MapFieldsToProtocol reads only this list,
        /// so edits made here reach the protocol only when the fields are mapped on OK.
        /// </summary>
        private List<IMDBItem>         m_TmpFields = new List<IMDBItem>();
		/// <summary>
		/// Titles that may not be reused. They are checked on save and used to pick a free
		/// "Untitled n" default.
		/// </summary>
		private readonly List<string>   m_ForbiddenNames;
        private readonly Button         m_ClearButton  = new Button();
		/// <summary>
		/// Cancel button, also returned among the closing buttons.
		/// </summary>
		public readonly Button          _cancelButton = new Button();
        private readonly Button         m_OkButton     = new Button();
        private readonly string m_DBname;
        /// <summary>
        /// Groups whose item slots hold protocol indexes. Save writes the new protocol index into
        /// the first slot that is zero.
        /// </summary>
        private readonly List<DB_Group> m_Groups;
        private List<TheobaldConnection>   _theobaldConnections;
        /// <summary>
        /// Backing store for ParsedCSVTable. Null makes the getter build a placeholder table.
        /// </summary>
        private DataTable m_ParsedCsvTable;

		#endregion

		#region CTORS

		/// <summary>
		/// Points bindings at the control itself, stores the inputs and hooks events. The
		/// Initialized handler is attached before InitializeComponent so it is in place when the
		/// control raises Initialized; only then are the item list, the existing fields and the
		/// connections loaded.
		/// </summary>
		public SAPReader(AsciiDataReadProtocol p, string DBName, List<DB_Group> groups, List<string> forbiddenNames)
		{
            DataContext       = this;
            m_Protocol        = p;
            m_DBname          = DBName;
            m_Groups          = groups;
            m_ForbiddenNames  = forbiddenNames;

            Initialized += delegate
            {
                // The GUI stays disabled while the dictionary is read and the stored fields are
                // matched, and connections are loaded only after it is enabled again.
                DisableGUI();
                DataDictionary dd = BoardContext.Current.GetDataDictionary(DBName);
                List<MDBAbstractItem> list = new MDBEntitiesContainer(dd).List;
                MDBListView.Init(list);

                // Fills m_TmpFields from the fields already stored on the protocol, matched
                // against the item list just shown.
                ASCIISAPUtils.ParseProtocolAndGetFields(p, list, m_TmpFields);
                EnableGUI();

                // Setting TheobaldConnections orders the protocol's saved connection first.
                InitSAPConnections();
                UpdateMainListView();
            };
            InitializeComponent();

            // Runs when an item is added from the item list and is not already chosen. For a
            // hypercube item, each entity index the cube reports first brings in the first unused
            // plain item with that index; descriptions and other cubes are skipped. The cube
            // itself is inserted after these. Example: a cube over entities 3 and 7 adds the first
            // unused item with Idx 3 and the first with Idx 7, then the cube.
            MDBListView.ItemAdded += (item =>
            {
                if (!m_TmpFields.Contains((IMDBItem)item))
                {
                    if (item.Type == DBManagerDataReaderFieldTypeEnum.MDBAscii)
                    {
                        var cube = (MDBAsciiCube)item;
                        foreach (int idx in cube.Cube.GetCubeEntityFirstVersionIdxs())
                        {
                            foreach (IMDBItem field in MDBListView.Items)
                                if (field.Idx == idx && !field.IsUsed && field.Type != DBManagerDataReaderFieldTypeEnum.MDBAscii && field.Type != DBManagerDataReaderFieldTypeEnum.DescriptionAlone)
                                {
                                    // Insertion is sorted only when the protocol allows it, and
                                    // break keeps this to one item per entity index.
                                    ASCIISAPUtils.InsertFieldInTheRightPlace(field, m_TmpFields, ASCIISAPUtils.CanSortFields(m_Protocol));
                                    break;
                                }
                        }
                    }
                    ASCIISAPUtils.InsertFieldInTheRightPlace((IMDBItem)item, m_TmpFields, ASCIISAPUtils.CanSortFields(m_Protocol));
                    UpdateMainListView();
                }

            });
            // Drops the item and clears its used flag but, unlike RemoveField_Click, leaves Start,
            // Width and DivideBy as they are.
            MDBListView.ItemRemoved += (item =>
            {
                m_TmpFields.Remove((IMDBItem)item);
                item.IsUsed = false;
                UpdateMainListView();
            });
            // Dragging from the item list onto the main list repeats the ItemAdded logic. A null
            // payload or an item that is already chosen is ignored.
            var drag1 = new SimulatedDragDrop<ListViewItem, ListView, ListView, ListView>(MDBListView.ListView, Data_ListViewMain);
            drag1.OnDrop += ((sender, e) =>
            {
                IMDBItem item = (IMDBItem)e.DragDropData;
                if (item != null && !m_TmpFields.Contains(item))
                {
                    if (item.Type == DBManagerDataReaderFieldTypeEnum.MDBAscii)
                    {
                        var cube = (MDBAsciiCube)item;
                        foreach (int idx in cube.Cube.GetCubeEntityFirstVersionIdxs())
                        {
                            foreach (IMDBItem field in MDBListView.Items)
                                if (field.Idx == idx && !field.IsUsed && field.Type != DBManagerDataReaderFieldTypeEnum.MDBAscii && field.Type != DBManagerDataReaderFieldTypeEnum.DescriptionAlone)
                                {
                                    ASCIISAPUtils.InsertFieldInTheRightPlace(field, m_TmpFields, ASCIISAPUtils.CanSortFields(m_Protocol));
                                    break;
                                }
                        }
                    }
                    ASCIISAPUtils.InsertFieldInTheRightPlace(item, m_TmpFields, ASCIISAPUtils.CanSortFields(m_Protocol));
                    UpdateMainListView();
                }
            });


            // Dragging a column name from the metadata grid onto a row of the main list maps that
            // row's field to the column. Its Start becomes the column's 1-based position in
            // ParsedCSVTable, found by counting the rows before the first row whose Name matches.
            // Example: dropping the name from the third row sets Start to 3.
            var drag2 = new SimulatedDragDrop<Infragistics.Windows.DataPresenter.CellValuePresenter, ReadLineCSV, ListViewItem, ListView>(ReadLineCSVGrid, Data_ListViewMain);
            drag2.OnDrop += ((sender, e) =>
            {
                if (sender != null)
                {
                    var field = (MDBAsciiAbstractItem)((ListViewItem)sender).Content;
                    string fieldName = e.DragDropData as string;
                    var indexOfItem = ParsedCSVTable.Rows.Cast<DataRow>().TakeWhile(row => row[0].ToString() != fieldName).Count();
                    if (indexOfItem > -1)
                    {
                        field.Start = (short)(indexOfItem + 1);
                    }
                }
            });

            // Choosing a query in the query list loads its column metadata, and the grid event
            // sets fixed column widths.
            SAPListView.QuerySelected += NewSAPQuerySelected;
            ReadLineCSVGrid.FieldLayoutInitialized += ReadLineCSVGrid_FieldLayoutInitialized;
        }

        /// <summary>
        /// Clears any selection in the main list as soon as one is made, so its rows never stay
        /// selected.
        /// </summary>
        private void MainSelected(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                Data_ListViewMain.SelectedIndex = -1;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Unmaps the field whose button was pressed. It leaves m_TmpFields, and its position,
        /// width and divisor are reset so a later re-add starts unmapped.
        /// </summary>
        private void RemoveField_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var field = (IMDBItem)((FrameworkElement)sender).Tag;

            m_TmpFields.Remove(field);
            field.Start         = 0;
            field.Width         = 0;
            field.DivideBy      = 0;
            field.IsUsed        = false;

            UpdateMainListView();
        }
        /// <summary>
        /// Raises the Fields change and forces the main list to re-read its items, because Fields
        /// keeps returning the same list object after in-place edits.
        /// </summary>
        private void UpdateMainListView()
        {
            NotifyPropertyChanged("Fields");
            Data_ListViewMain.Items.Refresh();
        }
        /// <summary>
        /// Selects the whole text of a clicked text box. Focus and selection are queued at Input
        /// priority so they run after the current mouse-up handling.
        /// </summary>
        private void AutoSelectPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var field = (IMDBItem)((FrameworkElement)sender).Tag;
            var tb = sender as TextBox;
            if (tb != null)
            {
                tb.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (ThreadStart)(() =>
                {
                    tb.Focus();
                    tb.SelectAll();
                }));
            }
        }
        /// <summary>
        /// After confirmation, resets every chosen field to unmapped with Mode back to Code,
        /// empties the list and clears the title. The protocol's stored Fields stay as they are
        /// until the next MapFieldsToProtocol.
        /// </summary>
        private void ClearClick(object sender, RoutedEventArgs e)
        {
            if (BoardMessageBox.Show("Are you sure you want to clear this protocol?", "Clear Protocol", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                foreach (IMDBItem field in m_TmpFields)
                {
                    field.IsUsed     = false;
                    field.Start      = 0;
                    field.Width      = 0;
                    field.Mode       = DBManagerReadTypeEnum.Code;
                    field.DivideBy   = 0;
                }
                m_TmpFields.Clear();
                Title = string.Empty;
                UpdateMainListView();
            }
        }
        /// <summary>
        /// Saves. A validation failure is shown and the event is marked handled, and any other
        /// exception passes to the caller.
        /// </summary>
        public void OKClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Save();
            }
            catch (BadFieldException ex)
            {
                BoardMessageBox.Show(ex.CustomMessage, "SAP Reader", MessageBoxButton.OK, MessageBoxImage.Exclamation, false);
                e.Handled = true;
            }
            catch (BadNameException)
            {
                BoardMessageBox.Show("A protocol with this name already exists.", "SAP Reader", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Copies m_TmpFields into m_Protocol.Fields in order. With ignoreException false it
        /// enforces three rules: the title is not forbidden, every field has a Start of at least 1,
        /// and each description-only field directly follows a Code or Master field on the same
        /// entity index. With true, these checks are skipped. In both cases an empty title becomes
        /// the first free "Untitled n".
        /// </summary>
        public void MapFieldsToProtocol(bool ignoreException)
        {
            // An empty title passes here and is given a default name below.
            if (!ignoreException && m_ForbiddenNames.Contains(Title) && !string.IsNullOrEmpty(Title))
                throw new BadNameException();

            // The across settings are reset to entity 0 and a single element 0 on every call.
            m_Protocol.AcrossEntityIdx = 0;
            m_Protocol.AcrossElementIdx = new int[] {0};

            // The stored field list is rebuilt from the chosen fields; with none, it is left empty.
            m_Protocol.Fields.Clear();
            if (m_TmpFields.Count > 0)
            {
                // Sorting happens in m_TmpFields itself, so the on-screen order changes too.
                if (ASCIISAPUtils.CanSortFields(m_Protocol))
                    ASCIISAPUtils.SortFields(m_TmpFields);

                IMDBItem previousField = null;
                foreach (IMDBItem item in m_TmpFields)
                {
                    AsciiDataReadField field = new AsciiDataReadField
                                                   {
                                                       Type = item.Type,
                                                       Start = item.Start,
                                                       Width = item.Width
                                                   };

                    if (!ignoreException)
                    {
                        // Start is 1-based, and 0 means unmapped. A throw here leaves
                        // m_Protocol.Fields holding only the fields before this one.
                        if (field.Start < 1)
                        {
                            throw new BadFieldException(string.Format(Localize.Me("The field {0} must be mapped to a column."), item.Name));
                        }
                        
                        if (field.Type == DBManagerDataReaderFieldTypeEnum.DescriptionAlone)
                        {
                            // Example: a Code field with Idx 5 followed by a description with Idx
                            // 5 passes. A description that comes first, follows another
                            // description, or follows a Code field with Idx 6 throws.
                            if (previousField == null || (!(previousField.Type == DBManagerDataReaderFieldTypeEnum.Code || previousField.Type == DBManagerDataReaderFieldTypeEnum.Master)) || previousField.Idx != item.Idx)
                            {
                                throw new BadFieldException(string.Format(Localize.Me("The description field {0} must be preceded by a code field based on the same entity."), item.Name));
                            }
                        }
                    }
                    field.Mode      = item.Mode;
                    field.DivideBy  = item.DivideBy;
                    // Hypercube items store their index as HyperCubeIdx, and every other type
                    // stores it as EntityIdx.
                    if (item.Type == DBManagerDataReaderFieldTypeEnum.MDBAscii)
                        field.HyperCubeIdx = item.Idx;
                    else
                        field.EntityIdx = item.Idx;

                    m_Protocol.Fields.Add(field);
                    // Kept for the description check on the next field.
                    previousField = item;
                }
            }

            if (string.IsNullOrEmpty(Title))
            {
                // Example: if "Untitled 1" and "Untitled 2" are forbidden, the title becomes
                // "Untitled 3".
                int i = 1;
                while (m_ForbiddenNames.Contains("Untitled " + i))
                {
                    i++;
                }
                Title = "Untitled " + i;
            }
        }

		/// <summary>
		/// Validates and maps the fields, warns if ETL formulas exist, then sends the protocol to
		/// the server and stores the returned index on it. A validation exception stops this before
		/// any server call.
		/// </summary>
		private void Save()
		{
            MapFieldsToProtocol(false);

            if (m_Protocol.ETLFormulas.Count > 0)
            {
                BoardMessageBox.Show("You have an active ETL.\r\nPlease update it in order to reflect the new changes made here.", "ETL active", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            
            m_Protocol.Idx = BoardServerInterface.BoardServerInterface.DataReader_SetTextProtocol(m_DBname, m_Protocol, m_Groups);

            // The new index goes into the first zero slot found across the groups in order, and
            // only there. If no slot is zero, the groups are sent unchanged. Example: groups
            // [4,0,0] and [0] with new index 9 become [4,9,0] and [0].
            bool found = false;
            foreach (DB_Group dbGroup in m_Groups)
            {
                for (int i = 0; i < dbGroup.Items.Count; i++)
                    if (dbGroup.Items[i] == 0)
                    {
                        dbGroup.Items[i] = m_Protocol.Idx;
                        found = true;
                        break;
                    }
                if (found)
                    break;
			}

            BoardServerInterface.BoardServerInterface.DataReader_SetSAPGroups(m_DBname, m_Groups);
		}
	    /// <summary>
	    /// Clear and OK get their Click handlers here; Cancel gets only IsCancel and no handler.
	    /// </summary>
	    protected override void InitializeButtons()
	    {
            m_ClearButton.Content = Localize.Me("Clear");
            m_ClearButton.Click += ClearClick;

            m_OkButton.Content = Localize.Me("OK");
            m_OkButton.Click += OKClick;

            _cancelButton.Content = Localize.Me("Cancel");
            _cancelButton.IsCancel = true;
        }

        /// <summary>
        /// The footer order is Clear, OK, Cancel, while the closing buttons are Cancel and OK only.
        /// </summary>
        public override Button[] GetFooterButtons()
        {
            return new[] { m_ClearButton, m_OkButton, _cancelButton };
        }
        public override Button[] GetClosingButtons()
        {
            return new[] { _cancelButton, m_OkButton };
        }

	    #endregion
        #region Properties

        /// <summary>
        /// Extraction URL of the chosen query, set from query metadata and read by Browse. Reads
        /// fall back to empty when there is no protocol, but the setter needs one.
        /// </summary>
        public string URL
        {
            get
            {
                if (m_Protocol != null)
                    return m_Protocol.URL;
                return string.Empty;
            }
            set
            {
                m_Protocol.URL = value;
                NotifyPropertyChanged("URL");
            }
        }

        /// <summary>
        /// Title stored on the protocol. Reads fall back to empty without a protocol, but the
        /// setter needs one.
        /// </summary>
        public string Title
        {
            get
            {
                if (m_Protocol != null)
                    return m_Protocol.Title;
                return string.Empty;
            }
            set
            {
                m_Protocol.Title = value;
                NotifyPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Resolved on each read by matching the protocol's saved connection name against
        /// TheobaldConnections, so it is null when no listed connection has that name.
        /// </summary>
        public TheobaldConnection SelectedTheobaldConnection
        {
            get
            {
                return TheobaldConnections.FirstOrDefault(x => x.Name == m_Protocol.TheobaldConnectionName);
            }
            set
            {
                // same is true when the new name equals the stored one. It is forced false while
                // the combo shows nothing, so the first selection still loads the query list.
                // Metadata is fetched only when same is false.
                bool same = (value == null && m_Protocol.TheobaldConnectionName == null) || (value != null && m_Protocol.TheobaldConnectionName == value.Name);
                if (_connectionsCombo.SelectedItem == null) same = false;

                m_Protocol.TheobaldConnectionName = value != null ? value.Name : null;
                _connectButton.ImageSourceLarge = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/TelriVio;component/DortaDex/Common/Images/connect.png"));
                if (!same)
                    GetRepositoryMetadata();

                NotifyPropertyChanged("SelectedTheobaldConnection");
            }
        }
        /// <summary>
        /// The getter never returns null. The setter stores a copy with the protocol's saved
        /// connection first, then the rest by name. Example: with saved "B" and connections A, B,
        /// C, the order is B, A, C.
        /// </summary>
        public List<TheobaldConnection> TheobaldConnections
        {
            get { return _theobaldConnections ?? (_theobaldConnections = new List<TheobaldConnection>()); }
            set
            {
                _theobaldConnections = value != null ? value.OrderBy(x => x.Name != m_Protocol.TheobaldConnectionName).ThenBy(x => x.Name).ToList() : null;
                NotifyPropertyChanged("TheobaldConnections");
            }
        }

        /// <summary>
        /// On a server failure the error is shown and the previous list is kept, because the
        /// assignment never runs.
        /// </summary>
        private void InitSAPConnections()
        {
            try
            {
                TheobaldConnections = BoardServerInterface.BoardServerInterface.DataReader_TheobaldGetConnections(m_DBname);
            }
            catch (Exception)
            {
                BoardMessageBox.Show("Unable to retrieve SAP connections.", "Server error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        
        /// <summary>
        /// Tells bindings that CSVFields changed, and that each chosen field's Start did, so the
        /// column pickers re-match their selection against the new column names.
        /// </summary>
        private void RefreshCSVFields()
        {
            NotifyPropertyChanged("CSVFields");
            foreach (IMDBItem mdb in m_TmpFields)
            {
                mdb.NotifyPropertyChanged("Start");
            }
        }

        /// <summary>
        /// Loads the queries for the selected connection into the query list. The query stored on
        /// the protocol is marked used and selected through NewSAPQuerySelected. With no
        /// connection, or after a server failure, the list is emptied and the stored query is
        /// cleared.
        /// </summary>
        private void GetRepositoryMetadata()
        {
            SAPRepositoryMetadata repositoryMetadata = null;
            try
            {
                MouseManager.SetWait();
                if (SelectedTheobaldConnection != null)
                {
                    repositoryMetadata = BoardServerInterface.BoardServerInterface.DataReader_GetSAPQueries(m_DBname, SelectedTheobaldConnection.URL);
                }
            }
            catch
            {
                BoardMessageBox.Show("Unable to detect the Tessera SAP Connector service.", "Server error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            // The wait cursor is reset after the try whether or not the call failed.
            MouseManager.SetToNull();

            if (repositoryMetadata != null)
            {
                var queries = repositoryMetadata.RepositoryMetadataList.Select(query => new SAPQuery
                                                                                            {
                                                                                                Query     = query.Name,
                                                                                                IsUsed    = query.Name == m_Protocol.TheobaldQuery,
                                                                                                Created   = query.Created,
                                                                                                LastChange= query.LastChange,
                                                                                                LastRun   = query.LastRun,
                                                                                                Type      = query.Type
                                                                                            }).ToList();
                SAPListView.Init(queries);
                var defaultQuery = queries.FirstOrDefault(x => x.IsUsed);
                NewSAPQuerySelected(defaultQuery != null ? defaultQuery.Query : null);

                _SAPTabItem.Focus();
            }
            else
            {
                SAPListView.Init(new List<SAPQuery>());
                NewSAPQuerySelected(null);
            }
        }
        /// <summary>
        /// Sets fixed label and cell widths by column position: 265, 80, 85 and 95 for positions 1
        /// to 4, and 100 for every other position, including position 0, the Name column.
        /// </summary>
        private static void ReadLineCSVGrid_FieldLayoutInitialized(Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            // For each field...
            foreach (var field in e.FieldLayout.Fields)
            {
                // Set the column widths.
                if (field.Index == 1)
                {
                    field.Settings.LabelWidth = 265;
                    field.Settings.CellWidth = 265;
                }
                else if (field.Index == 2)
                {
                    field.Settings.LabelWidth = 80;
                    field.Settings.CellWidth = 80;
                }
                else if (field.Index == 3)
                {
                    field.Settings.LabelWidth = 85;
                    field.Settings.CellWidth = 85;
                }
                else if (field.Index == 4)
                {
                    field.Settings.LabelWidth = 95;
                    field.Settings.CellWidth = 95;
                }
                else
                {
                    field.Settings.LabelWidth = 100;
                    field.Settings.CellWidth = 100;
                }
            }
        }

        /// <summary>
        /// Loads column metadata for a query into ParsedCSVTable, one row per output column, and
        /// stores the query name and base URL on the protocol. A null query or no connection clears
        /// both and resets the table, whose getter then rebuilds the placeholder rows. A server
        /// failure is shown and leaves the previous state.
        /// </summary>
        private void NewSAPQuerySelected(string query)
        {
            try
            {
                MouseManager.SetWait();
                if (query != null && SelectedTheobaldConnection != null)
                {
                    SAPQueryMetaData sqMetaData = BoardServerInterface.BoardServerInterface.DataReader_ParseSAPQuery(m_DBname, SelectedTheobaldConnection.URL, query);

                    var dt = CreateCSVTable();
                    foreach (SerializableExtractionMetadata mdata in sqMetaData.ExtractionMetadataList)
                    {
                        var newRow         = dt.NewRow();
                                            newRow[0]  = mdata.Name;
                                            newRow[1]  = mdata.Description;
                                            // Type names lose the "System." prefix, so
                                            // "System.String" shows as "String".
                                            newRow[2]  = mdata.DotNetType.Replace("System.", "");
                                            newRow[3]  = mdata.AbapType;
                                            newRow[4]  = mdata.CharLength;
                    dt.Rows.Add(newRow);
                    }

                    ParsedCSVTable = dt;
                    m_Protocol.TheobaldQuery = query;
                    URL = sqMetaData.BaseURL;
                }
                else
                {
                    m_Protocol.TheobaldQuery = null;
                    URL = null;
                    ParsedCSVTable = null;
                }
            }
            catch (Exception)
            {
                BoardMessageBox.Show("Unable to retrieve query metadata.", "Server error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // Runs even after a failure, so the column pickers and Start bindings refresh either
            // way.
            RefreshCSVFields();
            MouseManager.SetToNull();
        }
	    /// <summary>
	    /// Five text columns. Column 0, Name, is the one that drops and CSVFields match against.
	    /// </summary>
	    private static DataTable CreateCSVTable()
	    {
	        return new DataTable
	               {
	                   Columns =
	                   {
	                       new DataColumn("Name"), 
	                       new DataColumn(Localize.Me("Description")),
	                       new DataColumn(Localize.Me(".NET Type")),
	                       new DataColumn(Localize.Me("ABAP Type")),
	                       new DataColumn(Localize.Me("Char Length"))
	                   }
	               };
	    }


        /// <summary>
        /// The list shown in the main view. The setter replaces the working list without raising a
        /// change notification.
        /// </summary>
        public List<IMDBItem> Fields
        {
            get { return m_TmpFields; }
            set { m_TmpFields = value; }
        }

        /// <summary>
        /// Never returns null. When unset, it builds 150 placeholder rows named "Field#1" to
        /// "Field#150", so fields can be mapped by position before a query is chosen. Setting null
        /// therefore brings the placeholders back on the next read.
        /// </summary>
        public DataTable ParsedCSVTable
        {
            get
            {
                if (m_ParsedCsvTable == null)
                {
                    m_ParsedCsvTable = CreateCSVTable();

                    // generate fields
                    const int maxNumberOfFields = 150;
                    for (int i = 1; i < maxNumberOfFields + 1; i++)
                    {
                        var newRow = m_ParsedCsvTable.NewRow();
                        newRow[0] = "Field#" + i;
                        m_ParsedCsvTable.Rows.Add(newRow);
                    }
                }
                return m_ParsedCsvTable;
            }
            set
            {
                m_ParsedCsvTable = value;
                NotifyPropertyChanged("ParsedCSVTable");
            }
        }

        /// <summary>
        /// Passes the mode change for the clicked field to the helper, then redraws.
        /// </summary>
        private void ModeClick(object sender, RoutedEventArgs e)
        {
            var field = ((FrameworkElement)sender).Tag as IMDBItem;
	        if (field != null)
	        {
                ASCIISAPUtils.ChangeModeOnItem(m_DBname, field);
	            UpdateMainListView();
	        }
        }

        /// <summary>
        /// Opens the connection editor for the combo's current connection, or with none selected.
        /// OK saves the edited connection, reloads the list and selects the saved connection by
        /// name. Delete removes the currently selected connection and reloads the list.
        /// </summary>
        private void NewOrEditSAPConnection(object sender, ExecuteRoutedEventArgs e)
        {
            var editAndNewSAPConnectionWindow = new EditSAPConnectionWindow(_connectionsCombo.SelectedItem as TheobaldConnection);
            var modalWindow = new TelriVio.BoardModalWindow(editAndNewSAPConnectionWindow, editAndNewSAPConnectionWindow.OkButton, editAndNewSAPConnectionWindow.CancelButton, editAndNewSAPConnectionWindow.DeleteButton)
                                  {
                                      Title = Localize.Me("SAP Connection")
                                  };

            modalWindow.WindowClosed += delegate(object snd, TelriVio.DialogCloseEventArgs args)
            {
                if (args.ClickedClosingButton == editAndNewSAPConnectionWindow.OkButton)
                { // we save the windows
                    BoardServerInterface.BoardServerInterface.DataReader_TheobaldSaveConnection(m_DBname, editAndNewSAPConnectionWindow.Connection);
                    InitSAPConnections();
                    SelectedTheobaldConnection = TheobaldConnections.FirstOrDefault(x => x.Name == editAndNewSAPConnectionWindow.Connection.Name);
                    NotifyPropertyChanged("SelectedTheobaldConnection");
                }
                else if (args.ClickedClosingButton == editAndNewSAPConnectionWindow.DeleteButton)
                { // We delete the connection
                    BoardServerInterface.BoardServerInterface.DataReader_TheobaldRemoveConnection(m_DBname, SelectedTheobaldConnection);
                    InitSAPConnections();
                    NotifyPropertyChanged("SelectedTheobaldConnection");
                }
            };
            
            modalWindow.ShowDialog();
        }


        /// <summary>
        /// Delimiter stored on the protocol as a one-character string and converted in each
        /// direction. Reads give Tab when there is no protocol.
        /// </summary>
        public CSVDelimiter CSVDelimiter
        {
            get
            {
                if (m_Protocol != null)
                    return m_Protocol.CSVDelimiter.ToCSVDelimiter();
                return CSVDelimiter.Tab;
            }
            set
            {
                m_Protocol.CSVDelimiter = value.ToChar().ToString();
                NotifyPropertyChanged("CSVDelimiter");
            }
        }


        /// <summary>
        /// Sets the field's 1-based Start from the column name chosen in its picker; for example,
        /// the fourth name in CSVFields gives Start 4. Names not found in the list, and picks that
        /// match the current Start, change nothing.
        /// </summary>
        private void ChangePositionFieldRefreshParsedStrings(object sender, SelectionChangedEventArgs e)
        {
            var field = (IMDBItem)((FrameworkElement)sender).Tag;
            if (e.AddedItems.Count > 0)
            {
                var value = e.AddedItems[0] as string;
                var index = CSVFields.IndexOf(value);
                if (index > -1 && field.Start != index + 1)
                    field.Start = (short)(index + 1);
            }
        }

        /// <summary>
        /// Column names taken from column 0 of ParsedCSVTable in row order, built as a new list on
        /// every read. A name's position here plus 1 is a field's Start.
        /// </summary>
        public IList<string> CSVFields
        {
            get
            {
                if (ParsedCSVTable != null)
                    return ParsedCSVTable.Rows.Cast<DataRow>().Select(row => row[0].ToString()).ToList();
                return null;
            }
        }

        private void BrowseQuery(object sender, RoutedEventArgs e)
        {
            Browse(true);
        }
        private void BrowseTable(object sender, RoutedEventArgs e)
        {
            Browse(false);
        }
        /// <summary>
        /// Previews the query. With onlySelectedFields, every chosen field must be mapped first.
        /// "&amp;preview=true" is appended to the URL unless it is already there in any letter
        /// case. The server parses the result on a background worker while the GUI stays disabled
        /// until the worker ends.
        /// </summary>
        private void Browse(bool onlySelectedFields)
        {
            if (onlySelectedFields)
            {
                foreach (IMDBItem item in m_TmpFields)
                {
                    if (item.Start < 1)
                    {
                        BoardMessageBox.Show(string.Format(Localize.Me("The field {0} must be mapped to a column."), item.Name), Localize.Me("Server error"), MessageBoxButton.OK, MessageBoxImage.Exclamation, false);
                        return;
                    }
                }
            }
            if (SelectedTheobaldConnection != null && !string.IsNullOrEmpty(m_Protocol.URL))
            {
                DisableGUI();
                string url = m_Protocol.URL;
                if (!url.ToLower().Contains("&preview=true"))
                    url += "&preview=true";
                var backgroundWorker = new BoardSilverlightSharedStructures.BoardBackgroundWorker<object, CSVParseFileResponse>();
                backgroundWorker.DoWork += (o, workEvents) => { workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_ParseCSVFile(m_DBname, null, url, 1, 100, CSVDelimiter.ToChar(), m_Protocol.CSVFirstRowAsHeader); };
                backgroundWorker.RunWorkerCompleted += (o, workEvents) =>
                {
                    EnableGUI();
                    if (workEvents.Result != null && workEvents.Result.DataTable.Rows.Count > 0)
                    {
                        DataTable dataTable;
                        if (onlySelectedFields)
                        {
                            // Builds one column per chosen field, named after the field. A name
                            // that is already present gets a space appended for each column it
                            // matches, so names stay distinct. Example: two fields named "Amount"
                            // give columns "Amount" and "Amount ".
                            dataTable = new DataTable();
                            foreach (IMDBItem item in m_TmpFields)
                            {
                                string columnName = item.Name;
                                foreach (DataColumn c in dataTable.Columns)
                                {
                                    if (columnName == c.ColumnName)
                                        columnName += " ";
                                }
                                dataTable.Columns.Add(columnName);
                            }
                            // Each row copies the source column at Start minus 1 into the field's
                            // column. A Start past the source's column count leaves that cell
                            // empty.
                            int nbColumns = workEvents.Result.DataTable.Columns.Count;
                            foreach (DataRow row in workEvents.Result.DataTable.Rows)
                            {
                                DataRow newRow = dataTable.NewRow();
                                int i = 0;
                                foreach (IMDBItem item in m_TmpFields)
                                {
                                    if (item.Start - 1 < nbColumns)
                                    {
                                        newRow[i] = row[item.Start - 1];
                                    }
                                    i++;
                                }
                                dataTable.Rows.Add(newRow);
                            }
                        }
                        else
                        {
                            // The full table shows every column that the query returned.
                            dataTable = workEvents.Result.DataTable;
                        }
                        var browseWindow = new BrowseWindow(dataTable);
                        var w = new TelriVio.BoardModalWindow(browseWindow, browseWindow.Close) { Title = Localize.Me("SAP Result") };
                        w.ShowDialog(800, 600, true);
                    }
                    else
                        BoardMessageBox.Show("No rows returned.", "Server error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                };
                // A failed worker re-enables the GUI before reporting the error.
                backgroundWorker.RunWorkerFailed += (o, workEvents) =>
                {
                    EnableGUI();
                    BoardMessageBox.Show(Localize.Me("Unable to execute the browse"), Localize.Me("Server error"), MessageBoxButton.OK, MessageBoxImage.Exclamation, false);
                };
                backgroundWorker.RunWorkerAsync();
            }
            else
                BoardMessageBox.Show("You must first select a connection and configure a query.", "Server error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

		#endregion

	}
}
