/*
 * Lets a user build an ASCII read protocol backed by a connector query and save it to the server.
 * Query names come from the server into a side list, and the chosen query's fields become rows of
 * a two-column name/type table. Database items join an ordered working list through list events or
 * drag-and-drop, and each is tied to a column by a 1-based Start. On OK, MapFieldsToProtocol
 * checks that list and copies it into the protocol. Save then sends the protocol and groups to the
 * server and writes the returned index into the first empty group slot.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardSharedStructures.ServerCommunication;
using TelriVio;
using TelriVio.Settings;
using BoardUtilities;
using BoardUtilities.Globalization;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using GalaSoft.MvvmLight.Messaging;
using ExecuteRoutedEventArgs = ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs;

namespace EvvaRex.DB_Manager
{
    public partial class ConnectorReader : AbstractDBManagerControl
    {
        #region Variables

        /// <summary>
        /// The protocol being edited. Title reads and writes through it, and Save writes the mapped
        /// fields and the server index back into this same object.
        /// </summary>
        private readonly AsciiDataReadProtocol _protocol;
        /// <summary>
        /// Names already taken. A non-empty Title found here blocks saving, and the list is
        /// searched to pick the default "Untitled n" name.
        /// </summary>
        private readonly List<string> _forbiddenNames;

        private readonly string _dbName;
        /// <summary>
        /// Groups whose Items hold protocol indexes, with 0 marking a free slot. Save fills one
        /// slot and sends every group back.
        /// </summary>
        private readonly List<DB_Group> _groups;
        /// <summary>
        /// The three footer buttons are created here, set up in InitializeButtons and handed out by
        /// GetFooterButtons and GetClosingButtons.
        /// </summary>
        private readonly Button _clearButton = new Button();
        private readonly Button _cancelButton = new Button();
        private readonly Button _okButton = new Button();
        
        private readonly ConnectorListView _ctrlConnectorListView;
        
        /// <summary>
        /// Ordered working list of the selected items. It is filled from the protocol when the
        /// control initializes, changed by the add, drop, remove and clear handlers, and copied
        /// into the protocol's Fields only when MapFieldsToProtocol runs.
        /// </summary>
        private List<IMDBItem> _tmpFields = new List<IMDBItem>();

        #endregion

        #region Properties

        public Button CancelButton
        {
            get { return _cancelButton; }
        }

        #region Datagrid & Listview Binding Properties

        /// <summary>
        /// Bound to the main list. Replacing the list here raises no change notification;
        /// UpdateMainListView is what raises it.
        /// </summary>
        public List<IMDBItem> Fields
        {
            get { return _tmpFields; }
            set { _tmpFields = value; }
        }

        /// <summary>
        /// Backing field. Null means no query table is loaded, and the getter then builds a
        /// placeholder.
        /// </summary>
        private DataTable _parsedCsvTable;

        /// <summary>
        /// The default table content
        /// </summary>
        public DataTable ParsedCSVTable
        {
            // With no table set, this builds a placeholder of 150 rows named Field#1 to Field#150
            // (i runs 1 to 150) with an empty type column, so the column choices and drop targets
            // are never empty. Setting null, as happens when no query is selected, makes the next
            // read rebuild it.
            get
            {
                if (_parsedCsvTable == null)
                {
                    _parsedCsvTable = CreateCSVTable();
                    for (var i = 1; i < 151; i++)
                    {
                        var row = _parsedCsvTable.NewRow();
                        row[0] = "Field#" + i;
                        
                        _parsedCsvTable.Rows.Add(row);
                    }
                }
                return _parsedCsvTable;
            }
            set
            {
                _parsedCsvTable = value;
                NotifyPropertyChanged("ParsedCSVTable");
            }
        }

        public string Title
        {
            get
            {
                if (_protocol != null) return _protocol.Title;
                return String.Empty;
            }
            set
            {
                _protocol.Title = value;
                NotifyPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Names from the first column in row order. Index i here matches Start i + 1, so "Field#3"
        /// at index 2 maps to Start 3.
        /// </summary>
        public IList<string> CSVFields
        {
            get { return ParsedCSVTable.Rows.Cast<DataRow>().Select(row => row[0].ToString()).ToList(); }
        }

        #endregion Datagrid & Listview Binding Properties

        #endregion Properties

        #region Constructor

        /// <summary>
        /// DataContext is set first so the XAML bindings resolve to this control. Initialized is
        /// hooked before InitializeComponent because the event is raised during that call. The
        /// named child controls exist only after it returns, so their handlers are attached later.
        /// </summary>
        public ConnectorReader(AsciiDataReadProtocol p, string dbName,  List<DB_Group> groups, List<string> forbiddenNames)
        {
            DataContext = this;
            _protocol = p;
            _dbName = dbName;
            _groups = groups;
            _forbiddenNames = forbiddenNames;

            #region MessengerRegistration
            // The second argument also delivers messages of derived types. Each message reloads
            // the query list and reselects the protocol's query.
            Messenger.Default.Register<RefreshConnectorListViewMessage>(this, true, (x) =>
            {
                GetRepositoryMetadata();
            });
            #endregion

            // Loads the database's dictionary into the item list, then fills _tmpFields from the
            // fields already in the protocol. The GUI is disabled while this runs.
            Initialized += delegate
            {
                DisableGUI();
                DataDictionary items = BoardContext.Current.GetDataDictionary(dbName);
                List<MDBAbstractItem> entities = new MDBEntitiesContainer(items).List;
                MdbListView.Init(entities);

                ASCIISAPUtils.ParseProtocolAndGetFields(p, entities, _tmpFields);

                EnableGUI();
                UpdateMainListView();
            };

            InitializeComponent();

            // Items already in the working list are ignored. For a hypercube description, each
            // index from GetCubeEntityFirstVersionIdxs first pulls in the first unused,
            // non-description item with that Idx, and then the cube item itself is added.
            // Insertion keeps sort order when the protocol allows sorting.
            MdbListView.ItemAdded += (item) =>
                {
                    if (!_tmpFields.Contains((IMDBItem)item))
                    {
                        if (item.Type == DBManagerDataReaderFieldTypeEnum.HypercubeDescription)
                        {
                            MDBAsciiCube cube = (MDBAsciiCube)item;
                            foreach (int idx in cube.Cube.GetCubeEntityFirstVersionIdxs())
                            {
                                foreach (IMDBItem i in MdbListView.Items)
                                {
                                    if (i.Idx == idx && !i.IsUsed && i.Type != DBManagerDataReaderFieldTypeEnum.HypercubeDescription && i.Type != DBManagerDataReaderFieldTypeEnum.EntityDescription)
                                    {
                                        ASCIISAPUtils.InsertFieldInTheRightPlace(i, _tmpFields, ASCIISAPUtils.CanSortFields(_protocol));
                                        // Only the first matching item per cube index is added.
                                        break;
                                    }
                                }
                            }
                        }
                        ASCIISAPUtils.InsertFieldInTheRightPlace((IMDBItem)item, _tmpFields, ASCIISAPUtils.CanSortFields(_protocol));
                        UpdateMainListView();
                    }
                };

            // Unlike RemoveField_Click, this keeps the item's Start, Width and DivideBy and only
            // marks it unused.
            MdbListView.ItemRemoved += (item) =>
                {
                    _tmpFields.Remove((IMDBItem)item);
                    item.IsUsed = false;
                    UpdateMainListView();
                };

            // Dragging from the item list onto the main list repeats the ItemAdded logic and also
            // ignores null drag data. A change to one copy should be mirrored in the other.
            var dragDropSourceSettings = new SimulatedDragDrop<ListViewItem, ListView, ListView, ListView>(MdbListView.ListView, DataListViewMain);
            dragDropSourceSettings.OnDrop +=
                (sender, e) =>
                {
                    var item = (IMDBItem)e.DragDropData;
                    if (item != null && !_tmpFields.Contains(item))
                    {
                        if (item.Type == DBManagerDataReaderFieldTypeEnum.HypercubeDescription)
                        {
                            MDBAsciiCube cube = (MDBAsciiCube)item;
                            foreach (int idx in cube.Cube.GetCubeEntityFirstVersionIdxs())
                            {
                                foreach (IMDBItem i in MdbListView.Items)
                                {
                                    if (i.Idx == idx && !i.IsUsed && i.Type != DBManagerDataReaderFieldTypeEnum.HypercubeDescription && i.Type != DBManagerDataReaderFieldTypeEnum.EntityDescription)
                                    {
                                        ASCIISAPUtils.InsertFieldInTheRightPlace(i, _tmpFields, ASCIISAPUtils.CanSortFields(_protocol));
                                        break;
                                    }
                                }
                            }
                        }
                        ASCIISAPUtils.InsertFieldInTheRightPlace(item, _tmpFields, ASCIISAPUtils.CanSortFields(_protocol));
                        UpdateMainListView();
                    }
                };

            // Dropping a column name from the grid onto a field in the main list sets that field's
            // Start. Sender is the list item under the drop and is null when the drop lands
            // outside any item.
            var dragDropCustomFieldSettings = new SimulatedDragDrop<CellValuePresenter, ReadLineCSV, ListViewItem, ListView>(ReadLineCsvGrid, DataListViewMain);
            dragDropCustomFieldSettings.OnDrop +=
                (sender, e) =>
                {
                    if (sender != null)
                    {
                        var target = (MDBAsciiAbstractItem)((ListViewItem)sender).Content;
                        string fieldName = e.DragDropData as string;

                        // Counts the rows before the first whose name equals the dropped string,
                        // so a match at row 0 gives 0 and Start becomes 1. When nothing matches,
                        // the count equals the row count, and the field is left as it was.
                        var parsedIdx = ParsedCSVTable.Rows.Cast<DataRow>().TakeWhile(row => row[0].ToString() != fieldName).Count();

                        if (parsedIdx < ParsedCSVTable.Rows.Count)
                        {
                            // The stored Start is 1-based. A name at row 4 gives parsedIdx 4 and
                            // Start 5.
                            target.Start = (short)(parsedIdx + 1);
                        }
                    }
                };
            ReadLineCsvGrid.FieldLayoutInitialized += ReadLineCSVGrid_FieldLayoutInitialized;

            // The control receives the same _tmpFields list object. Its QuerySelected event drives
            // NewConnectorQuerySelected. GetRepositoryMetadata runs last because it calls into
            // this control.
            _ctrlConnectorListView = new ConnectorListView(_dbName, _protocol, _tmpFields) { Width = 316 };
            ConnectorTabItem.Content = _ctrlConnectorListView;
            _ctrlConnectorListView.QuerySelected += NewConnectorQuerySelected;
            GetRepositoryMetadata();
        }

        /// <summary>
        /// Fixes the grid widths: 545 for column 0 (the field name) and 80 for column 1 (the type).
        /// </summary>
        private static void ReadLineCSVGrid_FieldLayoutInitialized(FieldLayoutInitializedEventArgs e)
        {
            foreach (Field field in e.FieldLayout.Fields)
            {
                if (field.Index == 0)
                {
                    field.Settings.LabelWidth = 545;
                    field.Settings.CellWidth = 545;
                }
                else if (field.Index == 1)
                {
                    field.Settings.LabelWidth = 80;
                    field.Settings.CellWidth = 80;
                }
            }
        }
        
        #endregion Constructor

        #region Custom Methods

        /// <summary>
        /// Column 0 holds the name and column 1 the type, and only the type header is localized.
        /// CSVFields, the drop handler and the placeholder all read the name from column 0.
        /// </summary>
        private static DataTable CreateCSVTable()
        {
            var table = new DataTable {Columns = {new DataColumn("Field"), new DataColumn(Localize.Me("Type"))}};
            return table;
        }

        #endregion Custom EventHandlers

        #region EventHandlers

        /// <summary>
        /// Any new selection is cleared at once, so the main list never keeps a selected row.
        /// </summary>
        private void MainSelected(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DataListViewMain.SelectedIndex = -1;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The field comes from the clicked element's Tag. Its Start, Width, DivideBy and IsUsed
        /// are reset, but its Mode is kept, unlike in ClearClick.
        /// </summary>
        private void RemoveField_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var item = (IMDBItem)((FrameworkElement)sender).Tag;
            _tmpFields.Remove(item);
            item.Start = 0;
            item.Width = 0;
            item.DivideBy = 0;
            item.IsUsed = false;

            UpdateMainListView();
        }

        /// <summary>
        /// List&lt;T&gt; raises no collection events, so besides the property notification the view
        /// is refreshed by hand to pick up in-place changes.
        /// </summary>
        private void UpdateMainListView()
        {
            NotifyPropertyChanged("Fields");
            DataListViewMain.Items.Refresh();
        }

        /// <summary>
        /// Focus and select-all are queued on the dispatcher at Input priority, so they run after
        /// the current mouse-up handling instead of inside it.
        /// </summary>
        private void AutoSelectPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                tb.Dispatcher.BeginInvoke(DispatcherPriority.Input, 
                    new ThreadStart(() =>
                        {
                            tb.Focus();
                            tb.SelectAll();
                        }));
            }
        }

        #endregion Custom EventHandlers

        #region Ribbon EventHandlers

        /// <summary>
        /// After a Yes, every selected item is reset, Mode included, the list is emptied and Title
        /// is cleared through the protocol. The protocol's Fields stay unchanged until the next
        /// save.
        /// </summary>
        private void ClearClick(object sender, RoutedEventArgs e)
        {
            if (BoardMessageBox.Show("Are you sure you want to clear this protocol?",
                                "Clear Protocol", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                foreach (IMDBItem item in _tmpFields)
                {
                    item.IsUsed = false;
                    item.Start = 0;
                    item.Width = 0;
                    item.Mode = DBManagerReadTypeEnum.Normal;
                    item.DivideBy = 0;
                }

                _tmpFields.Clear();
                Title = String.Empty;
                UpdateMainListView();
            }
        }

        #endregion

        #region Save

        /// <summary>
        /// Validation in MapFieldsToProtocol runs first and can throw before any server call, so a
        /// rejected save sends nothing. The ETL notice is informational only. Tab delimiter,
        /// CSVMode and HTTPMode are always forced before the protocol is sent.
        /// </summary>
        private void Save()
        {
            MapFieldsToProtocol(false);
            if (_protocol.ETLFormulas.Count > 0)
            {
                BoardMessageBox.Show("You have an active ETL.\r\nPlease update it in order to reflect the new changes made here.", "ETL active", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            _protocol.CSVDelimiter = "\t";
            _protocol.CSVMode = true;
            _protocol.HTTPMode = true;

            // The server returns the protocol's index, which is stored on the protocol and used
            // for the group slot below.
            _protocol.Idx = BoardServerInterface.BoardServerInterface.DataReader_SetBoardConnectorProtocol(_dbName, _protocol, _groups);

            // Writes the index into the first 0 slot across all groups in order, then stops. For
            // groups [5,0,0] and [0], the first becomes [5,idx,0]. With no free slot nothing is
            // assigned, but the groups are still sent.
            bool setDone = false;
            foreach (DB_Group group in _groups)
            {
                for (int i = 0; i < group.Items.Count; i++)
                {
                    if (group.Items[i] == 0)
                    {
                        group.Items[i] = _protocol.Idx;
                        setDone = true;
                        break;
                    }
                }
                if (setDone) break;
            }
            BoardServerInterface.BoardServerInterface.DataReader_SetBoardConnectorGroups(_dbName, _groups);
        }
        #endregion

        #region Database
        /// <summary>
        /// Any failure of the query call shows a warning and leaves queries null, and the wait
        /// cursor is reset on both paths. The query whose name matches the protocol is marked used
        /// and selected; with no match, null is selected, which clears the protocol's query name.
        /// </summary>
        private void GetRepositoryMetadata()
        {
            List<BoardConnectorQuery> queries = null;
            try
            {
                MouseManager.SetWait();
                queries = BoardServerInterface.BoardServerInterface.BoardConnector_GetQueries(_dbName);
            }
            catch
            {
                BoardMessageBox.Show("Unable to detect the Board Connector Connector service.", "Server error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            MouseManager.SetToNull();

            if (queries != null)
            {
                _ctrlConnectorListView.Init(queries);

                var query = queries.FirstOrDefault(x => x.Name == _protocol.BoardConnectorQueryName);
                if (query != null) query.IsUsed = true;

                NewConnectorQuerySelected(query);
                ConnectorTabItem.Focus();
            }
            else
            {
                _ctrlConnectorListView.Init(new List<BoardConnectorQuery>());
                NewConnectorQuerySelected(null);
            }
        }

        /// <summary>
        /// Rebuilds the column table from the query's extraction metadata in server order, so each
        /// Start points into that order. Null clears the query name and the table, which brings
        /// back the 150-row placeholder. On an exception, the table and query name stay as they
        /// were. RefreshCSVFields runs on every path.
        /// </summary>
        private void NewConnectorQuerySelected(BoardConnectorQuery query)
        {
            try
            {
                MouseManager.SetWait();
                if (query != null)
                {
                    var queryMetaData = BoardServerInterface.BoardServerInterface.DataReader_ParseBoardConnectorQuery(_dbName, query.Name);
                    DataTable table = CreateCSVTable();
                    foreach (BoardConnectorField field in queryMetaData.ExtractionMetadataList)
                    {
                        var row = table.NewRow();
                        row[0] = field.FieldName;
                        row[1] = field.Type;
                        table.Rows.Add(row);
                    }
                    ParsedCSVTable = table;
                    _protocol.BoardConnectorQueryName = query.Name;
                }
                else
                {
                    _protocol.BoardConnectorQueryName = null;
                    ParsedCSVTable = null;
                }
            }
            catch (Exception)
            {
                BoardMessageBox.Show("Unable to retrieve query metadata.", "Server error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            RefreshCSVFields();
            MouseManager.SetToNull();
        }

        /// <summary>
        /// Refreshes the 'Parsed Strings' drop-down on the selected fields.
        /// </summary>
        private void RefreshCSVFields()
        {
            NotifyPropertyChanged("CSVFields");
            foreach (IMDBItem field in _tmpFields)
            {
                // Raising Start again makes each field's column drop-down resolve its value
                // against the new names.
                field.NotifyPropertyChanged("Start");
            }
        }
        #endregion

        #region Field Elements Eventhandlers

        private void ModeClick(object sender, RoutedEventArgs e)
        {
            // The item comes from the button's Tag, and ASCIISAPUtils decides the new mode.
            var item = ((Button)sender).Tag as IMDBItem;
            if (item != null)
            {
                ASCIISAPUtils.ChangeModeOnItem(_dbName, item);
                UpdateMainListView();
            }
        }

        /// <summary>
        /// Picking the third name (index 2) sets Start to 3. A name that is not found (-1), or a
        /// Start that already matches, leaves the field untouched. CSVFields is rebuilt on each
        /// call.
        /// </summary>
        private void ChangePositionFieldRefreshParsedStrings(object sender, SelectionChangedEventArgs e)
        {
            var field = (IMDBItem)((ComboBox)sender).Tag;
            if (e.AddedItems.Count > 0)
            {
                var colName = e.AddedItems[0] as string;
                var posItem = CSVFields.IndexOf(colName);
                if (posItem > -1 && field.Start != posItem + 1)
                    field.Start = (short)(posItem + 1);
            }
        } 

        #endregion Field Elements Eventhandlers

        #region Browse data

        /// <summary>
        /// Browses using the protocol's current query name and the working fields, not the saved
        /// Fields. Any exception shows a localized warning.
        /// </summary>
        private void BrowseQuery(object sender, RoutedEventArgs e)
        {
            try
            {
                ConnectorUtils.BrowseData(true, _dbName, _protocol.BoardConnectorQueryName ,_tmpFields);
            }
            catch
            {
                BoardMessageBox.Show(Localize.Me("Unable to browse data"), Localize.Me("Error"), MessageBoxButton.OK,
                    MessageBoxImage.Warning, false);
            }
        }
        #endregion Browse data

        #region OK, Cancel Handling + Clear

        /// <summary>
        /// Only the two validation exceptions are caught here; each shows its message and marks the
        /// event handled. Any other exception propagates.
        /// </summary>
        public void OKClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Save();
            }
            catch (BadFieldException exception)
            {
                BoardMessageBox.Show(exception.CustomMessage, "Connector Reader", MessageBoxButton.OK, MessageBoxImage.Warning, false);
                e.Handled = true;
            }
            catch (BadNameException)
            {
                BoardMessageBox.Show("A protocol with this name already exists.", "Connector Reader", MessageBoxButton.OK, MessageBoxImage.Warning);
                e.Handled = true;
            }
        }

        /// <summary>
        /// With ignoreException false, the title and every field are checked, and the first failure
        /// throws. Fields are cleared first, so a throw partway leaves only the fields mapped
        /// before it.
        /// </summary>
        public void MapFieldsToProtocol(bool ignoreException)
        {
            if (!ignoreException)
            {
                if (_forbiddenNames.Contains(Title) && !String.IsNullOrEmpty(Title))
                {
                    throw new BadNameException();
                }
            }

            // Clean values for cross boards before we start
            _protocol.AcrossEntityIdx = 0;
            _protocol.AcrossElementIdx = new[] { 0 };
            // With no fields selected, the protocol's Fields list is left empty.
            _protocol.Fields.Clear();
            if (_tmpFields.Count > 0)
            {
                // Sorting happens in place on _tmpFields, so the working list keeps the new order
                // afterwards.
                if (ASCIISAPUtils.CanSortFields(_protocol))
                {
                    ASCIISAPUtils.SortFields(_tmpFields);
                }

                IMDBItem prevItem = null;
                foreach (IMDBItem item in _tmpFields)
                {
                    var field = new AsciiDataReadField { Type = item.Type, Start = item.Start, Width = item.Width };
                    if (!ignoreException)
                    {
                        if (field.Start < 1)
                        {
                            throw new BadFieldException(string.Format(Localize.Me("The field {0} must be mapped to a column."), item.Name));
                        }

                        // A description must directly follow an Entity or CoefApplier code with
                        // the same Idx in the final order. For example, Entity 7 then
                        // EntityDescription 7 passes, while Entity 7 then EntityDescription 8, or
                        // a description placed first, throws.
                        if (field.Type == DBManagerDataReaderFieldTypeEnum.EntityDescription)
                        {
                            if (prevItem == null || ((prevItem.Type != DBManagerDataReaderFieldTypeEnum.Entity && prevItem.Type != DBManagerDataReaderFieldTypeEnum.CoefApplier) || prevItem.Idx != item.Idx))
                            {
                                throw new BadFieldException(string.Format(Localize.Me("The description field {0} must be preceded by a code field based on the same entity."), item.Name));
                            }
                        }
                    }
                    field.Mode = item.Mode;
                    field.DivideBy = item.DivideBy;
                    // A hypercube description stores its Idx as HyperCubeIdx, and every other type
                    // stores it as EntityIdx.
                    if (item.Type == DBManagerDataReaderFieldTypeEnum.HypercubeDescription)
                    {
                        field.HyperCubeIdx = item.Idx;
                    }
                    else
                    {
                        field.EntityIdx = item.Idx;
                    }
                    _protocol.Fields.Add(field);
                    prevItem = item;
                }
            }
            // Runs even when validation is skipped. It picks the smallest n from 1 whose "Untitled
            // n" is not taken: with "Untitled 1" and "Untitled 2" taken, the title becomes
            // "Untitled 3".
            if (String.IsNullOrEmpty(Title))
            {
                int idx = 1;
                while (_forbiddenNames.Contains("Untitled " + idx))
                {
                    idx++;
                }
                Title = "Untitled " + idx;
            }
        }

        #endregion OK, Cancel Handling + Clear

        /// <summary>
        /// Cancel gets no Click handler here; IsCancel makes the Escape key activate it.
        /// </summary>
        protected override void InitializeButtons()
        {
            _clearButton.Content = Localize.Me("Clear");
            _clearButton.Click += ClearClick;

            _okButton.Content = Localize.Me("OK");
            _okButton.Click += OKClick;

            _cancelButton.Content = Localize.Me("Cancel");
            _cancelButton.IsCancel = true;
        }

        /// <summary>
        /// Footer order is Clear, OK, Cancel. Clear is left out of the closing buttons.
        /// </summary>
        public override Button[] GetFooterButtons()
        {
            return new[] { _clearButton, _okButton, _cancelButton };
        }

        public override Button[] GetClosingButtons()
        {
            return new[] { _cancelButton, _okButton };
        }
    }
}
