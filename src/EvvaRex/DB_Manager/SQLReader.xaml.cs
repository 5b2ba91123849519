/*
 * Edits one SQL data-read protocol in a WPF panel: it maps data-dictionary items (entities,
 * measures, cubes and extra-option columns) onto columns of SQL tables and builds the SELECT the
 * protocol reads with. The ODBC constructor serves plain SQL and DrillThrough protocols, picked by
 * the protocol's runtime type, and the ROLAP constructor serves DataMart protocols tied to one
 * cube version. OnInitialized loads the connection list and data dictionary in the background,
 * then ParseProtocolAndGetFields rebuilds the working field list from the saved protocol.
 * Connecting to a connection lists its tables and reloads the tables the protocol already uses,
 * and each table is drawn on a canvas. Dragging fields between tables adds joins, and dragging a
 * field onto the main list maps it. The working list m_TmpFields, the table map m_SQLTables and
 * m_Protocol are shared by every handler, and Save copies them into the protocol and, when asked,
 * to the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BoardBaseClasses;
using BoardDBConnection;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardSilverlightSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.CommandWpf;
using BoardClientLibrary;
using BoardServerInterface;

namespace EvvaRex.DB_Manager
{
    public partial class SQLReader : AbstractDBManagerControl
    {
        #region Form controls

        /// <summary>
        /// Sets the labels on the footer buttons and wires Clear and OK; Cancel has no handler here
        /// and only gets IsCancel, so the hosting window decides what Cancel does.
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

        public override Button[] GetFooterButtons()
        {
            return new Button[] { _clearButton, _okButton, _cancelButton };
        }

        /// <summary>
        /// Marks Cancel as the Escape button and OK as the Enter button before handing them to the
        /// host, with Cancel placed first.
        /// </summary>
        public override Button[] GetClosingButtons()
        {
            _cancelButton.IsCancel = true;
            _okButton.IsDefault = true;
            return new Button[] { _cancelButton, _okButton };
        }

        /// <summary>
        /// Paired with EnableGUI around every background server call in this class: it shows the
        /// wait cursor and locks the connection combo, the footer buttons and the title while a
        /// request runs.
        /// </summary>
        protected override void DisableGUI()
        {
            MouseManager.SetWait();
            base.DisableGUI();
            RDBComboBox.IsEnabled = false;
            _clearButton.IsEnabled = false;
            _okButton.IsEnabled = false;
            _cancelButton.IsEnabled = false;
            TitleTextBox.IsEnabled = false;
        }

        /// <summary>
        /// Undoes DisableGUI, except that a DataMart protocol keeps its title box locked, because
        /// that title is derived from the cube name and version in the ROLAP constructor.
        /// </summary>
        protected override void EnableGUI()
        {
            MouseManager.SetToNull();
            base.EnableGUI();
            RDBComboBox.IsEnabled = true;
            _clearButton.IsEnabled = true;
            _okButton.IsEnabled = true;
            _cancelButton.IsEnabled = true;
            
            if (m_ProtocolType != DataReadProtocolType.DataMart)
                TitleTextBox.IsEnabled = true;
        }

        #endregion Form controls
        #region Variables

        /// <summary>
        /// Data dictionary of the current database; it stays null until the background load in
        /// OnInitialized finishes, so handlers that index its entities depend on that load.
        /// </summary>
        private DataDictionary m_DD;
        /// <summary>
        /// Working list of dictionary items shown in the main grid; its order becomes the output
        /// field order that Save writes, once SortFields has run.
        /// </summary>
        private List<MDBODBCAbstractItem> m_TmpFields = new List<MDBODBCAbstractItem>();
        /// <summary>
        /// Tables currently drawn on the canvas, keyed by library and table name; the join drawing,
        /// the position saving and the check-box updates all look tables up here.
        /// </summary>
        private readonly Dictionary<TableHeader, SQLTable> m_SQLTables = new Dictionary<TableHeader, SQLTable>();
        private ODBCDataReadProtocol m_Protocol;
        private readonly List<DB_Group> m_Groups;
        /// <summary>
        /// Fixed by the constructor used: SqlServer or DrillThrough from the ODBC constructor,
        /// DataMart from the ROLAP one; it selects sorting, the MoreOpt handling and the server
        /// call in Save.
        /// </summary>
        private readonly DataReadProtocolType m_ProtocolType;
        /// <summary>
        /// Only the ROLAP constructor sets the cube and its version; the DataMart branches read
        /// them to build the item list and to create tables.
        /// </summary>
        private readonly Cube m_Cube;
        private readonly short m_CubeVersion;
        /// <summary>
        /// Protocol titles that Save refuses, and that it skips when it numbers an untitled
        /// protocol.
        /// </summary>
        private readonly List<string> m_ForbiddenNames;
        /// <summary>
        /// The connection whose tables are loaded at the moment, while _selectedConnection is the
        /// one picked in the combo; IsConnected compares the two.
        /// </summary>
        private string _activeConnection;
        private string _selectedConnection;

        private readonly string m_DBName = string.Empty;
        private List<string> m_AvailableRDB = new List<string>();
        private List<string> m_AvailableODBC = new List<string>();
        private string m_ManualQuery = string.Empty;
        
        #endregion Variables
        #region Buttons

        private readonly System.Windows.Controls.Button _clearButton = new System.Windows.Controls.Button();
        /// <summary>
        /// Public, unlike the other two buttons, so the owner of this control can reach Cancel
        /// directly.
        /// </summary>
        public readonly System.Windows.Controls.Button _cancelButton = new System.Windows.Controls.Button();

        private readonly System.Windows.Controls.Button _okButton = new System.Windows.Controls.Button();

        #endregion

        #region Events
        /// <summary>
        /// Builds the editor for an SQL or DrillThrough protocol; the groups list is where Save
        /// places the new protocol index after a server save.
        /// </summary>
        public SQLReader(ODBCDataReadProtocol p, string DBName, List<DB_Group> groups, List<string> forbiddenNames)
        {
            m_ForbiddenNames = forbiddenNames;
            m_Protocol = p;
            m_DBName = DBName;
            m_Groups = groups;
            
            InitializeComponent();

            // The extra-options tab, the record-update and ROLAP panels and the delete-table panel
            // apply only to other modes, so they are hidden here.
            TabItemMore.Visibility = Visibility.Hidden;
            RecordUpdatePanel.Visibility = Visibility.Hidden;
            RolapOptionsPanel.Visibility = Visibility.Hidden;
            ListViewRDB.DeleteTablePanel.Visibility = Visibility.Hidden;
            // Adds 35 units to the bottom cell height of the RDB list to make up for the hidden
            // delete-table panel.
            ListViewRDB.BottomCell.Height = new GridLength(ListViewRDB.BottomCell.Height.Value + 35);
            // DrillThroughDataReadProtocol is checked by runtime type; any other ODBC protocol is
            // treated as SqlServer.
            m_ProtocolType = (m_Protocol is DrillThroughDataReadProtocol) ? DataReadProtocolType.DrillThrough : DataReadProtocolType.SqlServer;
        }

        protected override void OnInitialized(EventArgs evArgs)
        {
            base.OnInitialized(evArgs);

            // InitReader runs first because it sets the DataContext and the commands that the
            // bindings need before the data arrives.
            InitReader(m_Protocol, m_DBName);

            // Dragging a dictionary item from the MDB list onto the main grid adds it to the
            // working field list.
            var dragDropMDBToMain = new SimulatedDragDrop<ListViewItem, System.Windows.Controls.ListView, System.Windows.Controls.ListView, System.Windows.Controls.ListView>(ListViewMDB.ListView, Data_ListViewMain);
            dragDropMDBToMain.OnDrop += delegate(object sender, DragDropEventArgs e)
            {
                if (e.DragDropData == null)
                    return;
                //check if item is present first, to avoid duplications
                var data = (MDBODBCAbstractItem)e.DragDropData;
                // An item already in the working list is ignored, so one entity can't be mapped
                // twice.
                if (m_TmpFields.Contains(data))
                    return;
                

                // Dropping a cube first pulls in, for each entity index of the cube's first
                // version, the first unused list item with that index that is neither a cube nor a
                // measure, and then adds the cube itself.
                if (data.Type == DBManagerDataReaderFieldTypeEnum.HyperCube)
                {
                    var cubeItem = (MDBODBCCube)data;
                    foreach (var idx in cubeItem.Cube.GetCubeEntityFirstVersionIdxs())
                        foreach (MDBODBCAbstractItem item in ListViewMDB.Items)
                            if (item.Idx == idx && !item.IsUsed && item.Type != DBManagerDataReaderFieldTypeEnum.HyperCube && item.Type != DBManagerDataReaderFieldTypeEnum.Measure)
                            {
                                // CanSort is evaluated for every insert, so a manual query or ETL
                                // formulas stop the list from being reordered.
                                InsertFieldInTheRightPlace(item, m_TmpFields, m_ProtocolType, CanSort());
                                break;
                            }
                }
                InsertFieldInTheRightPlace(data, m_TmpFields, m_ProtocolType, CanSort());
                UpdateMainListView();
            };

            // Double-click style add from the MDB list; it follows the same rules as the drop
            // handler above, including pulling in a cube's entities.
            ListViewMDB.ItemAdded += delegate(MDBAbstractItem item)
            {
                if (m_TmpFields.Contains((MDBODBCAbstractItem)item))
                    return;
                if (item.Type == DBManagerDataReaderFieldTypeEnum.HyperCube)
                {
                    var cubeItem = (MDBODBCCube)item;
                    foreach (var idx in cubeItem.Cube.GetCubeEntityFirstVersionIdxs())
                        foreach (MDBODBCAbstractItem it in ListViewMDB.Items)
                            if (it.Idx == idx && !it.IsUsed && it.Type != DBManagerDataReaderFieldTypeEnum.HyperCube && it.Type != DBManagerDataReaderFieldTypeEnum.Measure)
                            {
                                InsertFieldInTheRightPlace(it, m_TmpFields, m_ProtocolType, CanSort());
                                break;
                            }
                }
                InsertFieldInTheRightPlace((MDBODBCAbstractItem)item, m_TmpFields, m_ProtocolType, CanSort());
                UpdateMainListView();
            };
            // Removing from the MDB list only detaches the item; its SQL mapping stays on the
            // object until RemoveItemFromMainList or ClearClick resets it.
            ListViewMDB.ItemRemoved += delegate(MDBAbstractItem item)
            {
                m_TmpFields.Remove((MDBODBCAbstractItem) item);
                item.IsUsed = false;
                UpdateMainListView();
            };

            //Init Reader
            ListViewRDB.Init(new List<string>(), m_Protocol);
            // The GUI stays disabled until the dictionary and connection list come back; on
            // failure only Cancel is re-enabled.
            DisableGUI();

            var reader = new BoardBackgroundWorker<string, InitReaderArguments>();
            reader.DoWork += (o, workEvents) =>
            {
                var tmpArg = new InitReaderArguments();
                // Runs off the UI thread: the database name is the worker argument, and both
                // results travel back in a single InitReaderArguments.
                tmpArg.Connections = BoardServerInterface.BoardServerInterface.DataReader_GetConnectionsList(workEvents.Argument);
                tmpArg.DD = BoardContext.Current.GetDataDictionary(workEvents.Argument);
                workEvents.Result = tmpArg;
            };
            reader.RunWorkerCompleted += (o, workEvents) =>
            {
                // The connection list is parsed first, so the RDB and ODBC lists are filled before
                // the item list is built.
                ParseRDBAndODBC(workEvents.Result.Connections);
                m_DD = workEvents.Result.DD;
                List<MDBAbstractItem> mdbItems;
                if (m_ProtocolType != DataReadProtocolType.DataMart)
                {
                    mdbItems = new MDBODBCEntitiesContainer(m_DD).List;
                    // DrillThrough protocols can't map cubes or measures, so those items are
                    // filtered out of the selectable list.
                    if (m_ProtocolType == DataReadProtocolType.DrillThrough)
                    {
                        mdbItems = mdbItems.FindAll(x =>
                            x.Type != DBManagerDataReaderFieldTypeEnum.HyperCube &&
                            x.Type != DBManagerDataReaderFieldTypeEnum.Measure);
                    }
                    
                    ListViewMDB.Init(mdbItems);
                }
                else
                {
                    mdbItems = new List<MDBAbstractItem>();
                    // DataMart mode lists only the entities used as dimensions in the chosen cube
                    // version, followed by the cube itself, and never fills the MDB list because
                    // that tab is hidden.
                    var dims = m_Cube.ExtractVersion(m_CubeVersion).Dimensions;
                    foreach (Entity entity in m_DD.Entities_NormalAll)
                        if (dims.Any(x => x.EntityIdx == entity.Idx))
                        {
                            // Entities with an index above 10 become xAttribute items and the rest
                            // become xDBItem items; MoreOpt is reset to None on each.
                            var item = entity.Idx > 10 ? new MDBODBCEntity(m_DD.Entities[entity.Idx], DBManagerDataReaderFieldTypeEnum.xAttribute) : new MDBODBCEntity(m_DD.Entities[entity.Idx], DBManagerDataReaderFieldTypeEnum.xDBItem);
                            item.MoreOpt = DBManagerRolapMoreOpt.None;
                            mdbItems.Add(item);
                        }

                    mdbItems.Add(new MDBODBCCube(m_Cube));
                }

                // The items matched to saved fields are taken out of mdbItems here, which is how
                // DataMart mode can tell which dimensions are still unmapped.
                ParseProtocolAndGetFields(mdbItems);
                EnableGUI();
            };
            reader.RunWorkerFailed += (o, workEvents) =>
            {
                // Only Cancel comes back: without the dictionary no other handler can run.
                MouseManager.SetToNull();
                _cancelButton.IsEnabled = true;
                BoardMessageBox.Show(workEvents.Error.Message, "Server error", MessageBoxButton.OK, MessageBoxImage.Warning);
            };
            reader.RunWorkerAsync(m_DBName);
        }

        /// <summary>
        /// Reorders the field list in place by type: attributes (xDBItem counted as xAttribute),
        /// then measures, then cubes, then MoreOpt columns. When fullSort is false, only
        /// DrillThrough lists are touched: every non-MoreOpt field goes to one bucket in its
        /// current order and the MoreOpt fields move to the end.
        /// </summary>
        private static void SortFields(IList<MDBODBCAbstractItem> currentFields, DataReadProtocolType pType, bool fullSort)
        {
            // With sorting not allowed and a non-DrillThrough protocol, the list is left as the
            // user arranged it.
            if (!fullSort && pType != DataReadProtocolType.DrillThrough)
                return;

            var classificate = new Dictionary<DBManagerDataReaderFieldTypeEnum, List<MDBODBCAbstractItem>>();

            foreach (var item in currentFields)
            {
                var k = item.Type == DBManagerDataReaderFieldTypeEnum.xDBItem
                    ? DBManagerDataReaderFieldTypeEnum.xAttribute
                    : item.Type;
                // A partial sort collapses every type except MoreOpt into the attribute bucket, so
                // only the MoreOpt columns change position.
                if (!fullSort) k = item.Type != DBManagerDataReaderFieldTypeEnum.MoreOpt ? DBManagerDataReaderFieldTypeEnum.xAttribute : item.Type;
                if (!classificate.ContainsKey(k))
                    classificate.Add(k, new List<MDBODBCAbstractItem>());
                classificate[k].Add(item);
            }

            // The list is rebuilt from the buckets, so the bucket order below is the output order.
            currentFields.Clear();
            if (classificate.ContainsKey(DBManagerDataReaderFieldTypeEnum.xAttribute))
            {
                foreach (var item in classificate[DBManagerDataReaderFieldTypeEnum.xAttribute])
                {
                    currentFields.Add(item);
                }
            }
            // Each measure goes directly after the first earlier field with the same Idx, or at
            // the end if none matches; for example, with [A(3), B(5)] a measure with Idx 3 gives
            // [A, M, B].
            if (classificate.ContainsKey(DBManagerDataReaderFieldTypeEnum.Measure))
            {
                foreach (var item in classificate[DBManagerDataReaderFieldTypeEnum.Measure])
                {
                    var done = false;
                    // The scan stops before the last element; a match on the last element lands in
                    // the fallback Add, which puts the measure in the same place.
                    for (int i = 0; i < currentFields.Count - 1; i++)
                    {
                        if (currentFields[i].Idx != item.Idx)
                        {
                            continue;
                        }
                        currentFields.Insert(i + 1, item);
                        done = true;
                        break;
                    }
                    if (!done)
                        currentFields.Add(item);
                }
            }
            if (classificate.ContainsKey(DBManagerDataReaderFieldTypeEnum.HyperCube))
            {
                foreach (var item in classificate[DBManagerDataReaderFieldTypeEnum.HyperCube])
                {
                    currentFields.Add(item);
                }
            }
            if (classificate.ContainsKey(DBManagerDataReaderFieldTypeEnum.MoreOpt))
            {
                foreach (var item in classificate[DBManagerDataReaderFieldTypeEnum.MoreOpt])
                {
                    currentFields.Add(item);
                }
            }
        }

        /// <summary>
        /// Appends the item, marks it used, then re-sorts, so the item's final position comes from
        /// SortFields and not from the append.
        /// </summary>
        public static void InsertFieldInTheRightPlace(MDBODBCAbstractItem item, List<MDBODBCAbstractItem> currentFields, DataReadProtocolType pType, bool sort)
        {
            currentFields.Add(item);
            item.IsUsed = true;
            SortFields(currentFields, pType, sort);
        }

        /// <summary>
        /// Builds the editor for a DataMart protocol bound to one cube version; its fields come
        /// from that cube's dimensions, so the MDB tab is hidden and the RDB tab is selected.
        /// </summary>
        public SQLReader(ROLAPDataReadProtocol p, string DBName, Cube cube, short cubeVersion)
        {
            m_Protocol = p;
            m_DBName = DBName;
            m_ForbiddenNames = new List<string>();

            m_ProtocolType = DataReadProtocolType.DataMart;

            m_Cube = cube;
            m_CubeVersion = cubeVersion;

            InitializeComponent();

            // The title is fixed as the cube's Extended name plus a three-digit version, so
            // version 7 gives "_v007".
            m_Protocol.Title = cube.Extended + "_v" + $"{cubeVersion:D3}";

            TitleTextBox.IsEnabled = false;
            TitleTextBox.IsReadOnly = true;

            // Collapses the clear and action columns, gives the IN column 40 units, and widens the
            // SQL field column by the width the action column had.
            ClearColumn.Width = 0;
            INColumn.Width = 40;
            SQLFieldColumn.Width += ActionColumn.ActualWidth;
            ActionColumn.Width = 0;
            TabItemMDB.Visibility = Visibility.Hidden;



            TabItemRDB.Focus();
            TabItemRDB.IsSelected = true;
        }

        /// <summary>
        /// Sets up the bindings, the connection commands, the defaults and the table drag-and-drop
        /// that both constructors share.
        /// </summary>
        private void InitReader(ODBCDataReadProtocol p, string DBName)
        {
            DataContext = this;

            // Edit uses the protocol's own connection when it matches the combo selection;
            // otherwise it fetches that connection from the server, and the dialog always receives
            // a Cloner.Clone of it.
            EditConnectionCommand = new RelayCommand(() =>
            {
                var connection = m_Protocol.ProtocolConnection;
                if (connection == null || connection.ConName != SelectedConnection)
                {
                    try
                    {
                        connection = BoardServerInterface.BoardServerInterface.DataReader_GetConnection(m_DBName, SelectedConnection);
                    }
                    catch
                    {
                        BoardMessageBox.Show("The connection could not be retrieved.");
                        return;
                    }
                }

                OpenConnectionConfigurator(
                    new CreateNewConnection(AvailableODBC, Cloner.Clone(connection)), true);
            }, () => !string.IsNullOrEmpty(SelectedConnection));

            CreateConnectionCommand = new RelayCommand(() =>
            {
                OpenConnectionConfigurator(new CreateNewConnection(AvailableODBC), false);
            });

            ConnectCommand = new RelayCommand(() =>
            {
                // Connecting drops every drawn table first, so ConnectToDB can reload the ones the
                // protocol uses against the new connection.
                if (string.IsNullOrWhiteSpace(SelectedConnection)) return;

                TablesCanvas.Children.Clear();
                m_SQLTables.Clear();
                ConnectToDB(SelectedConnection);
            });

            // An empty SQL date format defaults to "YYYYMMDD".
            if (m_Protocol.SqlDateFormat.Equals(string.Empty))
                m_Protocol.SqlDateFormat = "YYYYMMDD";

            // Any positive SqlManual value loads the stored SELECT into the manual editor;
            // otherwise the automatic query binding is refreshed.
            if (m_Protocol.SqlManual > 0)
            {
                ManualQuery = m_Protocol.SqlSelect;
                TabItemManual.Focus();
            }
            else
                NotifyPropertyChanged("AutomaticQuery");

            var dragDropRDBToTable = new SimulatedDragDrop<ListViewItem, System.Windows.Controls.ListView, Canvas, Canvas>(ListViewRDB.ListView, TablesCanvas);
            dragDropRDBToTable.OnDrop += delegate(object sender, DragDropEventArgs e)
            {
                // Dropping a table name from the RDB list onto the canvas loads its fields; a
                // table already marked used is ignored.
                var item = e.DragDropData as RDBWrapper;
                if (item == null || item.IsUsed)
                    return;

                var temp = new List<string> { item.FieldName };
                var position = e.Position;
                // The table is placed 5 units up and left of the drop point.
                position.X -= 5;
                position.Y -= 5;
                // IsUsed becomes true only when a field request was actually started, so a blocked
                // load keeps the table selectable.
                item.IsUsed = GetTableFields(temp, position);
            };

            // Adding from the list places the table at (5, 5); DrawSQLTable still moves it if
            // another table sits exactly there.
            ListViewRDB.ItemAdded += item =>
            {
                var temp = new List<string> { item.FieldName };
                var position = new Point(5, 5);
                item.IsUsed = GetTableFields(temp, position);
            };

            ListViewRDB.ItemRemoved += item =>
            {
                var tableName = item.FieldName;
                var lib = string.Empty;

                // Splits "lib.table" at the first dot: the library is the text before it and the
                // table is everything after it, so "lib.a.b" gives library "lib" and table "a.b".
                if (tableName.Contains("."))
                {
                    var split = item.FieldName.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    lib = split[0];
                    tableName = item.FieldName.Substring(lib.Length + 1);
                }

                RemoveSQLTableFromCanvas(new TableHeader(lib, tableName));
            };

            // Deletes the table on the server for the current connection, and takes it out of the
            // RDB list only when the server returns true.
            ListViewRDB.RemoveTable += delegate(RDBWrapper item)
            {
                DisableGUI();
                var worker = new BoardBackgroundWorker<string, bool>();
                worker.DoWork += (o, workEvents) => workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_RemoveSqlTable(DBName, m_Protocol.ProtocolConnection.ConName, workEvents.Argument);
                worker.RunWorkerCompleted += (o, workEvents) =>
                {
                    EnableGUI();
                    if (workEvents.Result)
                        ListViewRDB.RemoveItem(item);
                    else
                        BoardMessageBox.Show("Cannot delete table.", "Server error", MessageBoxButton.OK, MessageBoxImage.Hand);
                };
                worker.RunWorkerFailed += (o, workEvents) =>
                {
                    EnableGUI();
                    BoardMessageBox.Show("Cannot delete table.", "Server error", MessageBoxButton.OK, MessageBoxImage.Hand);
                };
                worker.RunWorkerAsync(item.FieldName);
            };
        }

        /// <summary>
        /// Black 1-unit line at Z index 0, so lines drawn between tables sit under table controls
        /// that have a higher Z index.
        /// </summary>
        public static Line CreateLine(Point start, Point finish)
        {
            var line = new Line
            {
                Stroke = Brushes.Black,
                X1 = start.X,
                X2 = finish.X,
                Y1 = start.Y,
                Y2 = finish.Y,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                StrokeThickness = 1
            };
            Panel.SetZIndex(line, 0);
            return line;
        }

        /// <summary>
        /// Builds new JoinWrapper objects from the protocol joins on every read, so the join grid
        /// binds to a fresh list after each "Joins" notification.
        /// </summary>
        public List<JoinWrapper> Joins
        {
            get
            {
                var list = new List<JoinWrapper>();
                foreach (var j in m_Protocol.SqlJoin)
                {
                    list.Add(new JoinWrapper(j, m_Protocol.ProtocolConnection.ConRDBMSEnum));
                }
                return list;
            }
        }

        /// <summary>
        /// Handler for a field dragged from one table onto a field of another: the dragged field
        /// becomes the join's left side and the field it was dropped on becomes the right side.
        /// </summary>
        private void CreateJoin(object sender, DragDropEventArgs e)
        {
            if (sender == null || e.DragDropData == null || !(sender is ListViewItem)) return;

            var left = (TableField)((ListViewItem)sender).Content;
            var right = (TableField)((ListViewItem)e.DragDropData).Content;

            var join = new SqlJoin
            {
                LLib = right.Lib,
                LTable = right.Table,
                LField = right.FieldName,
                RLib = left.Lib,
                RTable = left.Table,
                RField = left.FieldName
            };

            // After the join is added, the join grid, the canvas lines and the query text are
            // refreshed in turn.
            m_Protocol.SqlJoin.Add(join);
            NotifyPropertyChanged("Joins");
            Data_ListViewJoin.Items.Refresh();
            TabItemJoin.Focus();
            DrawJoins();
            NotifyPropertyChanged("AutomaticQuery");
        }

        /// <summary>
        /// Erases every line on the canvas and draws one line per join whose two fields have
        /// visible rows, linking the two rows.
        /// </summary>
        private void DrawJoins()
        {
            var remove = new List<UIElement>();
            foreach (UIElement element in TablesCanvas.Children)
            {
                if (element is Line)
                    remove.Add(element);
            }
            // Lines are collected first and removed after, because removing from Children while
            // enumerating it would break the loop.
            if (remove.Count > 0)
            {
                foreach (var line in remove)
                {
                    TablesCanvas.Children.Remove(line);
                }
            }
            foreach (var join in m_Protocol.SqlJoin)
            {
                var left = GetListViewItemFromTableField(join.LeftTableHeader, join.LField);
                var right = GetListViewItemFromTableField(join.RightTableHeader, join.RField);

                if (left != null && right != null)
                {
                    var startPosition = left.TranslatePoint(new Point(0, 0), TablesCanvas);
                    var endPosition = right.TranslatePoint(new Point(0, 0), TablesCanvas);
                    // The indexer expects both join tables on the canvas;
                    // GetListViewItemFromTableField already returned null for a table missing from
                    // m_SQLTables, so this line is reached only when both are present.
                    var st = m_SQLTables[join.LeftTableHeader];
                    var stPosition = st.TranslatePoint(new Point(0, 0), TablesCanvas);

                    // A row scrolled out of its table's view has a position outside the table, so
                    // the end point is clamped to half a row inside the table's top or bottom
                    // edge.
                    if (startPosition.Y > (stPosition.Y + st.DesiredSize.Height))
                        startPosition.Y = stPosition.Y + st.DesiredSize.Height - (left.DesiredSize.Height / 2);
                    else if (startPosition.Y < stPosition.Y)
                        startPosition.Y = stPosition.Y + left.DesiredSize.Height / 2;

                    st = m_SQLTables[join.RightTableHeader];
                    stPosition = st.TranslatePoint(new Point(0, 0), TablesCanvas);

                    if (endPosition.Y > (stPosition.Y + st.DesiredSize.Height))
                        endPosition.Y = stPosition.Y + st.DesiredSize.Height - (right.DesiredSize.Height / 2);
                    else if (endPosition.Y < stPosition.Y)
                        endPosition.Y = stPosition.Y + right.DesiredSize.Height / 2;

                    // The line leaves from the right edge of whichever row is further left (row
                    // width plus 19), and both ends are moved to the middle of their rows.
                    if (startPosition.X < endPosition.X)
                    {
                        startPosition.X = startPosition.X + left.DesiredSize.Width + 19;
                        startPosition.Y = startPosition.Y + left.DesiredSize.Height / 2;
                        endPosition.Y = endPosition.Y + right.DesiredSize.Height / 2;
                    }
                    else
                    {
                        endPosition.X = endPosition.X + right.DesiredSize.Width + 19;
                        endPosition.Y = endPosition.Y + right.DesiredSize.Height / 2;
                        startPosition.Y = startPosition.Y + left.DesiredSize.Height / 2;
                    }

                    // Inserted at index 0 so lines come before the tables in the canvas child
                    // order.
                    TablesCanvas.Children.Insert(0, CreateLine(startPosition, endPosition));
                }
            }
        }

        /// <summary>
        /// The delete button carries its JoinWrapper in Tag; the wrapped join is removed from the
        /// protocol and the views are redrawn.
        /// </summary>
        private void RemoveJoinClick(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            var join = ((BoardClientLibrary.DeleteButton)sender).Tag as JoinWrapper;
            m_Protocol.SqlJoin.Remove(join.Join);
            NotifyPropertyChanged("Joins");
            Data_ListViewJoin.Items.Refresh();
            DrawJoins();
            NotifyPropertyChanged("AutomaticQuery");
        }

        private void RemoveAllJoinsClick(object sender, RoutedEventArgs e)
        {
            m_Protocol.SqlJoin.Clear();
            NotifyPropertyChanged("Joins");
            Data_ListViewJoin.Items.Refresh();
            DrawJoins();
            NotifyPropertyChanged("AutomaticQuery");
        }

        /// <summary>
        /// Finds the row container for a field of a drawn table, matching both field name and
        /// library; the container can be null when the list has not generated it.
        /// </summary>
        private ListViewItem GetListViewItemFromTableField(TableHeader table, string field)
        {
            if (m_SQLTables.ContainsKey(table))
            {
                var st = m_SQLTables[table];
                // Forces a layout pass so that row containers exist before ContainerFromItem is
                // asked for them.
                st.UpdateLayout();

                foreach (TableField item in st.ListView.ItemsSource)
                {
                    if (item.FieldName.Equals(field) && item.Lib.Equals(table.Lib))
                        return st.ListView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Splits the server's connection names by prefix: names starting with "@" go to the RDB
        /// list without the "@", and all others go to the ODBC list with any leading "#" removed; a
        /// null list leaves both lists as they were.
        /// </summary>
        private void ParseRDBAndODBC(IEnumerable<string> list)
        {
            if (list == null)
                return;

            m_AvailableRDB.Clear();
            // AvailableODBC returns m_AvailableODBC, so this clears the same list that is filled
            // below.
            AvailableODBC.Clear();

            foreach (var con in list)
            {
                if (con.StartsWith("@"))
                    m_AvailableRDB.Add(con.TrimStart(new[] { '@' }));
                else
                    m_AvailableODBC.Add(con.TrimStart(new[] { '#' }));
            }
            SortRDBConnections();
            NotifyPropertyChanged("AvailableODBC");
        }

        /// <summary>
        /// Sorts the RDB names alphabetically, then moves the protocol's current connection, if
        /// present, to the top of the combo list.
        /// </summary>
        private void SortRDBConnections()
        {
            m_AvailableRDB.Sort();

            if (m_Protocol.ProtocolConnection != null && m_AvailableRDB.Contains(m_Protocol.ProtocolConnection.ConName))
            {
                m_AvailableRDB.Remove(m_Protocol.ProtocolConnection.ConName);
                m_AvailableRDB.Insert(0, m_Protocol.ProtocolConnection.ConName);
            }

            NotifyPropertyChanged("AvailableRDB");
        }

        /// <summary>
        /// Rebuilds the working field list from the saved protocol fields, matching each one to an
        /// item in list and copying its SQL mapping and table position onto that item.
        /// </summary>
        private void ParseProtocolAndGetFields(List<MDBAbstractItem> list)
        {
            m_TmpFields.Clear();
            var userIdUsed = 0;

            foreach (var field in m_Protocol.Fields)
            {
                MDBODBCAbstractItem item;
                // Cubes are matched by HyperCubeIdx, Custom fields get a fresh MDBODBCNone, and
                // everything else is matched by EntityIdx and type.
                if (field.Type == DBManagerDataReaderFieldTypeEnum.HyperCube)
                    item = (MDBODBCAbstractItem)list.Find(i => i.Idx == field.HyperCubeIdx && i.Type == field.Type);
                else if (field.Type == DBManagerDataReaderFieldTypeEnum.Custom)
                    item = new MDBODBCNone();
                else
                    item = (MDBODBCAbstractItem)list.Find(i => i.Idx == field.EntityIdx && i.Type == field.Type);

                #region Create MoreOpt

                if (item == null)
                {
                    // Saved MoreOpt fields have no dictionary item, so they are recreated here,
                    // but only for DataMart and DrillThrough protocols; in SqlServer mode an
                    // unmatched field is dropped.
                    if (m_ProtocolType == DataReadProtocolType.DataMart || m_ProtocolType == DataReadProtocolType.DrillThrough)
                    {
                        if (field.Type == DBManagerDataReaderFieldTypeEnum.MoreOpt)
                        {
                            // The stored byte is turned back into the enum by name through
                            // ToString and Enum.Parse.
                            DBManagerRolapMoreOpt option = (DBManagerRolapMoreOpt)Enum.Parse(typeof(DBManagerRolapMoreOpt), ((ROLAPDataReadField)field).MoreOpt.ToString());
                            if (m_ProtocolType == DataReadProtocolType.DrillThrough)
                                option = DBManagerRolapMoreOpt.DrillThrough;

                            // Counts DrillThrough placeholders already present so the padding
                            // below adds only the missing ones.
                            if (option == DBManagerRolapMoreOpt.DrillThrough)
                                userIdUsed++;

                            item = new MDBODBCMoreOpt(option);
                        }
                    }
                }
                #endregion

                if (item != null)
                {
                    item.Mode = field.Mode;
                    item.FlagSum = field.FlagSum > 0;

                    if (m_ProtocolType == DataReadProtocolType.DataMart)
                    {
                        // DataMart stores IN as FlagNoWhere, and a saved extra-option field
                        // re-ticks its matching check box.
                        item.FlagIN = ((ROLAPDataReadField)field).FlagNoWhere > 0;
                        if (item.MoreOpt != DBManagerRolapMoreOpt.None)
                            switch (item.MoreOpt)
                            {
                                case DBManagerRolapMoreOpt.DateCreated:
                                    DateCreatedCB.IsChecked = true;
                                    break;
                                case DBManagerRolapMoreOpt.DateModified:
                                    DateModifiedCB.IsChecked = true;
                                    break;
                                case DBManagerRolapMoreOpt.UserId:
                                    UserIDCB.IsChecked = true;
                                    break;
                            }
                    }

                    item.SqlField = field.Sqlfield;
                    item.SqlTable = field.Sqltable;
                    item.SqlExpB = field.SqlexpB;
                    item.SqlLib = field.SqlLib;
                    item.RdbTblTop = field.RdbTblTop;
                    item.RdbTblLeft = field.RdbTblLeft;
                    m_TmpFields.Add(item);
                    item.IsUsed = true;
                    // Taking the matched item out of list is what leaves only the unmapped
                    // dimensions for the DataMart step below.
                    list.Remove(item);
                }
            }
            #region Add null values
            // In DataMart mode every remaining dimension and the cube are added as unmapped
            // fields, so the list always covers the whole cube version.
            if (m_ProtocolType == DataReadProtocolType.DataMart)
            {
                foreach (MDBODBCAbstractItem item in list)
                {
                    m_TmpFields.Add(item);
                    item.IsUsed = true;
                }
            }
            else if (m_ProtocolType == DataReadProtocolType.DrillThrough)
            {
                // DrillThrough pads with DrillThrough placeholders up to ten; with 3 loaded, 7 are
                // added.
                for (int i = userIdUsed; i < 10; i++)
                    m_TmpFields.Add(new MDBODBCMoreOpt(DBManagerRolapMoreOpt.DrillThrough));
            }
            #endregion

            SortFields(m_TmpFields, m_ProtocolType, CanSort());
            UpdateMainListView();
        }

        /// <summary>
        /// Replacing the list through the setter refreshes the grid and the query text.
        /// </summary>
        public List<MDBODBCAbstractItem> Fields
        {
            get { return m_TmpFields; }
            set
            {
                m_TmpFields = value;
                UpdateMainListView();
            }
        }

        /// <summary>
        /// Built again on each read from the fields, joins, join mode, WHERE text, MDX flag and the
        /// connection's RDBMS enum.
        /// </summary>
        public string AutomaticQuery
        {
            get { return QueryBuilder.CreateSQLQuery(m_TmpFields, m_Protocol.SqlJoin, m_Protocol.SqlJoinMode, m_Protocol.SqlWhere, IsUsingMDX, m_Protocol.ProtocolConnection.ConRDBMSEnum); }
        }

        public string ManualQuery
        {
            get { return m_ManualQuery; }
            set
            {
                m_ManualQuery = value;
                NotifyPropertyChanged("ManualQuery");
            }
        }

        public ODBCDataReadProtocol Protocol
        {
            get { return m_Protocol; }
        }

        public List<string> AvailableRDB
        {
            get { return m_AvailableRDB; }
            set
            {
                m_AvailableRDB = value;
                NotifyPropertyChanged("AvailableRDB");
            }
        }

        public List<string> AvailableODBC
        {
            get { return m_AvailableODBC; }
            set
            {
                m_AvailableODBC = value;
                NotifyPropertyChanged("AvailableODBC");
            }
        }

        private void RemoveField_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            var item = ((BoardClientLibrary.DeleteButton)sender).Tag as MDBODBCAbstractItem;
            RemoveItemFromMainList(item);
            UpdateMainListView();
        }

        /// <summary>
        /// Resets the item's SQL mapping and flags, and if it was mapped to a table, recomputes
        /// that table's used-field check boxes.
        /// </summary>
        private void RemoveItemFromMainList(MDBODBCAbstractItem item)
        {
            m_TmpFields.Remove(item);
            item.IsUsed = false;
            item.SqlLib = string.Empty;
            item.SqlExpB = string.Empty;
            item.Mode = DBManagerReadTypeEnum.@default;
            item.FlagSum = false;
            item.FlagIN = false;

            if (item.SqlTable == string.Empty) return;

            // The header is read before SqlTable is cleared, because the header is built from the
            // mapping that is about to be wiped.
            var header = item.TableHeader;
            item.SqlTable = string.Empty;
            UpdateTableCheckBoxes(header);

        }

        /// <summary>
        /// After a Yes answer, unmaps every field and clears the joins and the title; drawn tables
        /// stay on the canvas, but their join lines disappear.
        /// </summary>
        private void ClearClick(object sender, RoutedEventArgs e)
        {
            var res = BoardMessageBox.Show("Are you sure you want to clear this protocol?", "Clear Protocol", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (res != MessageBoxResult.Yes)
            {
                return;
            }
            foreach (var field in m_TmpFields)
            {
                field.IsUsed = false;
                field.SqlField = string.Empty;
                field.Mode = DBManagerReadTypeEnum.@default;
            }
            m_TmpFields.Clear();
            m_Protocol.SqlJoin.Clear();
            m_Protocol.Title = string.Empty;
            DrawJoins();
            NotifyPropertyChanged("AutomaticQuery");
        }

        /// <summary>
        /// A failed Save marks the click as handled.
        /// </summary>
        public void OKClick(object sender, RoutedEventArgs e)
        {
            if (!Save())
            {
                e.Handled = true;
            }
        }

        private void BrowseClickA(object sender, RoutedEventArgs e)
        {
            Browse(true);
        }

        private void BrowseClickM(object sender, RoutedEventArgs e)
        {
            Browse(false);
        }

        /// <summary>
        /// Asks the server for the fields of the named tables and draws them; it returns true only
        /// when a request was started. It removes names already drawn from the caller's list, and
        /// an MDX connection refuses a second table.
        /// </summary>
        private bool GetTableFields(List<string> tableName, Point origin)
        {
            if (IsUsingMDX && TablesCanvas.Children.Count > 0)
            {
                BoardMessageBox.Show("You cannot add a second table if your are editing a MDX protocol.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // Names matching the string form of a drawn table's header are dropped, so only new
            // tables are fetched.
            foreach (TableHeader item in m_SQLTables.Keys)
            {
                if (tableName.Contains(item.ToString()))
                    tableName.Remove(item.ToString());
            }

            if (tableName.Count > 0)
            {
                DisableGUI();
                var getSqlTablesData = new BoardBackgroundWorker<string[], string[]>();
                // The server call runs in the background; parsing and drawing happen on
                // completion, and a parse exception becomes a message instead of a crash.
                getSqlTablesData.DoWork += (o, workEvents) => workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_GetSqlTablesFields(m_DBName, m_Protocol.ProtocolConnection.ConName, workEvents.Argument);
                getSqlTablesData.RunWorkerCompleted += (o, workEvents) =>
                {
                    try
                    {
                        ParseTableFields(workEvents.Result, origin, true);
                    }
                    catch
                    {
                        BoardMessageBox.Show("Cannot load the requested table.\r\nThe client cannot parse the table schema.", "SQL Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    EnableGUI();
                };
                getSqlTablesData.RunWorkerFailed += (o, workEvents) =>
                {
                    BoardMessageBox.Show("Cannot load the requested table.\r\nThe server cannot retrieve the table schema.", "SQL Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    EnableGUI();
                };
                getSqlTablesData.RunWorkerAsync(tableName.ToArray());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the server's table listing: a line starting with "||" names a table, optionally as
        /// "lib.table", and the following lines are "field|record" rows. It returns the fields of
        /// the last table read, and draws tables only when asked to.
        /// </summary>
        private IList<TableField> ParseTableFields(IEnumerable<string> response, Point origin, bool addTableToCanvas)
        {
            var currentTable = string.Empty;
            var currentTablePrinted = string.Empty;
            var currentDatabase = string.Empty;
            var first = true;
            var sqlFields = new ObservableCollection<TableField>();

            foreach (var table in response)
            {
                if (table.StartsWith("||")) //this means the beginning of the table
                {
                    // A new header closes the previous table: its fields are drawn, or, once a
                    // table has already been drawn, the empty table is reported and unmarked in
                    // the RDB list.
                    if (sqlFields.Count > 0)
                    {
                        first = false;
                        DrawSQLTable(origin, new TableHeader(currentDatabase, currentTablePrinted), sqlFields);
                        sqlFields = new ObservableCollection<TableField>();
                    }
                    else if (!first)
                    {
                        if (addTableToCanvas)
                        {
                            BoardMessageBox.Show(string.Format(Localize.Me("Table '{0}' is empty."), currentTablePrinted), Localize.Me("Server error"), MessageBoxButton.OK, MessageBoxImage.Warning, false);
                            ListViewRDB.SetUsed(currentTable, false);
                        }
                    }
                    currentTable = table.Trim('|');
                    currentTablePrinted = table.Trim('|');
                    currentDatabase = string.Empty;
                    if (currentTablePrinted.Contains("."))
                    {
                        var split = currentTablePrinted.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                        currentDatabase = split[0];
                        currentTablePrinted = currentTablePrinted.Substring(currentDatabase.Length + 1);
                    }
                    continue;
                }

                // A field name may itself contain "|"; with more than two parts, the regex finds
                // the last "|" followed by a digit or "-" and splits there, so "a|b|-rest" gives
                // name "a|b" and record "-rest".
                string[] fieldValues = table.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                if (fieldValues.Length > 2)
                {
                    var a = Regex.Match(table, ".*[|][-0-9]");
                    var b = a.Index + a.Length - 2;
                    fieldValues = new[] { table.Substring(0, b), table.Substring(b + 1) };
                }

                if (fieldValues.Length <= 1) continue;

                var field = new TableField
                {
                    Table = currentTablePrinted,
                    Lib = currentDatabase,
                    FieldName = fieldValues[0],
                    IsUsed = false
                };

                // A record starting with "-" has no size column: the size comes from
                // Marshal.SizeOf of the System type named by the extended type (for example Int32
                // gives 4), DATETIME counts as 16, and an unknown type gives 0.
                if (fieldValues[1].StartsWith("-"))
                {
                    fieldValues[1] = fieldValues[1].Remove(0, 1);
                    ParseRDBType(fieldValues, field);
                    try
                    {
                        field.DBFieldSize = field.RDBTypeExtended.ToUpper().Equals("DATETIME") ? 16 : Marshal.SizeOf(Type.GetType("System." + field.RDBTypeExtended));
                    }
                    catch
                    {
                        field.DBFieldSize = 0;
                    }
                }
                else
                {
                    // Otherwise the first five characters of the record hold the field size.
                    field.DBFieldSize = int.Parse(fieldValues[1].Substring(0, 5).Trim());
                    ParseRDBType(fieldValues, field);
                }
                // Sample dates lose a trailing " 00:00:00" time part.
                field.SampleValue = field.SampleValue.Replace(" 00:00:00", string.Empty);
                sqlFields.Add(field);
            }

            // The last table is drawn here because no further header follows it; an empty last
            // table is reported only when drawing was requested.
            if (sqlFields.Count > 0 && addTableToCanvas)
                DrawSQLTable(origin, new TableHeader(currentDatabase, currentTablePrinted), sqlFields);
            else if (addTableToCanvas)
            {
                BoardMessageBox.Show(string.Format(Localize.Me("Table '{0}' is empty."), currentTablePrinted), Localize.Me("Server error"), MessageBoxButton.OK, MessageBoxImage.Warning, false);
                ListViewRDB.SetUsed(currentTable, false);
            }
            return sqlFields;
        }

        /// <summary>
        /// Reads the fixed-width record: characters 10–14 are the numeric RDB type, 15–34 the
        /// extended type name, and anything from position 35 on is a sample value; a record shorter
        /// than 35 has no sample value.
        /// </summary>
        public static void ParseRDBType(string[] fieldValues, TableField field)
        {
            field.RDBType = int.Parse(fieldValues[1].Substring(10, 5).Trim());
            if (fieldValues[1].Length < 35)
            {
                field.RDBTypeExtended = fieldValues[1].Substring(15).Trim();
                field.SampleValue = string.Empty;
                return;
            }

            field.RDBTypeExtended = fieldValues[1].Substring(15, 20).Trim();
            field.SampleValue = fieldValues[1].Substring(35).Trim();
        }

        /// <summary>
        /// Removes a drawn table together with every join that touches it, unmarks it in the RDB
        /// list, and returns the removed joins so a caller can re-point them.
        /// </summary>
        private List<SqlJoin> RemoveSQLTableFromCanvas(TableHeader table)
        {
            if (m_SQLTables.ContainsKey(table))
            {
                var st = m_SQLTables[table];
                var obsolete = new List<SqlJoin>();
                if (st != null)
                {
                    // Iterates over a copy of the join list so that joins can be removed from the
                    // protocol during the loop.
                    foreach (SqlJoin j in new List<SqlJoin>(m_Protocol.SqlJoin))
                    {

                        if (j.LeftTableHeader.Equals(table) || j.RightTableHeader.Equals(table))
                        {
                            obsolete.Add(j);
                            m_Protocol.SqlJoin.Remove(j);
                            NotifyPropertyChanged("Joins");
                            Data_ListViewJoin.Items.Refresh();
                            DrawJoins();
                        }
                    }

                    foreach (RDBWrapper i in ListViewRDB.Items)
                    {
                        if (table.ToString().Equals(i.FieldName))
                        {
                            i.IsUsed = false;
                            break;
                        }
                    }

                    TablesCanvas.Children.Remove(st);
                    m_SQLTables.Remove(table);
                    NotifyPropertyChanged("AutomaticQuery");
                }
                return obsolete;
            }
            return new List<SqlJoin>();
        }

        /// <summary>
        /// Adds one table control to the canvas with its saved or given position, join
        /// drag-and-drop with every other table, mapping onto the main grid and dropping onto the
        /// WHERE box.
        /// </summary>
        private void DrawSQLTable(Point origin, TableHeader title, ObservableCollection<TableField> fields)
        {
            SQLTable identicalTable = null;
            foreach (var f in m_SQLTables.Values)
            {
                // Looks for a drawn table with the same name but another library whose fields
                // match one to one by name, size and extended type; after a Yes answer that table
                // is replaced.
                if (f.Title.Equals(title.Name) && !f.Lib.Equals(title.Lib))
                {
                    if (fields.Count == f.Fields.Count)
                    {
                        var con = true;
                        foreach (TableField field in f.Fields)
                        {
                            var ok = false;
                            foreach (var field1 in fields)
                            {
                                if (!field1.FieldName.Equals(field.FieldName) || field1.DBFieldSize != field.DBFieldSize ||
                                    !field1.RDBTypeExtended.Equals(field.RDBTypeExtended)) continue;
                                ok = true;
                                break;
                            }

                            if (ok) continue;
                            con = false;
                            break;
                        }
                        if (!con) continue;
                        var msgRes = BoardMessageBox.Show("An existing table with the same name but diffrent library has been found.\r\nDo you want to replace the table?",
                                                          "Replace table?", MessageBoxButton.YesNo, MessageBoxImage.Question);

                        if (!MessageBoxResult.Yes.Equals(msgRes)) continue;
                        identicalTable = f;
                        break;
                    }
                }
            }

            if (identicalTable != null)
            {
                // Replacing keeps the old table's joins: each removed join gets its matching side
                // re-pointed to the new library and is added back.
                List<SqlJoin> obsolete = RemoveSQLTableFromCanvas(identicalTable.Header);

                foreach (var sqlJoin in obsolete)
                {
                    if (identicalTable.Header.Equals(sqlJoin.LeftTableHeader))
                        sqlJoin.LLib = title.Lib;
                    else
                        sqlJoin.RLib = title.Lib;
                    m_Protocol.SqlJoin.Add(sqlJoin);
                }
                NotifyPropertyChanged("Joins");
                Data_ListViewJoin.Items.Refresh();
                // Fields mapped to the replaced table move to the new library, and their SQL
                // expression is rebuilt to match.
                foreach (var field in m_TmpFields)
                {
                    if (field.SqlTable.Equals(identicalTable.Title) && field.SqlLib.Equals(identicalTable.Lib))
                    {
                        field.SqlLib = title.Lib;
                        field.SqlExpB = QueryBuilder.BuildODBCFieldString(field, field.Name, field.Width, m_Protocol.SqlCastMode,
                                                                          m_Protocol.ProtocolConnection.ConRDBMStype, m_Protocol.ProtocolConnection.ConRDBMSEnum,
                                                                          m_DD);
                    }
                }
            }
            var st = new SQLTable(title, fields);

            // A field mapped to this table supplies the saved position; otherwise the requested
            // origin is used.
            var position = GetPosition(st, origin);

            var check = true;
            // While the position equals another table's exact top-left corner, it moves by (15,
            // 15) and is checked again, so stacked tables stay visibly apart.
            while (check)
            {
                check = false;
                foreach (var f in m_SQLTables.Values)
                {
                    if (!Equals(Canvas.GetLeft(f), position.X) || !Equals(Canvas.GetTop(f), position.Y)) continue;
                    position.X += 15;
                    position.Y += 15;
                    check = true;
                    break;
                }
            }

            position.X = Math.Max(0, position.X);
            position.Y = Math.Max(0, position.Y);

            Canvas.SetLeft(st, position.X);
            Canvas.SetTop(st, position.Y);

            // Join drag-and-drop is wired both ways with every table already drawn; the new table
            // is added to the map only afterwards, so it is never paired with itself.
            foreach (var f in m_SQLTables.Values)
            {
                var dragDrop1 = new ListViewItemDragDrop<ListViewItem, System.Windows.Controls.ListView, ListViewItem, System.Windows.Controls.ListView>(f.ListView, st.ListView, false, false);
                dragDrop1.OnDrop += CreateJoin;

                var dragDrop2 = new ListViewItemDragDrop<ListViewItem, System.Windows.Controls.ListView, ListViewItem, System.Windows.Controls.ListView>(st.ListView, f.ListView, false, false);
                dragDrop2.OnDrop += CreateJoin;
            }

            TablesCanvas.Children.Add(st);
            m_SQLTables.Add(st.Header, st);

            // Dropping a table field on a main-grid row maps that row's item to the field and
            // rebuilds its SQL expression; check boxes are refreshed for the new table and for the
            // previous one.
            var dragDropSqltableToMain = new SimulatedDragDrop<ListViewItem, System.Windows.Controls.ListView, ListViewItem, System.Windows.Controls.ListView>(st.ListView, Data_ListViewMain, false, false, true);
            dragDropSqltableToMain.OnDrop += delegate(object sender, DragDropEventArgs e)
            {
                if (sender == null || !(sender is ListViewItem) || e.DragDropData == null) return;
                var data = ((ListViewItem)sender).Content as MDBODBCAbstractItem;
                var th = data.TableHeader;
                var field = e.DragDropData as TableField;
                field.IsUsed = true;
                data.SqlField = field.FieldName;
                data.SqlLib = field.Lib;
                data.SqlTable = field.Table;
                data.SqlType = field.RDBType;
                data.SqlSize = field.DBFieldSize;
                data.SqlExpB = QueryBuilder.BuildODBCFieldString(data, data.Name, data.Width, m_Protocol.SqlCastMode, m_Protocol.ProtocolConnection.ConRDBMStype, m_Protocol.ProtocolConnection.ConRDBMSEnum, m_DD);
                UpdateTableCheckBoxes(new TableHeader(field.Lib, field.Table));
                if (!th.Equals(string.Empty))
                    UpdateTableCheckBoxes(th);

                UpdateMainListView();
            };

            // Dropping a table field on the WHERE box appends a column reference built for the
            // connection's RDBMS.
            var dragDropSqltableToWhere = new SimulatedDragDrop<ListViewItem, System.Windows.Controls.ListView, TextBox, TextBox>(st.ListView, WhereTextBox, false, false);
            dragDropSqltableToWhere.OnDrop += delegate(object sender, DragDropEventArgs e)
            {
                if (sender == null || e.DragDropData == null) return;
                var tbl = e.DragDropData as TableField;
                WhereTextBox.Text += RDBMS.CreateStatement(tbl.Lib, tbl.Table, tbl.FieldName, m_Protocol.ProtocolConnection.ConRDBMSEnum);
            };

            st.MovingButton.Tag = st;
            st.MovingButton.PreviewMouseDown += MovingButton_MouseDown;
            st.MovingButton.PreviewMouseUp += MovingButton_MouseUp;

            // A resized table moves its rows, so layout is refreshed before the join lines are
            // redrawn.
            st.TableSizeChanged += delegate
            {
                UpdateLayout();
                DrawJoins();
            };

            st.DeleteButtonPressed += () => RemoveSQLTableFromCanvas(st.Header);

            UpdateTableCheckBoxes(st.Header);

            UpdateMainListView();
            DrawJoins();
            NotifyPropertyChanged("AutomaticQuery");
        }

        /// <summary>
        /// Starts a table drag: removing and re-adding the table puts it last in the canvas
        /// children, and the grab offset is the button centre within the table, so the table
        /// doesn't jump under the cursor.
        /// </summary>
        private void MovingButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var button = (System.Windows.Controls.Button)sender;
            movingTable = (SQLTable)button.Tag;
            TablesCanvas.Children.Remove(movingTable);
            TablesCanvas.Children.Add(movingTable);
            TablesCanvas.UpdateLayout();
            deltaX = button.TranslatePoint(new Point(0, 0), movingTable).X + button.ActualWidth / 2;
            deltaY = button.TranslatePoint(new Point(0, 0), movingTable).Y + button.ActualHeight / 2;
            TablesCanvas.PreviewMouseMove += SQLReader_MouseMove;
        }

        /// <summary>
        /// Drag state shared by the three mouse handlers: the table being moved and the grab
        /// offset.
        /// </summary>
        private SQLTable movingTable = null;
        private double deltaX = 0;
        private double deltaY = 0;

        private void MovingButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TablesCanvas.PreviewMouseMove -= SQLReader_MouseMove;
            movingTable = null;
        }

        /// <summary>
        /// Moves the dragged table with the mouse, clamped to non-negative coordinates, and stores
        /// the new position on every field mapped to it so Save keeps the layout.
        /// </summary>
        private void SQLReader_MouseMove(object sender, MouseEventArgs e)
        {
            // A mouse-up outside the button is caught here: once the left button is no longer
            // pressed, the drag ends.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                MovingButton_MouseUp(null, null);
                return;
            }

            if (movingTable == null) return;

            var y = e.GetPosition(TablesCanvas).Y - deltaY;
            var x = e.GetPosition(TablesCanvas).X - deltaX;

            x = Math.Max(0, x);
            y = Math.Max(0, y);

            Canvas.SetTop(movingTable, y);
            Canvas.SetLeft(movingTable, x);

            foreach (var field in m_TmpFields)
            {
                if (field.SqlTable.Equals(movingTable.Title) && field.SqlLib.Equals(movingTable.Lib))
                {
                    field.RdbTblLeft = (int)x;
                    field.RdbTblTop = (int)y;
                }
            }

            DrawJoins();
        }

        /// <summary>
        /// The first working field mapped to this table supplies the stored position.
        /// </summary>
        private Point GetPosition(SQLTable st, Point origin)
        {
            foreach (var field in m_TmpFields)
            {
                if (field.SqlTable.Equals(st.Title) && field.SqlLib.Equals(st.Lib))

                    return new Point(field.RdbTblLeft, field.RdbTblTop);
            }
            return origin;
        }

        /// <summary>
        /// Opens the connection dialog; saving stores the connection on the server and reconnects
        /// to it, and deleting rebuilds the RDB list from the server reply.
        /// </summary>
        private void OpenConnectionConfigurator(CreateNewConnection cn, bool modifing)
        {
            var mw = new BoardModalWindow(cn, cn.ClosingButtons)
            {
                Title = Localize.Me("Connection parameters")
            };

            // A new connection whose name matches an existing one, ignoring case, is accepted only
            // if the user agrees to overwrite it.
            if (!modifing)
                cn.ValidationFunction = p =>
                {
                    if (!AvailableRDB.Contains(p.ConName, StringComparer.OrdinalIgnoreCase))
                        return true;
                    var msg = BoardMessageBox.Show("A connection with this name already exists. Do you want to owerwrite it?",
                        "Server error",
                        MessageBoxButton.YesNo, MessageBoxImage.Question);
                    return msg == MessageBoxResult.Yes;
                };
            mw.WindowClosed += (sender2, args2) =>
            {
                if (args2.ClickedClosingButton == ((CreateNewConnection)args2.DialogContent)._okButton)
                {
                    var p = ((CreateNewConnection)args2.DialogContent).Connection;
                    DisableGUI();
                    var save = new BoardBackgroundWorker<ProtocolConnection, bool>();
                    save.DoWork += (o, workEvents) => workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_SaveConnection(m_DBName, workEvents.Argument);
                    save.RunWorkerCompleted += (o, workEvents) =>
                    {
                        EnableGUI();
                        if (workEvents.Result)
                        {
                            // The saved name goes to the top of the list, but SortRDBConnections
                            // re-sorts it right after, with the protocol's current connection
                            // placed first.
                            if (!m_AvailableRDB.Contains(p.ConName))
                            {
                                m_AvailableRDB.Insert(0, p.ConName);
                            }
                            else
                            {
                                m_AvailableRDB.Remove(p.ConName);
                                m_AvailableRDB.Insert(0, p.ConName);
                            }
                            SortRDBConnections();
                            RDBComboBox.Items.Refresh();
                            // The saved connection becomes the protocol connection and the
                            // selection, and the canvas is reloaded from it.
                            m_Protocol.ProtocolConnection = p;
                            SelectedConnection = p.ConName;
                            TablesCanvas.Children.Clear();
                            m_SQLTables.Clear();
                            ConnectToDB(p.ConName);
                        }
                        else
                            BoardMessageBox.Show("Cannot save connection.", "Server error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    };
                    save.RunWorkerFailed += (sender, workEvents) =>
                    {
                        EnableGUI();
                        BoardMessageBox.Show("Cannot save connection.", "Server error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    };
                    save.RunWorkerAsync(p);
                }
                else if (args2.ClickedClosingButton == ((CreateNewConnection)args2.DialogContent)._deleteButton)
                {
                    DisableGUI();
                    var delete = new BoardBackgroundWorker<string, string[]>();
                    delete.DoWork += (o, workEvents) => workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_DeleteConnection(m_DBName, workEvents.Argument);
                    delete.RunWorkerCompleted += (o, workEvents) =>
                                                 {
                                                     EnableGUI();
                                                     // The delete reply is the remaining connection list;
                                                     // only "@" entries are kept, and the selection and
                                                     // active connection are cleared.
                                                     m_AvailableRDB.Clear();
                                                     foreach (var con in workEvents.Result)
                                                     {
                                                         if (con.StartsWith("@"))
                                                             m_AvailableRDB.Add(con.TrimStart(new[] { '@' }));

                                                     }
                                                     SortRDBConnections();
                                                     RDBComboBox.Items.Refresh();
                                                     SelectedConnection = null;
                                                     ActiveConnection = null;
                                                     ListViewRDB.Init(new List<string>(), m_Protocol);
                                                 };
                    delete.RunWorkerFailed += (o, workEvents) =>
                                              {
                                                  EnableGUI();
                                                  BoardMessageBox.Show("Cannot delete connection.", "Server error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                              };
                    var connectionName = ((CreateNewConnection)mw.DialogContent).Connection.ConName;
                    delete.RunWorkerAsync(connectionName);
                }
            };
            mw.ShowDialog(false);
        }

        /// <summary>
        /// Copies the generated query into the manual editor and switches the protocol to manual
        /// mode.
        /// </summary>
        private void CopyManualSQLClick(object sender, RoutedEventArgs e)
        {
            ManualQuery = AutomaticQuery;
            m_Protocol.SqlManual = 1;
        }

        /// <summary>
        /// Back to automatic mode; the fields are re-sorted because sorting is skipped while a
        /// manual query is active.
        /// </summary>
        private void ClearManualSQLClick(object sender, RoutedEventArgs e)
        {
            ManualQuery = string.Empty;
            m_Protocol.SqlManual = 0;
            SortFields(m_TmpFields, m_ProtocolType, CanSort());
            UpdateMainListView();
            NotifyPropertyChanged("AutomaticQuery");
        }

        private void ActivateManualQuery(object sender, RoutedEventArgs e)
        {
            m_Protocol.SqlManual = 1;
        }

        /// <summary>
        /// Clicking toggles the read mode: any non-default mode goes back to default; otherwise
        /// measures and cubes become "from", attributes become "to", and dictionary items become
        /// "to" only when their entity is not default temporal.
        /// </summary>
        private void ModeClick(object sender, RoutedEventArgs e)
        {
            var field = ((FrameworkElement)sender).Tag as MDBODBCAbstractItem;
            if (field == null) return;
            if (field.Mode != DBManagerReadTypeEnum.@default)
                field.Mode = DBManagerReadTypeEnum.@default;
            else
                switch (field.Type)
                {
                    case DBManagerDataReaderFieldTypeEnum.Measure:
                    case DBManagerDataReaderFieldTypeEnum.HyperCube:
                        field.Mode = DBManagerReadTypeEnum.from;
                        break;
                    case DBManagerDataReaderFieldTypeEnum.xDBItem:
                        if (!m_DD.Entities[field.Idx].IsDefaultTemporal)
                            field.Mode = DBManagerReadTypeEnum.to;
                        break;
                    case DBManagerDataReaderFieldTypeEnum.xAttribute:
                        field.Mode = DBManagerReadTypeEnum.to;
                        break;
                }

            UpdateMainListView();
        }

        /// <summary>
        /// Toggles the sum flag; MoreOpt and Custom fields can't be summed.
        /// </summary>
        private void SumClick(object sender, RoutedEventArgs e)
        {
            var field = (MDBODBCAbstractItem)((TextBlock)sender).Tag;
            if (field.Type == DBManagerDataReaderFieldTypeEnum.MoreOpt || field.Type == DBManagerDataReaderFieldTypeEnum.Custom)
                return;
            field.FlagSum = !field.FlagSum;
            UpdateMainListView();
            e.Handled = true;
        }

        /// <summary>
        /// Toggles the IN flag; cubes, MoreOpt and Custom fields don't take it.
        /// </summary>
        private void INClick(object sender, RoutedEventArgs e)
        {
            var field = (MDBODBCAbstractItem)((TextBlock)sender).Tag;
            if (field.Type == DBManagerDataReaderFieldTypeEnum.HyperCube || field.Type == DBManagerDataReaderFieldTypeEnum.MoreOpt || field.Type == DBManagerDataReaderFieldTypeEnum.Custom)
                return;
            field.FlagIN = !field.FlagIN;
            UpdateMainListView();
            e.Handled = true;
        }

        private void RefreshSQLClick(object sender, RoutedEventArgs e)
        {
            NotifyPropertyChanged("AutomaticQuery");
            e.Handled = true;
        }

        /// <summary>
        /// Both setters also notify IsConnected and CanConnect, which derive from these two names.
        /// </summary>
        public string ActiveConnection
        {
            get { return _activeConnection; }
            set
            {
                _activeConnection = value;
                NotifyPropertyChanged("ActiveConnection");
                NotifyPropertyChanged("IsConnected");
                NotifyPropertyChanged("CanConnect");
            }
        }
        public string SelectedConnection
        {
            get { return _selectedConnection; }
            set
            {
                _selectedConnection = value;
                NotifyPropertyChanged("SelectedConnection");
                NotifyPropertyChanged("IsConnected");
                NotifyPropertyChanged("CanConnect");
            }
        }

        /// <summary>
        /// True only when a non-blank selection equals the non-blank active connection.
        /// </summary>
        public bool IsConnected
        {
            get { return !string.IsNullOrWhiteSpace(SelectedConnection) && !string.IsNullOrWhiteSpace(ActiveConnection) && SelectedConnection == ActiveConnection; }
        }

        /// <summary>
        /// Any non-null selection, even a blank one, allows connecting while not connected; the
        /// Connect command then ignores blank names.
        /// </summary>
        public bool CanConnect
        {
            get { return !IsConnected && SelectedConnection != null; }
        }

        public RelayCommand EditConnectionCommand { get; private set; }
        public RelayCommand CreateConnectionCommand { get; private set; }
        public RelayCommand ConnectCommand { get; private set; }

        /// <summary>
        /// The SQL expression of every field depends on the cast mode and the connection type, so
        /// every expression is rebuilt here.
        /// </summary>
        private void ChangedDataType(object sender, SelectionChangedEventArgs e)
        {
            foreach (var field in m_TmpFields)
            {
                field.SqlExpB = QueryBuilder.BuildODBCFieldString(field, field.Name, field.Width, m_Protocol.SqlCastMode, m_Protocol.ProtocolConnection.ConRDBMStype, m_Protocol.ProtocolConnection.ConRDBMSEnum, m_DD);
            }
            NotifyPropertyChanged("AutomaticQuery");
        }

        private void ChangedJoinSyntax(object sender, SelectionChangedEventArgs e)
        {
            NotifyPropertyChanged("AutomaticQuery");
        }

        /// <summary>
        /// Ticking an extra-option box adds a new column of that kind; unticking removes the first
        /// column with that option through RemoveItemFromMainList.
        /// </summary>
        private void MoreOptCheck(object sender, RoutedEventArgs e)
        {
            var cb = (System.Windows.Controls.CheckBox)sender;

            if (cb.IsChecked.Value)
            {
                MDBODBCMoreOpt mdbodbc;
                if (cb == UserIDCB)
                    mdbodbc = new MDBODBCMoreOpt(DBManagerRolapMoreOpt.UserId);
                else if (cb == DateCreatedCB)
                    mdbodbc = new MDBODBCMoreOpt(DBManagerRolapMoreOpt.DateCreated);
                else
                    mdbodbc = new MDBODBCMoreOpt(DBManagerRolapMoreOpt.DateModified);
                m_TmpFields.Add(mdbodbc);
                mdbodbc.IsUsed = true;
            }
            else
            {
                DBManagerRolapMoreOpt option;
                if (cb == UserIDCB)
                    option = DBManagerRolapMoreOpt.UserId;
                else if (cb == DateCreatedCB)
                    option = DBManagerRolapMoreOpt.DateCreated;
                else
                    option = DBManagerRolapMoreOpt.DateModified;


                MDBODBCAbstractItem itemToRemove = null;
                foreach (MDBODBCAbstractItem item in m_TmpFields)
                {
                    if (item.MoreOpt != option) continue;
                    itemToRemove = item;
                    break;
                }
                if (itemToRemove != null)
                    RemoveItemFromMainList(itemToRemove);
            }
            UpdateMainListView();
            e.Handled = true;
        }

        /// <summary>
        /// Lists the connection's tables in the background; success replaces the protocol
        /// connection with the one returned and hands the table list to ParseConnectionResponse.
        /// </summary>
        private void ConnectToDB(string conName)
        {
            DisableGUI();
            var getConnectionMoreOptData = new BoardBackgroundWorker<string, DataReadSqlTablesResponse>();
            getConnectionMoreOptData.DoWork += (o, workEvents) => workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_GetSqlTablesList(m_DBName, conName, string.Empty);
            getConnectionMoreOptData.RunWorkerCompleted += (o, workEvents) =>
                                                           {
                                                               var resp = workEvents.Result;
                                                               m_Protocol.ProtocolConnection = resp.Connection;

                                                               // An empty table list means the database is empty or
                                                               // unreachable; the connection is not marked active.
                                                               if (resp.Tables.Count == 0)
                                                               {
                                                                   BoardMessageBox.Show("Database empty or unavailable.", "Server error", MessageBoxButton.OK, MessageBoxImage.Warning);
                                                                   EnableGUI();
                                                                   return;
                                                               }

                                                               ActiveConnection = SelectedConnection;
                                                               ParseConnectionResponse(resp);
                                                           };
            getConnectionMoreOptData.RunWorkerFailed += (sender, workEvents) =>
                                                        {
                                                            // After a failure the connection definition is
                                                            // fetched again so the protocol still has a
                                                            // connection object before the GUI is re-enabled.
                                                            var getConnectionError = new BoardBackgroundWorker<string, ProtocolConnection>();
                                                            getConnectionError.DoWork += (o, workEvents2) => workEvents2.Result = BoardServerInterface.BoardServerInterface.DataReader_GetConnection(m_DBName, workEvents2.Argument);
                                                            getConnectionError.RunWorkerCompleted += (o, workEvents2) =>
                                                            {
                                                                m_Protocol.ProtocolConnection = workEvents2.Result;
                                                                EnableGUI();
                                                                BoardMessageBox.Show("Database not available.", "Server error", MessageBoxButton.OK, MessageBoxImage.Warning);
                                                            };
                                                            getConnectionError.RunWorkerFailed += (o, workEvents2) =>
                                                            {
                                                                EnableGUI();
                                                                BoardMessageBox.Show("Database not available.", "Server error", MessageBoxButton.OK, MessageBoxImage.Warning);
                                                            };
                                                            getConnectionError.RunWorkerAsync(conName);
                                                        };
            // The RDB list is cleared while the request runs.
            ListViewRDB.Init(new List<string>(), m_Protocol);
            getConnectionMoreOptData.RunWorkerAsync(m_Protocol.TablesFilter);
        }

        /// <summary>
        /// Shows the server's tables, then reloads every table used by a mapped field or a join
        /// that still exists on the server, marking each as used.
        /// </summary>
        private void ParseConnectionResponse(DataReadSqlTablesResponse resp)
        {
            for (var i = 0; i < resp.Tables.Count; i++)
            {
                // Leading and trailing dots are trimmed, so ".A" becomes "A", matching the header
                // form used for comparison below.
                resp.Tables[i] = resp.Tables[i].Trim('.');
            }
            ListViewRDB.Init(resp.Tables, m_Protocol);
            NotifyPropertyChanged("AutomaticQuery");
            var temp = new List<string>();
            foreach (var field in m_TmpFields)
            {
                var sql = new TableHeader(field.SqlLib, field.SqlTable).ToString();

                if (!temp.Contains(sql) && resp.Tables.Contains(sql))
                    temp.Add(sql);
            }

            foreach (var join in m_Protocol.SqlJoin)
            {
                var l = new TableHeader(join.LLib, join.LTable).ToString();

                if (!temp.Contains(l) && resp.Tables.Contains(l))
                    temp.Add(l);

                var r = new TableHeader(join.RLib, join.RTable).ToString();

                if (!temp.Contains(r) && resp.Tables.Contains(r))
                    temp.Add(r);
            }

            // Loaded at (0, 0); GetPosition replaces that with any saved position.
            GetTableFields(temp, new Point(0, 0));

            foreach (RDBWrapper i in ListViewRDB.Items)
            {
                if (temp.Contains(i.FieldName))
                    i.IsUsed = true;
            }

            if (ListViewRDB.ListView.Items.Count > 0)
                ListViewRDB.ListView.ScrollIntoView(ListViewRDB.ListView.Items[0]);

            // When tables are loading, the GUI is re-enabled by GetTableFields' completion;
            // otherwise it is re-enabled here.
            if (temp.Count == 0) EnableGUI();

            TabItemRDB.Focus();

            // An MDX connection reads from a single table, so the WHERE and JOIN tabs are
            // disabled.
            if (IsUsingMDX)
            {
                TopTabControl.SelectedIndex = 0;
                TabItemWhere.IsEnabled = false;
                TabItemJoin.IsEnabled = false;
            }
            else
            {
                TabItemWhere.IsEnabled = true;
                TabItemJoin.IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs the automatic or the manual query on the server and shows the rows. The protocol is
        /// cloned first, saved locally to fill SqlSelect, and restored from the clone once the
        /// query ends or fails.
        /// </summary>
        private void Browse(bool auto)
        {
            if (!CheckJoinsAndSaveTablePosition())
                return;

            if (RDBComboBox.SelectedIndex != -1)
            {
                var tmpProtocol = Cloner.Clone(m_Protocol);

                if (!Save(false, true)) return;

                m_Protocol.SqlSelect = auto ? AutomaticQuery : ManualQuery;

                DisableGUI();
                var reader = new BoardBackgroundWorker<object, DataTable>();
                reader.DoWork += (o, workEvents) =>
                {
                    workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_GetSqlDataTable(m_DBName, m_Protocol);
                };
                reader.RunWorkerCompleted += (o, workEvents) =>
                {
                    EnableGUI();
                    m_Protocol = tmpProtocol;
                    NotifyPropertyChanged("Protocol");
                    if (workEvents.Result.Rows.Count > 0)
                    {
                        var bw = new BrowseWindow(workEvents.Result);
                        var mw = new BoardModalWindow(bw, bw.Close)
                        {
                            Title = Localize.Me("SQL Result")
                        };
                        mw.ShowDialog(800, 600, true);
                    }
                    else
                        BoardMessageBox.Show("No rows returned.", "Server error", MessageBoxButton.OK, MessageBoxImage.Warning);
                };
                reader.RunWorkerFailed += (o, workEvents) =>
                {
                    EnableGUI();
                    m_Protocol = tmpProtocol;
                    NotifyPropertyChanged("Protocol");
                    BoardMessageBox.Show(string.Format(Localize.Me("Invalid query:\r\n{0}"), workEvents.Error.Message), Localize.Me("Server error"), MessageBoxButton.OK, MessageBoxImage.Warning, false);
                };
                reader.RunWorkerAsync();
            }
            else
                BoardMessageBox.Show("You must select a connection first.", "Server error", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Recomputes which columns of a drawn table are mapped, and copies each mapped column's
        /// type and size onto its field.
        /// </summary>
        private void UpdateTableCheckBoxes(TableHeader tableName)
        {
            if (m_SQLTables.ContainsKey(tableName))
            {
                var tbl = m_SQLTables[tableName];

                foreach (TableField field in tbl.Fields)
                {
                    field.IsUsed = false;
                    foreach (var odbcField in m_TmpFields)
                    {
                        if (!odbcField.SqlField.Equals(field.FieldName) || !odbcField.SqlLib.Equals(field.Lib) || !odbcField.SqlTable.Equals(field.Table))
                            continue;
                        odbcField.SqlType = field.RDBType;
                        odbcField.SqlSize = field.DBFieldSize;
                        field.IsUsed = true;
                        break;
                    }
                }
            }
        }

        private bool Save()
        {
            return Save(true, true);
        }

        /// <summary>
        /// Sorting is refused while ETL formulas exist or a manual query is active; a manual flag
        /// with an empty manual query first falls back to the automatic query.
        /// </summary>
        private bool CanSort()
        {
            if (m_Protocol.ETLFormulas.Count > 0)
                return false;
            if (ManualQuery == string.Empty && m_Protocol.SqlManual == 1)
            {
                m_Protocol.SqlSelect = AutomaticQuery;
                m_Protocol.SqlManual = 0;
            }
            if (m_Protocol.SqlManual == 1)
                return false;
            return true;
        }

        /// <summary>
        /// Writes the working fields and the query into the protocol, and with andSaveAlsoOnServer
        /// also stores it on the server and raises SaveCompleted. It returns false on a forbidden
        /// title, an unjoined table or a field with no SQL mapping.
        /// </summary>
        public bool Save(bool andSaveAlsoOnServer, bool showMessageBox)
        {
            if (m_ForbiddenNames.Contains(m_Protocol.Title) && !string.IsNullOrEmpty(m_Protocol.Title))
            {
                if (showMessageBox)
                    BoardMessageBox.Show("A protocol with this name already exists.", "SQL Reader", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // An empty title becomes the first free "Untitled n"; with "Untitled 1" forbidden, it
            // becomes "Untitled 2".
            if (string.IsNullOrEmpty(m_Protocol.Title))
            {
                var untitled = Localize.Me("Untitled");
                var index = 1;
                while (m_ForbiddenNames.Contains(untitled + " " + index))
                    index++;
                m_Protocol.Title = untitled + " " + index;
            }
            if (m_TmpFields.Count > 0)
            {
                if (!CheckJoinsAndSaveTablePosition()) return false;
                m_Protocol.Fields.Clear();
                SortFields(m_TmpFields, m_ProtocolType, CanSort());
                // Only fields with an SQL expression are written; an unmapped field aborts the
                // save unless it is a DrillThrough placeholder, which is skipped.
                foreach (var field in m_TmpFields)
                {
                    if (!field.SqlExpB.Equals(string.Empty))
                    {
                        var dataReadField = new ROLAPDataReadField
                                            {
                                                Type = field.Type,
                                                Mode = field.Mode,
                                                FlagSum = (byte)(field.FlagSum ? 1 : 0)
                                            };

                        if (m_ProtocolType == DataReadProtocolType.DataMart || m_ProtocolType == DataReadProtocolType.DrillThrough)
                        {
                            dataReadField.FlagNoWhere = (byte)(field.FlagIN ? 1 : 0);
                            dataReadField.MoreOpt = (byte)field.MoreOpt;
                        }

                        if (field.Type == DBManagerDataReaderFieldTypeEnum.HyperCube)
                            dataReadField.HyperCubeIdx = field.Idx;
                        else
                            dataReadField.EntityIdx = field.Idx;
                        dataReadField.SqlexpB = field.SqlExpB;
                        dataReadField.Sqlfield = field.SqlField;
                        dataReadField.SqlLib = field.SqlLib;
                        dataReadField.Sqltable = field.SqlTable;
                        dataReadField.RdbTblLeft = field.RdbTblLeft;
                        dataReadField.RdbTblTop = field.RdbTblTop;
                        m_Protocol.Fields.Add(dataReadField);
                    }
                    else
                    {
                        if (field.MoreOpt != DBManagerRolapMoreOpt.DrillThrough)
                        {
                            if (showMessageBox)
                                BoardMessageBox.Show(string.Format(Localize.Me("Field '{0}' must be mapped to an SQL field."), field.Name), Localize.Me("Server error"), MessageBoxButton.OK, MessageBoxImage.Warning, false);
                            return false;
                        }
                    }
                }
            }

            // SqlManual 1 with an empty manual query falls back to the automatic query; 0 uses the
            // automatic query; 1 uses the manual query; any other value is reset to 0 with the
            // automatic query.
            if (string.IsNullOrEmpty(ManualQuery) && m_Protocol.SqlManual == 1)
            {
                m_Protocol.SqlSelect = AutomaticQuery;
                m_Protocol.SqlManual = 0;
            }
            else if (m_Protocol.SqlManual == 0)
            {
                m_Protocol.SqlSelect = AutomaticQuery;
            }
            else if (m_Protocol.SqlManual == 1)
            {
                m_Protocol.SqlSelect = ManualQuery;
            }
            else
            {
                m_Protocol.SqlSelect = AutomaticQuery;
                m_Protocol.SqlManual = 0;
            }

            if (andSaveAlsoOnServer)
            {
                if (m_Protocol.ETLFormulas.Count > 0)
                {
                    if (showMessageBox)
                        BoardMessageBox.Show("You have an active ETL.\r\nPlease update it to reflect the new changes made here.", "ETL active", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                if (m_Protocol.Idx != 0 && m_Protocol.SqlManual == 1)
                {
                    if (showMessageBox)
                        BoardMessageBox.Show("You have a manual query.\r\nPlease update it to reflect the new changes made here.", "ETL active", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                DisableGUI();
                var idx = 0;
                // These server calls run on the UI thread between DisableGUI and EnableGUI; each
                // protocol kind has its own save call.
                if (m_ProtocolType == DataReadProtocolType.SqlServer)
                {
                    idx = BoardServerInterface.BoardServerInterface.DataReader_SetODBCProtocol(m_DBName, m_Protocol, m_Groups);
                    // A new positive index fills the first zero slot in the first group that has
                    // one, and the groups are then saved.
                    if (idx > 0)
                    {
                        bool isset = false;
                        foreach (DB_Group t in m_Groups)
                        {
                            for (int j = 0; j < t.Items.Count; j++)
                            {
                                if (t.Items[j] == 0)
                                {
                                    t.Items[j] = idx;
                                    isset = true;
                                    break;
                                }
                            }
                            if (isset)
                                break;
                        }
                        BoardServerInterface.BoardServerInterface.DataReader_SetODBCGroups(m_DBName, m_Groups);
                    }
                }
                else if (m_ProtocolType == DataReadProtocolType.DataMart)
                {
                    idx = BoardServerInterface.BoardServerInterface.DataReader_SetROLAPProtocol(m_DBName, (ROLAPDataReadProtocol)m_Protocol);
                }
                else if (m_ProtocolType == DataReadProtocolType.DrillThrough)
                {
                    idx = BoardServerInterface.BoardServerInterface.DataReader_SetDTProtocol(m_DBName, (DrillThroughDataReadProtocol)m_Protocol, m_Groups);
                    if (idx > 0)
                    {
                        bool isset = false;
                        foreach (DB_Group t in m_Groups)
                        {
                            for (int j = 0; j < t.Items.Count; j++)
                            {
                                if (t.Items[j] == 0)
                                {
                                    t.Items[j] = idx;
                                    isset = true;
                                    break;
                                }
                            }
                            if (isset)
                                break;
                        }
                        BoardServerInterface.BoardServerInterface.DataReader_SetDTGroups(m_DBName, m_Groups);
                    }
                }
                EnableGUI();
                // The returned index, 0 when no branch set one, is stored on the protocol and
                // passed to SaveCompleted listeners.
                m_Protocol.Idx = idx;
                OnSaveCompleted(idx);
            }
            return true;
        }

        public delegate void SaveCompletedHandler(int idx);

        public event SaveCompletedHandler SaveCompleted;

        protected void OnSaveCompleted(int idx)
        {
            if (SaveCompleted != null) 
                SaveCompleted.Invoke(idx);
        }

        /// <summary>
        /// With two or more tables drawn, each must appear in at least one join; the tables' canvas
        /// positions are also copied onto their mapped fields.
        /// </summary>
        private bool CheckJoinsAndSaveTablePosition()
        {
            foreach (var table in m_SQLTables.Values)
            {
                if (m_SQLTables.Count > 1)
                {
                    var ok = false;
                    foreach (var join in Joins)
                    {
                        if ((join.Join.LLib == table.Header.Lib && join.Join.LTable == table.Header.Name) || (join.Join.RLib == table.Header.Lib && join.Join.RTable == table.Header.Name))
                        {
                            ok = true;
                            break;
                        }
                    }
                    if (!ok)
                    {
                        BoardMessageBox.Show("You cannot have more than one table without join.", "SQL Reader", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
                foreach (var field in m_TmpFields)
                {
                    if (field.SqlTable.Equals(table.Title) && field.SqlLib.Equals(table.Lib))
                    {
                        field.RdbTblLeft = (int)Canvas.GetLeft(table);
                        field.RdbTblTop = (int)Canvas.GetTop(table);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Clears any selection at once, so rows in the main grid never stay selected.
        /// </summary>
        private void MainSelected(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                Data_ListViewMain.SelectedIndex = -1;
                e.Handled = true;
            }
        }
        private void JoinSelected(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                Data_ListViewJoin.SelectedIndex = -1;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Every change to the working list ends here, so the grid and the generated query stay in
        /// step.
        /// </summary>
        private void UpdateMainListView()
        {
            NotifyPropertyChanged("Fields");
            Data_ListViewMain.Items.Refresh();
            NotifyPropertyChanged("AutomaticQuery");
        }

        #region Private properties
        /// <summary>
        /// False while no connection is set; otherwise true only for an MDX API connection.
        /// </summary>
        private bool IsUsingMDX
        {
            get
            {
                if (m_Protocol.ProtocolConnection == null) return false;
                return m_Protocol.ProtocolConnection.ConRDBMSEnum == RDBMSType.APIConnection_MDX;
            }
        }
        #endregion

        private void SQLFieldLostFocus(object sender, RoutedEventArgs e)
        {
            NotifyPropertyChanged("AutomaticQuery");
        }

        #region EventHandlers

        /// <summary>
        /// Asks the server to create a table for the cube version, with the chosen extra columns,
        /// and maps the returned columns onto the working fields by position before reconnecting.
        /// </summary>
        private void CreateROLAPTable(object sender, RoutedEventArgs e)
        {
            var res = BoardMessageBox.Show("Do you want to create a new table?", "Create Table", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (MessageBoxResult.No.Equals(res))
                return;
            if (RDBComboBox.SelectedIndex != -1)
            {
                var tmp = m_TmpFields.OfType<MDBODBCMoreOpt>();
                var userId = tmp.Any(x => x.MoreOpt == DBManagerRolapMoreOpt.UserId);
                var dateCreated = tmp.Any(x => x.MoreOpt == DBManagerRolapMoreOpt.DateCreated);
                var dateMod = tmp.Any(x => x.MoreOpt == DBManagerRolapMoreOpt.DateModified);

                DisableGUI();
                var worker = new BoardBackgroundWorker<object, string[]>();
                worker.DoWork += (o, args) => args.Result = BoardServerInterface.BoardServerInterface.DataReader_CreateSqlTable(m_DBName, m_Protocol.ProtocolConnection.ConName, m_Cube, m_CubeVersion, userId, dateCreated, dateMod, false, null);
                worker.RunWorkerCompleted += (sender1, e1) =>
                {
                    // The returned layout is parsed without drawing; column i maps to working
                    // field i, and columns beyond the field count are ignored.
                    var fields = ParseTableFields(e1.Result, new Point(), false);
                    for (int i = 0; i < fields.Count(); i++)
                    {
                        if (i < m_TmpFields.Count)
                        {
                            m_TmpFields[i].SqlField = fields[i].FieldName;
                            m_TmpFields[i].SqlLib = fields[i].Lib;
                            m_TmpFields[i].SqlTable = fields[i].Table;
                            m_TmpFields[i].SqlType = fields[i].RDBType;
                            m_TmpFields[i].SqlSize = fields[i].DBFieldSize;
                            m_TmpFields[i].SqlExpB =
                                QueryBuilder.BuildODBCFieldString(
                                    m_TmpFields[i],
                                    m_TmpFields[i].Name,
                                    m_TmpFields[i].Width,
                                    m_Protocol.SqlCastMode,
                                    m_Protocol.ProtocolConnection.ConRDBMStype,
                                    m_Protocol.ProtocolConnection.ConRDBMSEnum,
                                    m_DD);
                        }
                    }
                    EnableGUI();
                    // The canvas is cleared and the connection reloaded, so the new table appears
                    // among the drawn tables.
                    TablesCanvas.Children.Clear();
                    m_SQLTables.Clear();
                    ConnectToDB(m_Protocol.ProtocolConnection.ConName);
                };
                worker.RunWorkerFailed += delegate
                {
                    EnableGUI();
                    BoardMessageBox.Show("Unable to create table.", "Server error", MessageBoxButton.OK, MessageBoxImage.Warning);
                };
                worker.RunWorkerAsync();
            }
            else
                BoardMessageBox.Show("You must select a connection first.", "Server error", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void OpenRolapLogCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BoardOptionsDefault.OpenSQLLog();
        }
        #endregion

        /// <summary>
        /// Picking a connection moves keyboard focus to the Connect button so the user can confirm
        /// at once.
        /// </summary>
        private void RDBComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Keyboard.Focus(_ConnectButton);
        }
        #endregion
    }
}
