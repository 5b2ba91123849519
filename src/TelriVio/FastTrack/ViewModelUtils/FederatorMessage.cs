/*
 * Defines the payload types passed through the MvvmLight Messenger between the federator view
 * models and helpers such as SqlManager. All derive from the empty FederatorMessage.
 * RunFederatorMessage, FederatorCompletedMessage and EnsureAtLeastOneQueryMessage carry no data
 * and act as plain signals. The others expose values that are set once in their constructors and
 * are read-only from outside. Several carry a Guid destination copied from the sender id, so a
 * receiver can ignore messages meant for another view model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using BoardSharedStructures;
using BoardSharedStructures.FastTrack;
using TelriVio.FastTrack.ViewModel;
using BoardProcedures;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio.FastTrack.ViewModelUtils
{
    /// <summary>
    /// Common base type; it adds no members and only groups the message classes under one type.
    /// </summary>
    public class FederatorMessage { }

    public class RunFederatorMessage : FederatorMessage { }

    public class SQLCanvasTableStatusChangedMessage : FederatorMessage
    {
        public string Table { get; private set; }
        public Guid ViewModelId { get; private set; }
        public bool Added { get; private set; }
        public SQLCanvasTableStatusChangedMessage(Guid viewModelId, string table, bool added)
        {
            Added = added;
            ViewModelId = viewModelId;
            Table = table;
        }
    }

    /// <summary>
    /// SqlManager sends this with false before it starts background work and with true when that
    /// work ends, so the UI stays disabled while a request is running.
    /// </summary>
    public class ChangeUIStatusMessage : FederatorMessage
    {
        public bool EnableUI { get; private set; }
        public ChangeUIStatusMessage(bool enableUI)
        {
            EnableUI = enableUI;
        }
    }

    public class RemoveQueryMessage : FederatorMessage
    {
        public QueryViewModelBase QueryViewModel { get; private set; }
        public RemoveQueryMessage(QueryViewModelBase queryViewModel)
        {
            QueryViewModel = queryViewModel;
        }
    }

    public class DuplicateQueryMessage : FederatorMessage
    {
        public QueryViewModelBase QueryViewModel { get; private set; }
        public DuplicateQueryMessage(QueryViewModelBase queryViewModel)
        {
            QueryViewModel = queryViewModel;
        }
    }

    public class DragQueryMessage : FederatorMessage
    {
        public QueryViewModelBase QueryViewModel { get; private set; }
        public DragQueryMessage(QueryViewModelBase queryViewModel)
        {
            QueryViewModel = queryViewModel;
        }
    }

    /// <summary>
    /// The list reference is stored as given, so the receiver sees any later change the sender
    /// makes to that list.
    /// </summary>
    public class RunSelectedQueriesMessage : FederatorMessage
    {
        public List<SqlQuery> QueriesToExecute { get; private set; }
        public RunSelectedQueriesMessage(List<SqlQuery> queriesToExecute)
        {
            QueriesToExecute = queriesToExecute;
        }
    }

    public class FederatorCompletedMessage : FederatorMessage { }

    public class EnsureAtLeastOneQueryMessage : FederatorMessage { }

    public class DatabaseChangedMessage : FederatorMessage
    {
        public string DbName { get; private set; }
        public DatabaseChangedMessage(string dbName)
        {
            DbName = dbName;
        }
    }

    /// <summary>
    /// SqlManager sends its sorted RDB connection names here, with the leading "@" already removed.
    /// </summary>
    public class AvailableConnectionsMessage : FederatorMessage
    {
        public List<string> AvailableConnections { get; private set; }
        public AvailableConnectionsMessage(List<string> connections)
        {
            AvailableConnections = connections;
        }
    }

    public class AvailableSqlTablesMessage : FederatorMessage
    {
        public Guid Destination { get; private set; }
        public List<string> Tables { get; private set; }
        public AvailableSqlTablesMessage(List<string> tables, Guid destination)
        {
            Tables = tables;
            Destination = destination;
        }
    }

    /// <summary>
    /// Connection may be null, as SqlManager sends after a failed load or a deleted connection;
    /// IsConnected false with a non-null Connection means the connection loaded but listed no
    /// tables.
    /// </summary>
    public class StatusChangedMessage : FederatorMessage
    {
        public Guid Destination { get; private set; }
        public ProtocolConnection Connection { get; private set; }
        public bool IsConnected { get; private set; }
        public StatusChangedMessage(ProtocolConnection connection, bool isConnected, Guid destination)
        {
            Connection = connection;
            IsConnected = isConnected;
            Destination = destination;
        }
    }

    /// <summary>
    /// SqlManager derives Fields from DataTable with SqlQuery.ParseDataTable; ResetFields is passed
    /// through unchanged from the caller of ExecuteStatement.
    /// </summary>
    public class QueryExecutedMessage : FederatorMessage
    {
        public List<SQLField> Fields { get; private set; }
        public Guid Destination { get; private set; }
        public bool ResetFields { get; private set; }
        public DataTable DataTable { get; private set; }
        public QueryExecutedMessage(List<SQLField> fields, Guid destination, DataTable dataTable, bool resetFields)
        {
            ResetFields = resetFields;
            Fields = fields;
            Destination = destination;
            DataTable = dataTable;
        }
    } 
}
