/*
 * Edits a text-file data-reader protocol: the dialog copies the protocol's settings into its
 * controls, asks the server for a sample row of the chosen file or URL, and lets the user map
 * database items onto fixed-width character ranges or CSV columns of that row. Mapped items live
 * in m_TmpFields; the raw preview row lives in m_ParseFileLine for fixed-width mode and in
 * m_ParsedCsvTable for CSV mode. SetParsedStringToFields recomputes every item's preview text from
 * whichever of the two is active. Most property setters write straight into m_Protocol, while the
 * field list and across selection are copied in only by MapFieldsToProtocol. On OK, Save validates
 * through MapFieldsToProtocol and then sends the protocol and its groups to the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardProcedures;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardSilverlightSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using TextBox = System.Windows.Controls.TextBox;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Interaction logic for ASCIIReader.xaml
    /// </summary>
    public partial class ASCIIReader
    {
        /// <summary>
        /// The protocol being edited. The Title, Path, Pattern, URL, delimiter and mode setters
        /// write into this object as soon as they run, not only when OK is pressed.
        /// </summary>
        private readonly AsciiDataReadProtocol m_Protocol;
        /// <summary>
        /// Ordered list of the mapped items. These are the same objects shown in MDBListView, so
        /// resetting Start, Width or IsUsed on them also changes what that list shows. Order
        /// matters: MapFieldsToProtocol checks each description field against the item just before
        /// it.
        /// </summary>
        private List<IMDBItem> m_TmpFields = new List<IMDBItem>();
        /// <summary>
        /// Entities offered in AcrossCombo. The value is replaced in ParseProtocolAndGetAcross; the
        /// initial empty collection keeps bindings from seeing null before that.
        /// </summary>
        private ReadOnlyObservableCollection<Entity> m_AcrossEntities = new ReadOnlyObservableCollection<Entity>(new ObservableCollection<Entity>());
        /// <summary>
        /// Elements chosen for the across entity. The list object is never replaced, only cleared
        /// or edited, so Data_ListViewAcrossB needs an explicit Items.Refresh after each change.
        /// </summary>
        private readonly List<Element> m_SelectedAcrossElements = new List<Element>();
        /// <summary>
        /// Preview table for CSV mode. The ParsedCSVTable getter creates it lazily, so setting it
        /// to null means "rebuild the default empty table on the next read".
        /// </summary>
        private DataTable m_ParsedCsvTable;

        private readonly string m_DBname;
        private readonly List<DB_Group> m_Groups;
        /// <summary>
        /// Protocol names already in use. Title must not be one of them when validation runs, and
        /// they are skipped when an "Untitled N" name is generated.
        /// </summary>
        private readonly List<string> m_ForbiddenNames;

        /// <summary>
        /// Text of the current sample row in fixed-width mode. It is empty when no row is loaded,
        /// and SetParsedStringToFields then leaves every preview blank.
        /// </summary>
        private string m_ParseFileLine = string.Empty;

        /// <summary>
        /// Cancel gets no Click handler here. IsCancel ties it to the Escape key instead, while
        /// Clear and OK are wired to their handlers.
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

        private readonly Button _clearButton = new Button();
        public readonly Button _cancelButton = new Button();
        private readonly Button _okButton = new Button();

        /// <summary>
        /// Footer order is Clear, OK, Cancel.
        /// </summary>
        public override Button[] GetFooterButtons()
        {
            return new Button[] { _clearButton, _okButton, _cancelButton };
        }

        public override Button[] GetClosingButtons()
        {
            return new Button[] { _cancelButton, _okButton };
        }

        /// <summary>
        /// The constructor only stores its arguments and wires events. Filling the controls is
        /// deferred to the Initialized handler, because the named controls exist only after
        /// InitializeComponent.
        /// </summary>
        public ASCIIReader(AsciiDataReadProtocol p, string DBName, List<DB_Group> groups, List<string> forbiddenNames)
        {
            DataContext = this;
            m_Protocol = p;
            m_DBname = DBName;
            m_Groups = groups;
            m_ForbiddenNames = forbiddenNames;

            // Subscribed before InitializeComponent because the root's Initialized event is raised
            // during that call. If it were attached afterwards, it could miss the event.
            Initialized += delegate
            {
                // RowTextBox.Tag holds the current row number as a boxed int. Setting it to 0 here
                // keeps the (int) casts in CSVFirstRowHeaders and the row buttons valid before any
                // row is loaded.
                RowTextBox.Tag = 0;
                TitleTextBox.Text = p.Title;
                PathTextBox.Text = p.Path;
                PatternTextBox.Text = p.Pattern;
                // Controls stay disabled while the data dictionary is read and the protocol is
                // turned back into mapped items. EnableGUI below reopens them.
                DisableGUI();

                DataDictionary dd = BoardContext.Current.GetDataDictionary(DBName);
                List<MDBAbstractItem> items = new MDBEntitiesContainer(dd).List;

                MDBListView.Init(items);

                AllElementsAcrossPanel.DatabaseName = DBName;
                AllElementsAcrossPanel.IsEnabled = true;

                // Receives m_TmpFields as its output list, so the existing mapping is rebuilt
                // before the preview and the list refresh below.
                ASCIISAPUtils.ParseProtocolAndGetFields(p, items, m_TmpFields);
                ParseProtocolAndGetAcross(dd);

                EnableGUI();
                // Passing nulls is fine because Refresh_Click ignores its arguments. In HTTP mode
                // it loads row 1 from the URL; otherwise it fetches the file list for Path and
                // Pattern.
                Refresh_Click(null, null);
                UpdateMainListView();
            };

            InitializeComponent();

            ReadLineGrid.InitReadLineGrid(6, Data_ListViewMain);


            // Adding an item that is already mapped does nothing. Adding a cube first maps one
            // list item for each of the cube's entities: the first unused item with that Idx that
            // is neither a cube nor a description. The break limits it to one item per entity. For
            // example, a cube over entities 3 and 7 inserts the item for 3, then the item for 7,
            // then the cube itself, each placed by InsertFieldInTheRightPlace.
            MDBListView.ItemAdded +=
                item =>
                {
                    if (!m_TmpFields.Contains((IMDBItem)item))
                    {
                        // If a cube is mapped, then map all it's entities as specified
                        if (item.Type == DBManagerDataReaderFieldTypeEnum.CUBE)
                        {
                            MDBAsciiCube cubeItem = (MDBAsciiCube)item;
                            foreach (int entityIdx in cubeItem.Cube.GetCubeEntityFirstVersionIdxs())
                            {
                                foreach (IMDBItem tmp in MDBListView.Items)
                                {
                                    if (tmp.Idx == entityIdx &&
                                        !tmp.IsUsed &&
                                        tmp.Type != DBManagerDataReaderFieldTypeEnum.CUBE &&
                                        tmp.Type != DBManagerDataReaderFieldTypeEnum.SUBCUBE_NAME)
                                    {
                                        ASCIISAPUtils.InsertFieldInTheRightPlace(tmp, m_TmpFields, ASCIISAPUtils.CanSortFields(m_Protocol));
                                        break;
                                    }
                                }
                            }
                        }

                        ASCIISAPUtils.InsertFieldInTheRightPlace((IMDBItem)item, m_TmpFields, ASCIISAPUtils.CanSortFields(m_Protocol));
                        UpdateMainListView();
                    }
                };

            // Unlike RemoveField_Click, this keeps the item's Start, Width and DivideBy and only
            // clears IsUsed.
            MDBListView.ItemRemoved += item =>
                                       {
                                           m_TmpFields.Remove((IMDBItem)item);
                                           item.IsUsed = false;
                                           UpdateMainListView();
                                       };


            
            #region SimulatedDragDrop

            // Dragging an item from the database list onto the mapping list repeats the cube
            // expansion done in ItemAdded. This path also refreshes the preview text at once.
            SimulatedDragDrop<ListViewItem, ListView, ListView, ListView> sim1 = new SimulatedDragDrop<ListViewItem, ListView, ListView, ListView>(MDBListView.ListView, Data_ListViewMain);
            sim1.OnDrop += (sender, e) =>
                              {
                                  IMDBItem item = (IMDBItem)e.DragDropData;
                                  if (item != null &&
                                      !m_TmpFields.Contains(item))
                                  {
                                      if (item.Type == DBManagerDataReaderFieldTypeEnum.CUBE)
                                      {
                                          MDBAsciiCube cubeItem = (MDBAsciiCube)item;
                                          foreach (int entityIdx in cubeItem.Cube.GetCubeEntityFirstVersionIdxs())
                                          {
                                              foreach (IMDBItem tmp in MDBListView.Items)
                                              {
                                                  if (tmp.Idx == entityIdx &&
                                                      !tmp.IsUsed &&
                                                      tmp.Type != DBManagerDataReaderFieldTypeEnum.CUBE &&
                                                      tmp.Type != DBManagerDataReaderFieldTypeEnum.SUBCUBE_NAME)
                                                  {
                                                      ASCIISAPUtils.InsertFieldInTheRightPlace(tmp, m_TmpFields, ASCIISAPUtils.CanSortFields(m_Protocol));
                                                      break;
                                                  }
                                              }
                                          }
                                      }
                                      ASCIISAPUtils.InsertFieldInTheRightPlace(item, m_TmpFields, ASCIISAPUtils.CanSortFields(m_Protocol));
                                      UpdateMainListView();
                                      SetParsedStringToFields();
                                  }
                              };

            // Dropping a character selection from ReadLineGrid onto a mapped row sets that row's
            // range. Here sender is the target ListViewItem, or null when the drop misses every
            // row. The selection's First becomes Start and Second becomes Width.
            SimulatedDragDrop<ReadLineGrid, ReadLineGrid, ListViewItem, ListView> sim2 = new SimulatedDragDrop<ReadLineGrid, ReadLineGrid, ListViewItem, ListView>(ReadLineGrid, Data_ListViewMain);
            sim2.OnDrop += (sender, e) =>
                              {
                                  if (sender == null) return;
                                  var tmp = (MDBAsciiAbstractItem)((ListViewItem)sender).Content;
                                  var selectionbound = ReadLineGrid.GetSelectionBounds();
                                  tmp.Start = selectionbound.First;
                                  tmp.Width = selectionbound.Second;
                                  SetParsedStringToFields();
                              };

            // Dropping a CSV column header onto a mapped row stores the column as a 1-based Start.
            // For example, the header at column index 2 gives Start 3. IndexOf returns -1 for an
            // unknown header, and the drop is then ignored.
            SimulatedDragDrop<Infragistics.Windows.DataPresenter.LabelPresenter, ReadLineCSV, ListViewItem, ListView> sim3 = new SimulatedDragDrop<Infragistics.Windows.DataPresenter.LabelPresenter, ReadLineCSV, ListViewItem, ListView>(ReadLineCSVGrid, Data_ListViewMain);
            sim3.OnDrop += (sender, e) =>
                               {
                                   if (sender == null) return;
                                   var tmp = (MDBAsciiAbstractItem)((ListViewItem)sender).Content;
                                   var data = e.DragDropData as string;
                                   var line = ParsedCSVTable.Columns.IndexOf(data);
                                   if (line > -1)
                                   {
                                       tmp.Start = (short)(line + 1);
                                       SetParsedStringToFields();
                                   }
                               };



            #endregion
        }

        #region Parse And Save

        /// <summary>
        /// Always offers every normal entity as an across choice. The saved entity and elements are
        /// restored only when the protocol names an entity above 0 that still exists in the
        /// dictionary.
        /// </summary>
        private void ParseProtocolAndGetAcross(DataDictionary dd)
        {
            AcrossEntities = new ReadOnlyObservableCollection<Entity>(new ObservableCollection<Entity>(dd.Entities_NormalAll));
            if (m_Protocol.AcrossEntityIdx > 0 &&
                dd.Entities.Contains(m_Protocol.AcrossEntityIdx))
            {
                Entity ent = dd.Entities[m_Protocol.AcrossEntityIdx];
                // The entity is selected before the elements are loaded. If AcrossChanged runs for
                // this selection, its clearing of m_SelectedAcrossElements happens before the
                // saved elements are added below.
                AcrossCombo.SelectedItem = ent;

                foreach (int idx in m_Protocol.AcrossElementIdx)
                {
                    // Element indexes of 0 or less are skipped. MapFieldsToProtocol writes a
                    // one-entry zero array when no across elements are chosen.
                    if (idx > 0)
                    {
                        Element e = ServiceLocator.BoardServerService.GetElementByIdx(m_DBname, m_Protocol.AcrossEntityIdx, idx);
                        if (e != null)
                            m_SelectedAcrossElements.Add(e);
                    }
                }
                NotifyPropertyChanged("SelectedAcrossElements");

                Data_ListViewAcrossB.Items.Refresh();
            }
        }


        /// <summary>
        /// Validation in MapFieldsToProtocol(false) runs before any server call, so a
        /// BadFieldException or BadNameException stops the save before anything is sent. The ETL
        /// notice is only a message and does not stop the save.
        /// </summary>
        private void Save()
        {
            MapFieldsToProtocol(false);

            if (m_Protocol.ETLFormulas.Count > 0)
            {
                BoardMessageBox.Show("You have an active ETL.\r\nPlease update it in order to reflect the new changes made here.", "ETL active", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // The server returns the protocol's index, which is stored on the protocol before the
            // groups are updated.
            m_Protocol.Idx = BoardServerInterface.BoardServerInterface.DataReader_SetTextProtocol(m_DBname, m_Protocol, m_Groups);

            bool alreadyAdded = false;

            // Writes the index into the first empty (zero) slot found across all groups, scanning
            // groups in order and slots in order, and fills only that one slot. If no slot is
            // zero, the groups are sent unchanged.
            foreach (DB_Group g in m_Groups)
            {
                for (int j = 0; j < g.Items.Count; j++)
                {
                    if (g.Items[j] == 0)
                    {
                        g.Items[j] = m_Protocol.Idx;
                        alreadyAdded = true;
                        break;
                    }
                }

                if (alreadyAdded)
                    break;
            }

            BoardServerInterface.BoardServerInterface.DataReader_SetASCIIGroups(m_DBname, m_Groups);
        }

        /// <summary>
        /// With ignoreException true, the name, range and description-order checks are all skipped
        /// and the protocol is filled as it stands. The across settings and the title default are
        /// applied either way.
        /// </summary>
        public void MapFieldsToProtocol(bool ignoreException)
        {
            if (!ignoreException && m_ForbiddenNames.Contains(Title) && !string.IsNullOrEmpty(Title))
            {
                throw new BadNameException();
            }

            #region Across

            // With across elements chosen, their indexes are copied in list order. The entity
            // index is updated only if the combo has a selection. With none chosen, the entity is
            // 0 and the element array is a single 0.
            if (m_SelectedAcrossElements.Count > 0)
            {
                if (AcrossCombo.SelectedItem != null)
                    m_Protocol.AcrossEntityIdx = ((Entity)AcrossCombo.SelectedItem).Idx;
                m_Protocol.AcrossElementIdx = new int[m_SelectedAcrossElements.Count];
                int i = 0;
                foreach (Element e in m_SelectedAcrossElements)
                {
                    m_Protocol.AcrossElementIdx[i++] = e.Idx;
                }
            }
            else
            {
                m_Protocol.AcrossEntityIdx = 0;
                m_Protocol.AcrossElementIdx = new int[1];
            }

            #endregion

            // With no mapped fields the protocol's field list is left empty.
            m_Protocol.Fields.Clear();
            if (this.m_TmpFields.Count > 0)
            {

                // Sorting happens before the checks below, so the "preceded by" rule is checked
                // against the sorted order when sorting applies.
                if (ASCIISAPUtils.CanSortFields(m_Protocol))
                {
                    ASCIISAPUtils.SortFields(this.m_TmpFields);
                }

                IMDBItem prev = null;
                foreach (IMDBItem item in this.m_TmpFields)
                {
                    AsciiDataReadField f = new AsciiDataReadField
                                           {
                                               Type = item.Type,
                                               Start = item.Start,
                                               Width = item.Width
                                           };

                    // In CSV mode, only Start counts, as a 1-based column number, and Width is not
                    // checked. In fixed-width mode, both Start and Width must be at least 1.
                    if (!ignoreException)
                    {
                        if (IsCSV)
                        {
                            if (f.Start < 1)
                            {
                                throw new BadFieldException(
                                    string.Format(Localize.Me("The field {0} must be mapped to a column."), item.Name));
                            }
                        }
                        else
                        {
                            if (f.Start < 1 || f.Width < 1)
                            {
                                throw new BadFieldException(
                                    string.Format(Localize.Me("Start or Width attributes in field {0} must be greater than 0."), item.Name));
                            }
                        }

                        // A description field must come straight after a code field (ENTITY or
                        // DYNAMIC_ENTITY) with the same Idx. For example, [code 5, description 5]
                        // passes, while a description 5 listed first or after code 6 throws.
                        if (f.Type == DBManagerDataReaderFieldTypeEnum.SUBCUBE_NAME)
                        {
                            if (prev == null ||
                                (prev.Type != DBManagerDataReaderFieldTypeEnum.ENTITY &&
                                prev.Type != DBManagerDataReaderFieldTypeEnum.DYNAMIC_ENTITY) ||
                                prev.Idx != item.Idx)
                            {
                                throw new BadFieldException(string.Format(Localize.Me("The description field {0} must be preceded by a code field based on the same entity."), item.Name));
                            }
                        }
                    }

                    f.Mode = item.Mode;
                    f.DivideBy = item.DivideBy;
                    // A cube's Idx is stored as HyperCubeIdx; every other type stores its Idx as
                    // EntityIdx.
                    if (item.Type == DBManagerDataReaderFieldTypeEnum.CUBE)
                    {
                        f.HyperCubeIdx = item.Idx;
                    }
                    else
                    {
                        f.EntityIdx = item.Idx;
                    }

                    m_Protocol.Fields.Add(f);
                    prev = item;
                }
            }

            // AssignTitleIfNeeded
            if (string.IsNullOrEmpty(Title))
            {
                int counter = 1;
                while (m_ForbiddenNames.Contains("Untitled " + counter)) counter++;
                Title = "Untitled " + counter;
            }
        }
        #endregion

        #region Properties

        public List<DataReaderFile> AvailableFiles
        {
            get
            {
                // Without a protocol, a new empty list is returned on each read.
                return m_Protocol == null 
                    ? new List<DataReaderFile>() 
                    : m_Protocol.Files;
            }
            set
            {
                m_Protocol.Files = value;
                NotifyPropertyChanged("AvailableFiles");
            }
        }

        /// <summary>
        /// Exposes the live mapping list, not a copy. The setter swaps the list without raising a
        /// change notification.
        /// </summary>
        public List<IMDBItem> Fields
        {
            get { return m_TmpFields; }
            set { m_TmpFields = value; }
        }

        public ReadOnlyObservableCollection<Entity> AcrossEntities
        {
            get { return m_AcrossEntities; }
            set
            {
                m_AcrossEntities = value;
                NotifyPropertyChanged("AcrossEntities");
            }
        }

        public List<Element> SelectedAcrossElements
        {
            get { return m_SelectedAcrossElements; }
        }

        public string Title
        {
            get
            {
                return m_Protocol == null
                    ? string.Empty
                    : m_Protocol.Title;
            }
            set
            {
                m_Protocol.Title = value;
                NotifyPropertyChanged("Title");
            }
        }

        public string Pattern
        {
            get 
            {
                return m_Protocol == null 
                    ? string.Empty 
                    : m_Protocol.Pattern; 
            }
            set
            {
                // The pattern is cleaned before it is stored. For example, "data?.txt" becomes
                // "data.txt", while "*.csv" is kept as is.
                m_Protocol.Pattern = RemoveInvalidChars(value);
                NotifyPropertyChanged("Pattern");
            }
        }

        /// <summary>
        /// Before file list updating it takes Pattern as parameter and remove invalid chars like \ / ? beacuse it raises error during updating of list of files in the list. 
        /// The list is updating by use of method GetFiles(Path, Pattern) of DirectoryInfo class from the .Net Framework library
        /// </summary>
        /// <param name="str">Any string</param>
        /// <returns>A string without simbols: \ / : ? " &lt; &gt; | Invalid filename characters: \ / : ? * " &lt; &gt; |</returns>
        private string RemoveInvalidChars(string str)
        {
            // '*' is taken out of the invalid set so wildcard patterns survive. Regex.Escape keeps
            // characters such as '\' literal inside the character class.
            string invalid =
                new string(System.IO.Path.GetInvalidFileNameChars().Where(c => c != '*').ToArray());
            var regex =
                new Regex(string.Format("[{0}]", Regex.Escape(invalid)));
            return regex.Replace(str, "");
        }

        public IList<string> CSVFields
        {
            get
            {
                // Gives the current table's column names. Before a file is parsed, these are the
                // default "Field#1" to "Field#150".
                return ParsedCSVTable.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToList();
            }
        }

        public string Path
        {
            get
            {
                return m_Protocol == null
                    ? string.Empty
                    : m_Protocol.Path;
            }
            set
            {
                m_Protocol.Path = value;
                NotifyPropertyChanged("Path");
            }
        }

        public CSVDelimiter CSVDelimiter
        {
            get
            {
                return m_Protocol == null
                    ? CSVDelimiter.COMMA
                    : m_Protocol.CSVDelimiter.ToCSVDelimiter();
            }
            set
            {
                // The delimiter is stored as a one-character string, and the preview restarts at
                // row 1 so the new delimiter is applied.
                m_Protocol.CSVDelimiter = value.ToChar().ToString();
                GetNewLine(1);
                NotifyPropertyChanged("CSVDelimiter");
            }
        }

        public string URL
        {
            get
            {
                return m_Protocol == null
                    ? string.Empty
                    : m_Protocol.URL;
            }
            set
            {
                m_Protocol.URL = value;
                NotifyPropertyChanged("URL");
            }
        }

        public bool CSVFirstRowHeaders
        {
            get { return m_Protocol != null && m_Protocol.CSVFirstRowAsHeader; }
            set
            {
                m_Protocol.CSVFirstRowAsHeader = value;
                // Re-parses the row currently shown, read from RowTextBox.Tag. That is 0 before
                // the first row has loaded.
                GetNewLine((int) RowTextBox.Tag);
                NotifyPropertyChanged("CSVFirstRowHeaders");
            }
        }

        public Visibility AcrossVisibility
        {
            get
            {
                // In that context the across panel always shows; otherwise it is hidden only in
                // CSV mode.
                if (BoardContext.Current.IsCyraVan)
                {
                    return Visibility.Visible;
                }
                return IsCSV ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool IsCSV
        {
            get { return m_Protocol != null && m_Protocol.CSVMode; }
            set
            {
                m_Protocol.CSVMode = value;
                NotifyPropertyChanged("IsCSV");
                // AcrossVisibility depends on CSVMode, so it is re-announced here. The preview is
                // then reloaded from row 1 in the new mode.
                NotifyPropertyChanged("AcrossVisibility");
                GetNewLine(1);

                if (value)
                {
                    MainTabControl.SelectedIndex = 0;
                }
            }
        }

        public bool IsHTTP
        {
            get { return m_Protocol != null && m_Protocol.HTTPMode; }
            set
            {
                m_Protocol.HTTPMode = value;
                NotifyPropertyChanged("IsHTTP");
                GetNewLine(1);
            }
        }

        public List<string> AvailableEncodingNames
        {
            get
            {
                return Encoding.GetEncodings().ToList().Select(d => d.Name).ToList();
            }
        }

        public string SelectedEncoding
        {
            get
            {
                if (m_Protocol == null)
                {
                    return "utf-8";
                }
                // Reading this property also writes "utf-8" into the protocol when no encoding is
                // set, so the default is saved with the protocol.
                if (string.IsNullOrEmpty(m_Protocol.Encoding))
                {
                    m_Protocol.Encoding = "utf-8";
                }
                return m_Protocol.Encoding;
            }
            set
            {
                m_Protocol.Encoding = value;
                NotifyPropertyChanged("SelectedEncoding");
            }
        }

        public DataTable ParsedCSVTable
        {
            get
            {
                if (m_ParsedCsvTable == null)
                {
                    m_ParsedCsvTable = new DataTable();
                    // Builds the default table with 150 columns, named "Field#1" to "Field#150",
                    // so the column pickers have choices before a CSV file is parsed.
                    for (int i = 1; i < 151; i++)
                    {
                        m_ParsedCsvTable.Columns.Add("Field#" + i);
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

        #endregion

        #region Events and Binding methods

        private void FileSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored in HTTP mode, where the URL is the source, and when the change does not add
            // exactly one item. A newly chosen file always starts at row 1.
            if (e.AddedItems.Count != 1 || IsHTTP)
                return;

            if (e.AddedItems[0] is DataReaderFile)
            {
                var ddl = e.AddedItems[0] as DataReaderFile;
                if (ddl != null)
                {
                    GetNewLine(1);
                }
            }
            e.Handled = true;
        }

        private void GetNewLine(int row)
        {
            // Preview state is reset first, so each early return below leaves empty previews
            // instead of data from the previous file.
            ParsedCSVTable = null;
            m_ParseFileLine = string.Empty;
            if (!IsHTTP && FilesCombo.SelectedValue == null)
            {
                SetParsedStringToFields();
                return;
            }

            if (IsHTTP && string.IsNullOrEmpty(URL))
            {
                SetParsedStringToFields();
                return;
            }

            string filePath = IsHTTP
                ? m_Protocol.URL
                : ((DataReaderFile)FilesCombo.SelectedValue).FileName;

            // A ".csv" name switches to CSV mode only while nothing is mapped. The backing flag is
            // set directly because the IsCSV setter calls GetNewLine(1) and would start this
            // method again.
            if (filePath.EndsWith(".csv", StringComparison.InvariantCultureIgnoreCase) && m_TmpFields.Count == 0)
            {
                m_Protocol.CSVMode = true;
                NotifyPropertyChanged("IsCSV");
                MainTabControl.SelectedIndex = 0;
            }

            DisableGUI();

            // The server parse runs in DoWork. The completion handlers update the UI and re-enable
            // it, and the failure handler re-enables it too.
            var bgw = new BoardBackgroundWorker<string, object>();
            if (IsCSV)
            {
                bgw.DoWork += (o, workEvents) =>
                {
                    workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_ParseCSVFile(m_DBname,
                        IsHTTP ? null : m_Protocol.Path,
                        filePath,
                        row,
                        1,
                        CSVDelimiter.ToChar(),
                        CSVFirstRowHeaders);
                };

                bgw.RunWorkerCompleted += (o, workEvents) =>
                {
                    if (workEvents.Result is CSVParseFileResponse)
                    {
                        var response = ((CSVParseFileResponse)workEvents.Result);
                        // Preconfigured fields from the server are used only when nothing is
                        // mapped yet. Each one takes the first unused list item with the same Idx
                        // and type, and Start and Width are narrowed to short. In CSV mode, the
                        // server's delimiter and header flag are adopted as well.
                        if (response.PreconfiguredFields.Count > 0 &&
                            m_TmpFields.Count == 0)
                        {
                            m_Protocol.CSVMode = true;
                            NotifyPropertyChanged("IsCSV");
                            MainTabControl.SelectedIndex = 0;
                            // The server's delimiter is passed through CSVDelimiter and back to a
                            // char, so the protocol keeps one of the known delimiters.
                            m_Protocol.CSVDelimiter = response.Delimiter.ToString().ToCSVDelimiter().ToChar().ToString();
                            NotifyPropertyChanged("CSVDelimiter");
                            m_Protocol.CSVFirstRowAsHeader = response.HasHeaders;
                            NotifyPropertyChanged("CSVFirstRowHeaders");

                            foreach (PreconfiguredField pf in response.PreconfiguredFields)
                            {
                                foreach (IMDBItem item in MDBListView.Items)
                                {
                                    if (item.Idx == pf.Idx && !item.IsUsed && item.Type == pf.FieldType)
                                    {
                                        m_TmpFields.Add(item);
                                        item.Start = (short) pf.Start;
                                        item.Width = (short) pf.Width;
                                        item.IsUsed = true;
                                        break;
                                    }
                                }
                            }
                            UpdateMainListView();
                        }

                        // Any other result type falls through to the else branch, which clears the
                        // table so the default 150 empty columns come back.
                        ParsedCSVTable = response.DataTable;
                    }
                    else
                    {
                        ParsedCSVTable = null;
                    }

                    RefreshCSVFields();
                    SetParsedStringToFields();

                    // Next is always enabled because the last row is not known here. Back is
                    // enabled only above row 1. The loaded row number is kept both in Content
                    // (display) and in Tag (the value the row buttons read).
                    _nextRowButton.IsEnabled = true;
                    _backRowButton.IsEnabled = row > 1;

                    RowTextBox.Content = row;
                    RowTextBox.Tag = row;
                    EnableGUI();
                };
            }
            else
            {
                bgw.DoWork += (o, workEvents) =>
                {
                    workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_ParseFile(m_DBname,
                        IsHTTP ? null : m_Protocol.Path,
                        filePath,
                        row);
                };

                bgw.RunWorkerCompleted += (o, workEvents) =>
                {
                    if (workEvents.Result is ParseFileResponse)
                    {
                        var response = (ParseFileResponse)workEvents.Result;
                        // In fixed-width mode, the preview source is one raw text line. Items are
                        // later cut out of it by Start and Width.
                        m_ParseFileLine = response.RowText;


                        if (response.PreconfiguredFields.Count > 0 &&
                            m_TmpFields.Count == 0)
                        {
                            foreach (PreconfiguredField pf in response.PreconfiguredFields)
                            {
                                foreach (IMDBItem item in MDBListView.Items)
                                {
                                    if (item.Idx == pf.Idx && !item.IsUsed && item.Type == pf.FieldType)
                                    {
                                        m_TmpFields.Add(item);
                                        item.Start = (short)pf.Start;
                                        item.Width = (short)pf.Width;
                                        item.IsUsed = true;
                                        break;
                                    }
                                }
                            }
                            UpdateMainListView();
                        }
                    }
                    else
                    {
                        m_ParseFileLine = string.Empty;
                    }

                    // Called even when the row is empty, so the grid is cleared instead of keeping
                    // the previous line.
                    ReadLineGrid.PutString(m_ParseFileLine);
                    SetParsedStringToFields();

                    _nextRowButton.IsEnabled = true;
                    _backRowButton.IsEnabled = row > 1;

                    RowTextBox.Content = row;
                    RowTextBox.Tag = row;
                    EnableGUI();
                };
            }
            // On failure, RowTextBox.Tag is not updated, so the row buttons keep working from the
            // last row that loaded.
            bgw.RunWorkerFailed += (param0, param1) =>
            {
                BoardMessageBox.Show("Cannot parse file.");
                EnableGUI();
                return;
            };

            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// Calling for refreshing CSVFields and Field Mapping for CSV data
        /// </summary>
        private void RefreshCSVFields()
        {
            // After the column list changes, re-raising Start on each mapped item makes the bound
            // column pickers look up their selection again in the new CSVFields.
            NotifyPropertyChanged("CSVFields");

            foreach (IMDBItem item in m_TmpFields)
            {
                item.NotifyPropertyChanged("Start");
            }
        }


        /// <summary>
        /// Refresh parsed strings when the start or width text changes, or when the mapped column is changed.
        /// </summary>
        /// <param name="sender">The information of an event is stored here.</param>
        /// <param name="e">The information about arguments sent with an event.</param>
        private void RefreshParsedStrings(object sender, RoutedEventArgs e)
        {
            // The sender's Tag carries the edited item. Its range is highlighted in the grid
            // before the previews are recomputed.
            var item = (IMDBItem)((FrameworkElement)sender).Tag;
            ReadLineGrid.SelectThisRange(item.Start, item.Width);

            SetParsedStringToFields();
        }

        private void BackRowButtonClicked(object sender, RoutedEventArgs e)
        {
            // Back never goes below row 1. Next has no upper limit here, because the server
            // answers for rows past the end.
            if ((int)RowTextBox.Tag > 1)
            {
                GetNewLine((int)RowTextBox.Tag - 1);
            }
            e.Handled = true;
        }

        private void NextRowButtonClicked(object sender, RoutedEventArgs e)
        {
            GetNewLine((int)RowTextBox.Tag + 1);
            e.Handled = true;
        }

        /// <summary>
        /// Parse Protocol lines and does preview of fields if collection of fields is not empty.
        /// </summary>
        private void SetParsedStringToFields()
        {
            // Every preview is cleared first, so items that no longer match the row show nothing
            // instead of stale text.
            foreach (IMDBItem item in this.m_TmpFields)
            {
                item.ParsedText = string.Empty;
            }

            if (IsCSV)
            {
                // CSV previews read row 0 of the returned table using the 1-based Start. For
                // example, Start 3 reads column index 2, while Start 0 (unmapped) gives -1 and is
                // skipped.
                if (ParsedCSVTable.Rows.Count > 0)
                {
                    foreach (IMDBItem item in this.m_TmpFields)
                    {
                        int start = item.Start - 1;
                        if (start > -1 && start < ParsedCSVTable.Columns.Count)
                        {
                            item.ParsedText = ParsedCSVTable.Rows[0][start].ToString();
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(m_ParseFileLine))
            {
                foreach (IMDBItem item in this.m_TmpFields)
                {
                    // Fixed-width previews cut the line with a 1-based Start and clip the width at
                    // the end of the line. For example, with a 10-character line, Start 8 and
                    // Width 5: 10 is not greater than 7 + 5 = 12, so width becomes 10 - 8 + 1 = 3
                    // and characters 8 to 10 are taken. A Start of 11 is skipped.
                    if (item.Width > 0 && item.Start > 0 && m_ParseFileLine.Length >= item.Start)
                    {
                        int width = m_ParseFileLine.Length > (item.Start - 1) + item.Width
                            ? item.Width
                            : m_ParseFileLine.Length - item.Start + 1;
                        item.ParsedText = m_ParseFileLine.Substring(item.Start - 1, width).Trim();
                    }
                }
            }
        }

        /// <summary>
        /// Cancel is disabled along with the rest, so the dialog cannot be left while a background
        /// request is running.
        /// </summary>
        protected override void DisableGUI()
        {
            base.DisableGUI();

            _cancelButton.IsEnabled = false;
            _clearButton.IsEnabled = false;
            _okButton.IsEnabled = false;
            _refreshButton.IsEnabled = false;
            FilesCombo.IsEnabled = false;
        }

        protected override void EnableGUI()
        {
            base.EnableGUI();

            _cancelButton.IsEnabled = true;
            _clearButton.IsEnabled = true;
            _okButton.IsEnabled = true;
            _refreshButton.IsEnabled = true;
            FilesCombo.IsEnabled = true;
        }

        /// <summary> Removes mapped item when clicking the delete button. </summary>
        /// <param name="sender">The information of an event is stored here.</param>
        /// <param name="e">The information about arguments sent with an event.</param>
        private void RemoveField_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // Resets Start, Width, DivideBy and IsUsed so the item goes back to the source list
            // unmapped. Mode is kept, whereas ClearClick resets it too.
            var item = (IMDBItem)((FrameworkElement)sender).Tag;
            m_TmpFields.Remove(item);
            item.Start = 0;
            item.Width = 0;
            item.DivideBy = 0;
            item.IsUsed = false;

            UpdateMainListView();
        }

        /// <summary> Calls when the refresh button is clicked for refreshing available data entries. </summary>
        /// <param name="sender">The information of an event is stored here.</param>
        /// <param name="e">The information about arguments sent with an event.</param>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // In HTTP mode there is no file list, so row 1 is read straight from the URL.
            if (IsHTTP)
            {
                GetNewLine(1);
                return;
            }
            DisableGUI();

            var bgw = new BoardBackgroundWorker<string, List<DataReaderFile>>();
            // The database name is passed as the worker's argument. If the request fails, the
            // controls are re-enabled and the previous file list stays.
            bgw.DoWork += (o, workEvents) => workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_GetFileList(workEvents.Argument, Path, Pattern);
            bgw.RunWorkerCompleted += (o, workEvents) =>
            {
                AvailableFiles = workEvents.Result;
                EnableGUI();
            };
            bgw.RunWorkerFailed += (param0, param1) =>
            {
                EnableGUI();
            };

            bgw.RunWorkerAsync(m_DBname);
        }

        /// <summary> Function that clears protocol. </summary>
        /// <param name="sender">The information of an event is stored here.</param>
        /// <param name="e">The information about arguments sent with an event.</param>
        private void ClearClick(object sender, RoutedEventArgs e)
        {
            if (BoardMessageBox.Show("Are you sure you want to clear this protocol?", "Clear Protocol",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Every mapped item is reset before the list is emptied, because these objects are
                // shared with the source list. Across elements and the CSV settings are left as
                // they are.
                foreach (IMDBItem item in m_TmpFields)
                {
                    item.IsUsed = false;
                    item.Start = 0;
                    item.Width = 0;
                    item.Mode = DBManagerReadTypeEnum.DEFAULT;
                    item.DivideBy = 0;
                }

                m_TmpFields.Clear();
                // The title is left empty so that the next OK assigns an "Untitled N" name. The
                // path falls back to the database's own dataset folder when it exists, and to the
                // parent dataset folder otherwise.
                Title = string.Empty;
                Pattern = "*.*";

                if (Directory.Exists("C:\\Board\\Dataset\\" + m_DBname))
                {
                    Path = "C:\\Board\\Dataset\\" + m_DBname;
                }
                else
                {
                    Path = "C:\\Board\\Dataset\\";
                }

                Refresh_Click(null, null);

                UpdateMainListView();
            }
        }

        /// <summary>
        /// Calls when OK Button is clicking
        /// </summary>
        /// <param name="sender">The information of an event is stored here.</param>
        /// <param name="e">The information about arguments sent with an event.</param>
        public void OKClick(object sender, RoutedEventArgs e)
        {
            // Only the two validation exceptions are caught and shown, and only they mark the
            // click as handled. Any other exception from Save propagates.
            try
            {
                Save();
            }
            catch (BadFieldException bfe)
            {
                BoardMessageBox.Show(bfe.CustomMessage, "ASCII Reader", MessageBoxButton.OK, MessageBoxImage.Warning);
                e.Handled = true;
            }
            catch (BadNameException)
            {
                BoardMessageBox.Show("A protocol with this name already exists.", "ASCII Reader", MessageBoxButton.OK, MessageBoxImage.Warning);
                e.Handled = true;
            }
        }

        private void ModeClick(object sender, RoutedEventArgs e)
        {
            var item = ((FrameworkElement)sender).Tag as IMDBItem;
            if (item != null)
            {
                // The mode change is delegated to ASCIISAPUtils, and the list is redrawn
                // afterwards to show the new mode.
                ASCIISAPUtils.ChangeModeOnItem(m_DBname, item);
                UpdateMainListView();
            }
        }

        #region Across methods

        /// <summary>
        /// When we select another Across entity we clear listbox and load new data.
        /// </summary>
        /// <param name="sender">The type of the sender is typeof(Combobox).</param>
        /// <param name="e">The type of the e.AddedItems[0] is typeof(Entity) class.</param>
        private void AcrossChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            if (cb == null)
            {
                return;
            }
            var ent = cb.SelectedItem as Entity;
            if (ent == null)
            {
                return;
            }
            // Switching entity points the element panel at the new entity and drops elements
            // chosen for the previous one, since their indexes belong to that entity.
            AllElementsAcrossPanel.EntityIdx = ent.Idx;

            m_SelectedAcrossElements.Clear();
            NotifyPropertyChanged("SelectedAcrossElements");
            Data_ListViewAcrossB.Items.Refresh();
        }

        /// <summary>
        /// Removes item from Across listbox.
        /// </summary>
        /// <param name="sender">The information of an event is stored here.</param>
        /// <param name="e">The information about arguments sent with an event.</param>
        private void DelAcrossClick(object sender, MouseButtonEventArgs e)
        {
            // The element to remove travels in the clicked label's Tag.
            m_SelectedAcrossElements.Remove((Element)((Label)sender).Tag);
            NotifyPropertyChanged("SelectedAcrossElements");
            Data_ListViewAcrossB.Items.Refresh();
        }

        /// <summary>
        /// Adds item that was passed as value to this method into Across listbox.
        /// </summary>
        /// <param name="e">This argument represents a Element that will be added into Across listbox.</param>
        private void AddAcrossClick(Element e)
        {
            // Contains prevents the same element from being added twice.
            if (!m_SelectedAcrossElements.Contains(e))
            {
                m_SelectedAcrossElements.Add(e);
                NotifyPropertyChanged("SelectedAcrossElements");
                Data_ListViewAcrossB.Items.Refresh();
            }
        }

        #endregion

        private void UpdateMainListView()
        {
            // Because m_TmpFields is a plain List, Items.Refresh is needed for the view to pick up
            // in-place changes.
            NotifyPropertyChanged("Fields");
            Data_ListViewMain.Items.Refresh();
        }

        private void MainSelected(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // The selection is cleared at once, so mapping rows never stay selected.
                Data_ListViewMain.SelectedIndex = -1;
                e.Handled = true;
            }
        }

        private void AcrossBSelected(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                Data_ListViewAcrossB.SelectedIndex = -1;
                e.Handled = true;
            }
        }

        private void Entity_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var item = (IMDBItem)((FrameworkElement)sender).Tag;
            // Clicking a mapped entity highlights its Start and Width range in the fixed-width
            // grid.
            ReadLineGrid.SelectThisRange(item.Start, item.Width);
            
        }

        private void AutoSelectPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var item = (IMDBItem)((FrameworkElement)sender).Tag;
            ReadLineGrid.SelectThisRange(item.Start, item.Width);

            var tb = sender as TextBox;
            if (tb != null)
            {
                // Focus and SelectAll are queued at Input priority so they run after the current
                // mouse-up has been handled. Otherwise that handling could place the caret and
                // undo the select-all.
                tb.Dispatcher.BeginInvoke(DispatcherPriority.Input, (ThreadStart)
                    delegate
                        {
                            tb.Focus();
                            tb.SelectAll();
                        });
            }
        }

        private void ChangePositionFieldRefreshParsedStrings(object sender, SelectionChangedEventArgs e)
        {
            // here we reposition (Start) index if CSV line is used
            var item = (IMDBItem)((FrameworkElement)sender).Tag;
            // The chosen column name becomes a 1-based Start. For example, "Field#4" at index 3
            // gives Start 4. Start is written only when it changes, and the previews are refreshed
            // either way.
            if (e.AddedItems.Count > 0)
            {
                var selectedColumnName = e.AddedItems[0] as string;
                int line = CSVFields.IndexOf(selectedColumnName);
                if (line > -1 && item.Start != ( line + 1))
                {
                    item.Start = ((short)(line + 1));
                }
            }

            RefreshParsedStrings(sender, e);
        }
        #endregion
    }
}
