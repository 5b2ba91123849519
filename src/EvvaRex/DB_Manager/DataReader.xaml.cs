/*
 * Reads the current database's protocols from the server into _protocols and lays each kind into
 * its own list as groups. Group membership lives on the client. GroupsText flattens all lists into
 * one string and compares it with the snapshot from the last read or save, which decides whether
 * Save is needed. Editing opens a reader dialog and reads everything again unless it was
 * cancelled. Running, removing and copying go to the server and then reread, while a protocol
 * never saved (index 0) cannot run or be copied and is removed only from its list. Save writes the
 * groups of all five kinds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardSharedStructures.Grouping;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using TelriVio;
using Server = BoardServerInterface.BoardServerInterface;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// The Data Reader tab of the DB Manager: the database's data readers by kind, each list grouped. A reader is
    /// edited in its own dialog, run ("Go") on the server, copied or removed; Save writes the groups.
    /// </summary>
    public partial class DataReader : AbstractDBManagerControlWithDBComboBox
    {
        /// <summary>
        /// Created here, labelled and wired in InitializeButtons, and offered as the tab's only
        /// footer button.
        /// </summary>
        private readonly Button _saveButton = new Button();
        private DataReadProtocols _protocols = new DataReadProtocols();
        /// <summary>
        /// An empty string matches the GroupsText of lists with no groups, so nothing counts as
        /// changed before the first read.
        /// </summary>
        private string _savedGroups = string.Empty;

        public DataReader()
        {
            InitializeComponent();
            AsciiList.DataReader = this;
            OdbcList.DataReader = this;
            DrillThroughList.DataReader = this;
            SapList.DataReader = this;
            ConnectorList.DataReader = this;
        }

        protected override void InitializeButtons()
        {
            _saveButton.Content = Localize.Me("Save");
            _saveButton.Click += (s, e) => Save();
        }

        public override Button[] GetFooterButtons()
        {
            return new[] { _saveButton };
        }

        public override Button[] GetClosingButtons()
        {
            return new Button[0];
        }

        public override FrameworkElement ZoomableControl
        {
            get { return ReadersTabControl; }
        }

        public override void DatabaseChanged()
        {
            base.DatabaseChanged();
            // false asks the server for the protocols without data marts.
            GetProtocols(CurrentDatabase, false);
            EnableGUI();
        }

        /// <summary>Reads the database's protocols and their groups into the lists.</summary>
        public void GetProtocols(string databaseName, bool withDataMarts)
        {
            // With no database the lists keep whatever they showed before.
            if (string.IsNullOrEmpty(databaseName))
                return;
            _protocols = Server.DataReader_GetProtocols(databaseName, withDataMarts);
            AsciiList.TempASCIIGroups = TelriVio.TreeListView.TreeListView.ParseIdxGroups(_protocols.AsciiGroups, _protocols.SortedAsciiProtocols, true);
            OdbcList.TempODBCGroups = TelriVio.TreeListView.TreeListView.ParseIdxGroups(_protocols.ODBCGroups, _protocols.SortedODBCProtocols, true);
            SapList.TempSAPGroups = TelriVio.TreeListView.TreeListView.ParseIdxGroups(_protocols.SAPGroups, _protocols.SortedSAPProtocols, true);
            ConnectorList.TempConnectorGroups = TelriVio.TreeListView.TreeListView.ParseIdxGroups(_protocols.ConnectorGroups, _protocols.SortedConnectorProtocols, true);
            // Drill-through protocols have no pre-sorted list here, so they are ordered by title
            // before grouping.
            DrillThroughList.TempDrillThroughGroups = TelriVio.TreeListView.TreeListView.ParseIdxGroups(_protocols.DrillThroughGroups, _protocols.DrillThroughProtocols.OrderBy(p => p.Title), true);
            // The snapshot is taken after every list is filled, so a fresh read never needs
            // saving.
            _savedGroups = GroupsText();
        }

        /// <summary>The groups of a list with the indexes of their protocols (0 for a new protocol not saved yet).</summary>
        private static List<DB_Group> ToGroups<T>(GroupContainer<T, Group<T>> container) where T : DataReadProtocol
        {
            // A list that was never filled gives no groups, so GroupsText and Save work before the
            // first read.
            if (container == null)
                return new List<DB_Group>();
            // Each group becomes its description plus its protocols' indexes in shown order. A
            // protocol not yet saved contributes index 0.
            return container.AdvancedObservableDataModel.ObservableDataModel
                .Select(g => new DB_Group(g.Description) { Items = g.AdvancedObservableDataModel.ObservableDataModel.Select(p => p.Idx).ToList() }).ToList();
        }

        public List<DB_Group> GetASCIIGroups()
        {
            return ToGroups(AsciiList.TempASCIIGroups);
        }

        public List<DB_Group> GetODBCGroups()
        {
            return ToGroups(OdbcList.TempODBCGroups);
        }

        public List<DB_Group> GetDTGroups()
        {
            return ToGroups(DrillThroughList.TempDrillThroughGroups);
        }

        public List<DB_Group> GetSAPGroups()
        {
            return ToGroups(SapList.TempSAPGroups);
        }

        private string GroupsText()
        {
            // For example, a group Sales with protocols 3 and 5 followed by HR with 7 gives
            // "Sales:3,5|HR:7". Renaming, regrouping or reordering changes the text, and the kinds
            // follow in AllGroups' order without labels.
            return string.Join("|", AllGroups().SelectMany(g => g.Value).Select(g => g.Description + ":" + string.Join(",", g.Items)));
        }

        private Dictionary<string, List<DB_Group>> AllGroups()
        {
            return new Dictionary<string, List<DB_Group>> { { "ASCII", GetASCIIGroups() }, { "ODBC", GetODBCGroups() }, { "DT", GetDTGroups() }, { "SAP", GetSAPGroups() }, { "Connector", GetConnectorGroups() } };
        }

        /// <summary>The titles a protocol may not take: those of the other protocols of its kind.</summary>
        private static List<string> ForbiddenNames(IEnumerable<DataReadProtocol> protocols, int idx)
        {
            // For example, with protocols A (index 1) and B (index 2), editing B forbids only "A".
            // A new protocol (index 0) forbids both, since no saved protocol has index 0.
            return protocols.Where(p => p.Idx != idx).Select(p => p.Title).ToList();
        }

        /// <summary>Shows a reader in a dialog; closing it other than by Cancel reads the protocols again.</summary>
        private void ShowReader(AbstractDBManagerControl reader, Button cancelButton, string title)
        {
            // The reader's own closing buttons become the window's closing buttons.
            var window = new BoardModalWindow(reader, reader.GetClosingButtons()) { Title = Localize.Me(title) };
            window.WindowClosed += (s, e) =>
            {
                // Closing without a button, or with Cancel, keeps the lists. Any other closing
                // button reads everything again, which replaces group edits in the lists that were
                // not saved.
                if (e.ClickedClosingButton != null && e.ClickedClosingButton != cancelButton)
                    GetProtocols(CurrentDatabase, false);
            };
            window.ShowDialog(1024, 720, true);
        }

        /// <summary>Edits a text protocol; index 0 is a new one.</summary>
        public void EditAsciiProtocol(int idx)
        {
            var protocol = idx == 0 ? new AsciiDataReadProtocol() : Server.DataReader_GetAsciiProtocol(CurrentDatabase, idx);
            var reader = new ASCIIReader(protocol, CurrentDatabase, GetASCIIGroups(), ForbiddenNames(_protocols.AsciiProtocols, idx));
            ShowReader(reader, reader._cancelButton, "Text File Data Reader");
        }

        /// <summary>Edits an SQL protocol; index 0 is a new one.</summary>
        public void EditODBCProtocol(int idx)
        {
            // A new SQL protocol gets an empty ProtocolConnection up front, which the text
            // protocols never receive.
            var protocol = idx == 0 ? new ODBCDataReadProtocol { ProtocolConnection = new ProtocolConnection() } : Server.DataReader_GetODBCProtocol(CurrentDatabase, idx);
            var reader = new SQLReader(protocol, CurrentDatabase, GetODBCGroups(), ForbiddenNames(_protocols.ODBCProtocols, idx));
            ShowReader(reader, reader._cancelButton, "SQL Data Reader");
        }

        /// <summary>Edits a drill-through protocol; index 0 is a new one.</summary>
        public void EditDT(int idx)
        {
            // Drill-through protocols are fetched with the SQL getter and cast, and they open in
            // the same SQLReader as SQL protocols.
            var protocol = idx == 0 ? new DrillThroughDataReadProtocol { ProtocolConnection = new ProtocolConnection() } : (DrillThroughDataReadProtocol)Server.DataReader_GetODBCProtocol(CurrentDatabase, idx);
            var reader = new SQLReader(protocol, CurrentDatabase, GetDTGroups(), ForbiddenNames(_protocols.DrillThroughProtocols, idx));
            ShowReader(reader, reader._cancelButton, "Drill-Through Reader");
        }

        /// <summary>Edits an SAP protocol (a text protocol read as CSV from a SAP connector service); index 0 is a new one.</summary>
        public void EditSAPProtocol(int idx)
        {
            // A new SAP protocol is a text protocol preset to the connector flag, HTTP mode and
            // CSV with a header row.
            var protocol = idx == 0 ? new AsciiDataReadProtocol { TheobaldConnector = true, HTTPMode = true, CSVMode = true, CSVFirstRowAsHeader = true } : Server.DataReader_GetSAPProtocol(CurrentDatabase, idx);
            var reader = new SAPReader(protocol, CurrentDatabase, GetSAPGroups(), ForbiddenNames(_protocols.SAPProtocols, idx));
            ShowReader(reader, reader._cancelButton, "SAP Data Reader");
        }

        public void GoSAPProtocolClick(AsciiDataReadProtocol protocol)
        {
            RunProtocol(protocol);
        }

        public void GoODBCProtocolClick(ODBCDataReadProtocol protocol)
        {
            RunProtocol(protocol);
        }

        public void GoAsciiProtocolClick(AsciiDataReadProtocol protocol)
        {
            RunProtocol(protocol);
        }

        /// <summary>Runs a saved protocol on the server; the elements it added show once the database's structure is read again.</summary>
        private void RunProtocol(DataReadProtocol protocol)
        {
            // Index 0 means the protocol exists only in the client's lists, so the server has
            // nothing to run.
            if (protocol.Idx == 0)
            {
                BoardMessageBox.Show(Localize.Me("Save the data reader before running it."), Localize.Me("Data Reader"), MessageBoxButton.OK, MessageBoxImage.Information, false);
                return;
            }
            // The database name is captured before the background work starts, so the dictionary
            // refresh targets the database the run was started on.
            string database = CurrentDatabase;
            // The first lambda runs the protocol on the server. The second reloads the data
            // dictionary and reports rows read and rejected. The third re-enables the controls and
            // reports the failure.
            LaunchBackgroundWorker<object, DataReaderRunResponse>(
                (o, e) => e.Result = Server.DataReader_RunProtocol(database, protocol.Idx),
                result =>
                {
                    BoardContext.Current.SetDataDictionary(database, Server.AskDataDictionary(database));
                    BoardMessageBox.Show(string.Format(Localize.Me("{0}: {1} rows read, {2} rejected."), protocol.Title, result.RowsRead, result.RowsRejected), Localize.Me("Data Reader"), MessageBoxButton.OK, MessageBoxImage.Information, false);
                },
                result =>
                {
                    EnableGUI();
                    BoardMessageBox.Show(string.Format(Localize.Me("The data reader {0} could not run."), protocol.Title), Localize.Me("Data Reader"), MessageBoxButton.OK, MessageBoxImage.Error, false);
                });
        }

        /// <summary>Removes a protocol from the server (a new one only from its list).</summary>
        public void RemoveProtocol(DataReadProtocol protocol, bool askConfirmation)
        {
            // Confirmation is asked only when requested, and any answer other than Yes leaves
            // everything unchanged.
            if (askConfirmation && BoardMessageBox.Show(string.Format(Localize.Me("Are you sure you want to remove the data reader {0}?"), protocol.Title),
                    Localize.Me("Remove"), MessageBoxButton.YesNo, MessageBoxImage.Question, false) != MessageBoxResult.Yes)
                return;
            // A saved protocol is removed on the server, then every list is read again.
            if (protocol.Idx != 0)
            {
                Server.DataReader_RemoveProtocol(CurrentDatabase, protocol);
                GetProtocols(CurrentDatabase, false);
                return;
            }
            // The as-casts give null for the wrong kind, and RemoveNew ignores null. An unsaved
            // text protocol is tried against the text, SAP and connector lists alike, and leaves
            // whichever list's GetGroup finds it.
            RemoveNew(AsciiList.TempASCIIGroups, protocol as AsciiDataReadProtocol);
            RemoveNew(OdbcList.TempODBCGroups, protocol as ODBCDataReadProtocol);
            RemoveNew(DrillThroughList.TempDrillThroughGroups, protocol as DrillThroughDataReadProtocol);
            RemoveNew(SapList.TempSAPGroups, protocol as AsciiDataReadProtocol);
            RemoveNew(ConnectorList.TempConnectorGroups, protocol as AsciiDataReadProtocol);
        }

        private static void RemoveNew<T>(GroupContainer<T, Group<T>> container, T protocol) where T : DataReadProtocol
        {
            // A null protocol or list, or a protocol in no group, makes this a no-op.
            var group = protocol == null || container == null ? null : container.GetGroup(protocol);
            if (group != null)
                group.AdvancedObservableDataModel.ObservableDataModel.Remove(protocol);
        }

        /// <summary>Saves a copy of a protocol, titled "Copy of ..." and placed in the original's group.</summary>
        public void GetProtocolForCopy(DataReadProtocol protocol)
        {
            // An unsaved protocol has no index to locate its group, so it is not copied.
            if (protocol.Idx == 0)
                return;
            var copy = Cloner.Clone(protocol);
            copy.Idx = 0;
            // Titles are collected across every kind, so the copy's title is unique among all
            // protocols.
            var titles = new HashSet<string>(AllProtocols().Select(p => p.Title));
            copy.Title = Localize.Me("Copy of ") + protocol.Title;
            // For example, if "Copy of X" is taken, the loop tries "Copy (2) of X", then "Copy (3)
            // of X", and so on until one is free.
            for (int i = 2; titles.Contains(copy.Title); i++)
                copy.Title = string.Format(Localize.Me("Copy ({0}) of {1}"), i, protocol.Title);
            // The group lists are found by the original's index before saving, because
            // SaveProtocol sends the groups as they stand, without the copy.
            var groups = AllGroups().Values.FirstOrDefault(list => list.Any(g => g.Items.Contains(protocol.Idx)));
            // The server returns the copy's new index, which replaces the 0 set above.
            copy.Idx = SaveProtocol(copy);
            if (groups != null)
            {
                // The copy joins the first group holding the original, and then that kind's group
                // list is written.
                groups.First(g => g.Items.Contains(protocol.Idx)).Items.Add(copy.Idx);
                SaveGroups(copy, groups);
            }
            GetProtocols(CurrentDatabase, false);
        }

        private IEnumerable<DataReadProtocol> AllProtocols()
        {
            return _protocols.AsciiProtocols.Cast<DataReadProtocol>().Concat(_protocols.SAPProtocols).Concat(_protocols.ConnectorProtocols)
                .Concat(_protocols.ODBCProtocols).Concat(_protocols.DrillThroughProtocols);
        }

        private int SaveProtocol(DataReadProtocol protocol)
        {
            // Drill-through is tested before SQL. Anything else is taken as a text protocol, and
            // IsConnector, then TheobaldConnector, decides between the connector, SAP and
            // plain-text calls and groups.
            if (protocol is DrillThroughDataReadProtocol)
                return Server.DataReader_SetDTProtocol(CurrentDatabase, (DrillThroughDataReadProtocol)protocol, GetDTGroups());
            if (protocol is ODBCDataReadProtocol)
                return Server.DataReader_SetODBCProtocol(CurrentDatabase, (ODBCDataReadProtocol)protocol, GetODBCGroups());
            if (((AsciiDataReadProtocol)protocol).IsConnector)
                return Server.DataReader_SetBoardConnectorProtocol(CurrentDatabase, (AsciiDataReadProtocol)protocol, GetConnectorGroups());
            return Server.DataReader_SetTextProtocol(CurrentDatabase, (AsciiDataReadProtocol)protocol, ((AsciiDataReadProtocol)protocol).TheobaldConnector ? GetSAPGroups() : GetASCIIGroups());
        }

        private void SaveGroups(DataReadProtocol protocol, List<DB_Group> groups)
        {
            // The group writer is chosen with the same order of tests as SaveProtocol, so a copy's
            // groups go to the kind it was saved as.
            if (protocol is DrillThroughDataReadProtocol)
                Server.DataReader_SetDTGroups(CurrentDatabase, groups);
            else if (protocol is ODBCDataReadProtocol)
                Server.DataReader_SetODBCGroups(CurrentDatabase, groups);
            else if (((AsciiDataReadProtocol)protocol).IsConnector)
                Server.DataReader_SetBoardConnectorGroups(CurrentDatabase, groups);
            else if (((AsciiDataReadProtocol)protocol).TheobaldConnector)
                Server.DataReader_SetSAPGroups(CurrentDatabase, groups);
            else
                Server.DataReader_SetASCIIGroups(CurrentDatabase, groups);
        }

        public override bool SaveIsNeeded()
        {
            // The comparison is by text, so moving a protocol to another group and back again
            // counts as unchanged.
            return GroupsText() != _savedGroups;
        }

        public override bool Save()
        {
            // With no database there is nothing to write, and success is reported so callers carry
            // on.
            if (!IsCurrentDatabaseSet)
                return true;
            Server.DataReader_SetASCIIGroups(CurrentDatabase, GetASCIIGroups());
            Server.DataReader_SetODBCGroups(CurrentDatabase, GetODBCGroups());
            Server.DataReader_SetDTGroups(CurrentDatabase, GetDTGroups());
            Server.DataReader_SetSAPGroups(CurrentDatabase, GetSAPGroups());
            Server.DataReader_SetBoardConnectorGroups(CurrentDatabase, GetConnectorGroups());
            // The snapshot is taken only after all five kinds are written, so SaveIsNeeded turns
            // false.
            _savedGroups = GroupsText();
            return true;
        }
    }
}
