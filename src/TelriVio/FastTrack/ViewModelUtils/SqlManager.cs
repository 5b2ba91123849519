/*
 * Manages the SQL data sources of the current database for the federator screens. It loads the
 * connection names from the server, connects to one and lists its tables, opens a dialog to
 * create, edit or delete a connection, and runs SQL statements. Slow server calls run on
 * background workers, and results are reported through MvvmLight messages rather than return
 * values, mostly tagged with the caller's sender id. InitializeConnections must run before
 * CreateProtocol or EditProtocol, which pass Connections_ODBC to the dialog, and before a save
 * renames a connection, which updates Connections_RDB.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using BoardClientLibrary;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSharedStructures.FastTrack;
using BoardProcedures;
using TelriVio.FastTrack.ViewModel;
using TelriVio.FastTrack.ViewModelUtils;
using TelriVio.FastTrack.View;
using GalaSoft.MvvmLight.Messaging;
using BoardUtilities.Globalization;
using BoardUtilities;

namespace TelriVio.FastTrack.ViewModelUtils
{
    public class SqlManager : ISqlManager
    {
        #region Properties

        /// <summary>
        /// Holds the server names that start with "#", with that prefix removed; this list is given
        /// to the connection dialog.
        /// </summary>
        private List<string> Connections_ODBC { get; set; }
        /// <summary>
        /// Holds the names that start with "@", with the prefix removed and sorted; this is the
        /// list published to the UI.
        /// </summary>
        private List<string> Connections_RDB { get; set; }
        /// <summary>
        /// Set by a table load in Connect and cleared on each new load result or on a delete;
        /// EditProtocol reuses it when the names match.
        /// </summary>
        private ProtocolConnection CurrentConnection { get; set; }

        /// <summary>
        /// True only when a connection is loaded and its RDBMS type is MICROSOFT_OLAP.
        /// </summary>
        public bool IsCurrentlyUsingMDX
        {
            get
            {
                return (CurrentConnection != null && CurrentConnection.ConRDBMSEnum == BoardUtilities.RDBMSType.MICROSOFT_OLAP);
            }
        }

        private bool IsConnected { get; set; }

        #endregion

        #region Constructors

        public SqlManager()
        {
        }

        #endregion

        #region Methods

        public void InitializeConnections(string currentDatabase)
        {
            var allConnections = ServiceLocator.BoardServerService.DataReader_GetConnectionsList(currentDatabase).Where(name => !String.IsNullOrWhiteSpace(name));
            ParseODBCConnections(allConnections);
            ParseRDBConnections(allConnections);
            Messenger.Default.Send(new AvailableConnectionsMessage(Connections_RDB));
        }

        /// <summary>
        /// IsConnected is reset before the request, so a failed or thrown load leaves it false.
        /// </summary>
        public void Connect(string currentDatabase, string connectionName, Guid senderId)
        {
            IsConnected = false;
            Messenger.Default.Send(new ChangeUIStatusMessage(false));

            ServiceLocator.BackgroundWorkerService.Execute<object, DataReadSqlTablesResponse>(
                null,
                delegate
                {
                    return ServiceLocator.BoardServerService.DataReader_GetSqlTablesList(currentDatabase, connectionName, String.Empty);
                },
                delegate (DataReadSqlTablesResponse res)
                {
                    // Runs on completion: the UI is re-enabled and the previous connection is
                    // dropped before the response is judged, so each outcome starts from a
                    // disconnected state.
                    Messenger.Default.Send(new ChangeUIStatusMessage(true));
                    CurrentConnection = null;
                    IsConnected = false;
                    // A missing response or connection means nothing could be loaded: the sender
                    // gets an empty table list, an error box and a status with a null connection.
                    if (res == null || res.Connection == null)
                    {
                        Messenger.Default.Send(new AvailableSqlTablesMessage(new List<string>(), senderId));
                        BoardMessageBox.Show("Cannot load connection.");
                        Messenger.Default.Send(new StatusChangedMessage(CurrentConnection, IsConnected, senderId));
                        return;
                    }
                    CurrentConnection = res.Connection;
                    // At least one table counts as connected; here the status goes out before the
                    // table list.
                    if (res.Tables.Count > 0)
                    {
                        IsConnected = true;
                        Messenger.Default.Send(new StatusChangedMessage(CurrentConnection, IsConnected, senderId));
                        Messenger.Default.Send(new AvailableSqlTablesMessage(res.Tables, senderId));
                        return;
                    }
                    // Zero tables keeps the loaded connection in CurrentConnection but reports it
                    // as not connected.
                    Messenger.Default.Send(new StatusChangedMessage(CurrentConnection, IsConnected, senderId));
                    Messenger.Default.Send(new AvailableSqlTablesMessage(new List<string>(), senderId));
                    BoardMessageBox.Show("Cannot connect to the database.");
                    return;
                },
                delegate(Exception ex)
                {
                    Messenger.Default.Send(new ChangeUIStatusMessage(true));
                    Messenger.Default.Send(new AvailableSqlTablesMessage(new List<string>(), senderId));
                    BoardMessageBox.Show("Cannot load connection.");
                    Messenger.Default.Send(new StatusChangedMessage(CurrentConnection, IsConnected, senderId));
                    return;
                });

        }

        /// <summary>
        /// Opens the connection dialog seeded only with the ODBC names and no existing connection.
        /// </summary>
        public void CreateProtocol(string currentDatabase, Guid senderId)
        {
            ConfigureProtocol(currentDatabase, new global::EvvaRex.DB_Manager.CreateNewConnection(Connections_ODBC), senderId);
        }

        /// <summary>
        /// Reuses CurrentConnection when it already has the requested name; otherwise loads the
        /// connection from the server, and shows a message box and stops if that throws. The dialog
        /// receives the value returned by Cloner.Clone, not the connection variable itself.
        /// </summary>
        public void EditProtocol(string connectionName, string currentDatabase, Guid senderId)
        {
            ProtocolConnection connection = CurrentConnection;
            if (connection == null || connection.ConName != connectionName)
            {
                try
                {
                    connection = BoardServerInterface.BoardServerInterface.DataReader_GetConnection(currentDatabase, connectionName);
                }
                catch (Exception)
                {
                    BoardMessageBox.Show("The connection could not be retrieved.");
                    return;
                }
            }
            ConfigureProtocol(currentDatabase, new global::EvvaRex.DB_Manager.CreateNewConnection(Connections_ODBC, Cloner.Clone<ProtocolConnection>(connection)), senderId);
        }

        /// <summary>
        /// A null connection is rejected before the UI is disabled, so no ChangeUIStatusMessage
        /// pair is sent. Otherwise the statement runs on a BackgroundWorker, whose completion
        /// handler re-enables the UI before it checks the outcome.
        /// </summary>
        public void ExecuteStatement(string currentDatabase, string SqlStatement, ProtocolConnection connection, Guid senderId, bool resetFields)
        {
            if (connection == null)
            {
                ServiceLocator.MessageBoxService.Show("Please select a data source.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            Messenger.Default.Send(new ChangeUIStatusMessage(false));

            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (s, e) =>
            {
              e.Result = ExecuteStatement(currentDatabase, SqlStatement, connection);
            };
            backgroundWorker.RunWorkerCompleted += (s, e) =>
            {
                Messenger.Default.Send(new ChangeUIStatusMessage(true));
                var datatable = e.Result as DataTable;
                // Both a thrown error and a result that is not a DataTable end here; the box shows
                // the error text when there is one, and only "Invalid query: " otherwise.
                if (e.Error != null || datatable == null)
                {
                    ServiceLocator.MessageBoxService.Show("Invalid query: " + String.Format("{0}", e.Error != null ? e.Error.Message : String.Empty), "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, false);
                    return;
                }
                var fields = SqlQuery.ParseDataTable(datatable);
                Messenger.Default.Send(new QueryExecutedMessage(fields, senderId, datatable, resetFields));
            };
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Synchronous worker step: wraps the statement and the connection in an
        /// ODBCDataReadProtocol and asks the server for the resulting table.
        /// </summary>
        private DataTable ExecuteStatement(string currentDatabase, string SqlStatement, ProtocolConnection connection)
        {
            var protocol = new ODBCDataReadProtocol
            {
                ProtocolConnection = connection,
                SqlSelect = SqlStatement
            };
            var datatable = BoardServerInterface.BoardServerInterface.DataReader_GetSqlDataTable(currentDatabase, protocol);
            return datatable;
        }

        private void ConfigureProtocol(string currentDatabase, global::EvvaRex.DB_Manager.CreateNewConnection cn, Guid senderId)
        {
            BoardModalWindow odbcBuilder = new BoardModalWindow(cn, cn.ClosingButtons)
            {
                Title = Localize.Me("Connection parameters")
            };

            // Captured before the dialog opens, so the OK handler can tell whether the user
            // renamed the connection.
            String originalConnectionName = cn.ConName;

            odbcBuilder.WindowClosed += delegate (object s, DialogCloseEventArgs e)
            {
                var dialog = (global::EvvaRex.DB_Manager.CreateNewConnection)e.DialogContent;
                var editedConnection = dialog.Connection;
                if (e.ClickedClosingButton == dialog.OkButton)
                {

                    var backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += delegate(object sw, DoWorkEventArgs ew)
                    {
                        ew.Result = BoardServerInterface.BoardServerInterface.DataReader_SaveConnection(currentDatabase, (ProtocolConnection)ew.Argument);

                        // Runs on the worker thread. The old name is deleted only when it is not
                        // empty, differs from the saved name and the save returned true, so a
                        // rename replaces the old entry instead of leaving a copy.
                        if (!String.IsNullOrEmpty(originalConnectionName) && originalConnectionName != ((ProtocolConnection)ew.Argument).ConName && ((bool)ew.Result))
                        {
                            BoardServerInterface.BoardServerInterface.DataReader_DeleteConnection(currentDatabase, originalConnectionName);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += delegate(object sw, RunWorkerCompletedEventArgs ew)
                    {
                        if (ew.Error != null || !(bool)(ew.Result))
                        {
                            BoardMessageBox.Show("Cannot save connection.");
                            return;
                        }
                        // For a rename from "Sales" to "Sales2", "Sales" is removed from
                        // Connections_RDB if present and "Sales2" is added. The list is then
                        // re-sorted and republished, and the sender is told it is disconnected
                        // before Connect reloads "Sales2".
                        if (originalConnectionName != editedConnection.ConName)
                        {
                            if (Connections_RDB.Contains(originalConnectionName))
                            {
                                Connections_RDB.Remove(originalConnectionName);
                            }
                            Connections_RDB.Add(editedConnection.ConName);
                            Connections_RDB.Sort();

                            Messenger.Default.Send(new AvailableConnectionsMessage(Connections_RDB));
                            Messenger.Default.Send(new StatusChangedMessage(editedConnection, false, senderId));
                        }
                        // Every successful save ends with a new Connect, whether or not the
                        // connection was renamed.
                        Connect(currentDatabase, editedConnection.ConName, senderId);
                    };
                    backgroundWorker.RunWorkerAsync(editedConnection);
                }
                else if (e.ClickedClosingButton == dialog.DeleteButton)
                {
                    var backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += delegate(object sw, DoWorkEventArgs ew)
                    {
                        // The result is later cast to string[] and parsed as prefixed connection
                        // names.
                        ew.Result = BoardServerInterface.BoardServerInterface.DataReader_DeleteConnection(currentDatabase, (String)ew.Argument);
                    };
                    backgroundWorker.RunWorkerCompleted += delegate(object sw, RunWorkerCompletedEventArgs ew)
                    {
                        if (ew.Error == null)
                        {
                            CurrentConnection = null;
                            IsConnected = false;
                            // Only Connections_RDB is rebuilt from the returned names;
                            // Connections_ODBC keeps its previous contents.
                            ParseRDBConnections((string[])ew.Result);

                            Messenger.Default.Send(new AvailableConnectionsMessage(Connections_RDB));
                            Messenger.Default.Send(new StatusChangedMessage(null, false, senderId));
                        }
                        else BoardMessageBox.Show("Cannot delete connection.");
                    };
                    backgroundWorker.RunWorkerAsync(editedConnection.ConName);
                }
                // Any other closing button leaves the server and both lists unchanged.
                return;
            };
            odbcBuilder.ShowDialog(false);
        }

        #region Connections parsing

        /// <summary>
        /// Replaces the list instead of merging into it, so each call reflects only the names
        /// passed in.
        /// </summary>
        private void ParseODBCConnections(IEnumerable<string> allConnections)
        {
            Connections_ODBC =
                allConnections.Where(c => c.StartsWith("#")).Select(connName => connName.Substring(1)).ToList();

            Connections_ODBC.Sort();
        }
        private void ParseRDBConnections(IEnumerable<string> allConnections)
        {
            Connections_RDB =
                allConnections.Where(c => c.StartsWith("@")).Select(connName => connName.Substring(1)).ToList();

            Connections_RDB.Sort();
        }

        #endregion
        #endregion
    }
}
