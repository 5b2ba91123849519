/*
 * Turns server calls for an adapter's web source into client models: each method gets a delegate
 * for the server call and passes it the adapter's database name, usually with the adapter,
 * connection and query. The base class filters connections and queries to the adapter's type. It
 * also runs a query into TableResult, then sets a wait handle and shuts down a dispatcher. The
 * caller waits on the handle before reading the result. ODataService counts entities the same way
 * into CountValue, and the Salesforce and BigQuery services map the server's tables and fields to
 * their own model types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using BoardSharedStructures.GoogleBigQuery;
using BoardSharedStructures.GoogleBigQuery.Model;
using BoardSharedStructures.Odata;
using BoardSharedStructures.Odata.Model;
using BoardSharedStructures.REST;
using BoardSharedStructures.Salesforce;
using BoardSharedStructures.Salesforce.Model;
using BoardSharedStructures.Yahoo;

namespace BoardSharedStructures.BoardConnector.Services
{
    /// <summary>The service of an adapter, as the Extract Manager hands it around.</summary>
    public interface IBoardConnectorCommunicator
    {
        BoardConnectorAdapter Adapter { get; }
    }

    /// <summary>
    /// The client side of an adapter's web source. The server keeps the connections and queries and reads the source:
    /// each call is handed the server call to make, and gives it the adapter's database.
    /// </summary>
    public abstract class BoardConnectorService : IBoardConnectorCommunicator
    {
        protected BoardConnectorService(BoardConnectorAdapter adapter)
        {
            Adapter = adapter;
        }

        public BoardConnectorAdapter Adapter { get; private set; }

        /// <summary>The rows of the last query run with a wait handle; null when it failed.</summary>
        public DataTable TableResult { get; protected set; }

        public List<BoardConnectorConnection> getConnections(Func<string, List<BoardConnectorConnection>> getConnections)
        {
            // The delegate returns the connections of the whole database, and only those of this
            // adapter's type are kept, so an OData service never lists a Salesforce connection.
            // When none match the list is empty.
            return getConnections(Adapter.DbName).Where(c => c.GetAdapterType() == Adapter.AdapterType).ToList();
        }

        public List<BoardConnectorQuery> getQueries(Func<string, List<BoardConnectorQuery>> getQueries)
        {
            // Filters the same way as getConnections, keeping only queries of this adapter's type.
            return getQueries(Adapter.DbName).Where(q => q.GetAdapterType() == Adapter.AdapterType).ToList();
        }

        /// <summary>Runs a query on the server into TableResult, then tells the waiting caller and ends the worker thread's dispatcher.</summary>
        public void ExecuteQuery(BoardConnectorConnection connection, BoardConnectorQuery query, EventWaitHandle done,
            Func<string, BoardConnectorAdapter, BoardConnectorQuery, BoardConnectorConnection, DataTable> executeQuery, Dispatcher dispatcher)
        {
            try
            {
                TableResult = executeQuery(Adapter.DbName, Adapter, query, connection);
            }
            catch (Exception)
            {
                // A failed server call leaves TableResult null, which is how the waiting caller
                // tells a failure from a query that returned no rows.
                TableResult = null;
            }
            finally
            {
                // Both steps sit in finally, so the handle is set even when the call throws and
                // the waiter is not left blocked. BeginInvokeShutdown only queues the shutdown, so
                // it returns at once.
                done.Set();
                dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            }
        }
    }

    public class ODataService : BoardConnectorService
    {
        public ODataService(BoardConnectorAdapter adapter) : base(adapter)
        {
        }

        /// <summary>The number of entities the last count found.</summary>
        public long CountValue { get; private set; }

        public bool Login(ODataConnection connection, Func<string, BoardConnectorAdapter, BoardConnectorConnection, bool> login)
        {
            // A null connection returns false without calling the server.
            return connection != null && login(Adapter.DbName, Adapter, connection);
        }

        /// <summary>The entity sets of the service, each with its entity type's properties (navigation ones included).</summary>
        public EntityContainer LoadData(BoardConnectorConnection connection, Func<string, BoardConnectorAdapter, BoardConnectorConnection, List<BoardConnectorTable>> getAllTables)
        {
            var container = new EntityContainer();
            foreach (var table in getAllTables(Adapter.DbName, Adapter, connection))
            {
                var type = new EntityType { Name = table.Label };
                foreach (var field in table.Fields)
                    type.AllProperties.Add(field.Type == "Navigation" ? (IEntityTypeProperty)new EntityTypeNavigationProperty { Name = field.FieldName } : new EntityTypeStructuralProperty { Name = field.FieldName, Type = field.Type });
                // The entity set takes the table's Name, while its entity type takes the table's
                // Label.
                container.EntitySets.Add(new EntitySet { Name = table.Name, EntityType = type });
            }
            return container;
        }

        public void ExecuteCount(BoardConnectorConnection connection, BoardConnectorQuery query, EventWaitHandle done,
            Func<string, BoardConnectorAdapter, BoardConnectorQuery, BoardConnectorConnection, long> executeCount, Dispatcher dispatcher)
        {
            try
            {
                CountValue = executeCount(Adapter.DbName, Adapter, query, connection);
            }
            catch (Exception)
            {
                // A failed count gives 0, the same value as a set with no entities, so the caller
                // cannot tell the two apart.
                CountValue = 0;
            }
            finally
            {
                done.Set();
                dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            }
        }
    }

    public class RESTService : BoardConnectorService
    {
        public RESTService(BoardConnectorAdapter adapter) : base(adapter)
        {
        }
    }

    public class YahooService : BoardConnectorService
    {
        public YahooService(BoardConnectorAdapter adapter) : base(adapter)
        {
        }
    }

    public class SalesforceService : BoardConnectorService
    {
        public SalesforceService(BoardConnectorAdapter adapter) : base(adapter)
        {
        }

        public List<TableModel> GetAllTables(BoardConnectorConnection connection, Func<string, BoardConnectorAdapter, BoardConnectorConnection, List<BoardConnectorTable>> getAllTables)
        {
            // Only the name and label are kept. Fields are fetched separately through
            // GetTableDetails.
            return getAllTables(Adapter.DbName, Adapter, connection).Select(t => new TableModel { Name = t.Name, Label = t.Label }).ToList();
        }

        public List<FieldModel> GetTableDetails(TableModel table, BoardConnectorConnection connection, Func<string, BoardConnectorAdapter, BoardConnectorConnection, string, List<BoardConnectorField>> getAllFields)
        {
            // Label is set to the field name itself.
            return getAllFields(Adapter.DbName, Adapter, connection, table.Name).Select(f => new FieldModel { FieldName = f.FieldName, Label = f.FieldName, Type = f.Type }).ToList();
        }

        /// <summary>SOQL has no "*": "SELECT * FROM t" becomes the list of the table's fields (when they are known).</summary>
        public string ExplodeQuery(string statement, List<FieldModel> fields)
        {
            // With no known fields the statement is returned unchanged, "*" included.
            if (fields == null || fields.Count == 0)
                return statement;
            // Only a "*" right after a leading SELECT is replaced, in any case, and the leading
            // whitespace is dropped. For example, "  select * from Account" with fields Id and
            // Name becomes "SELECT Id, Name from Account". When fields are known, a null statement
            // gives an empty string.
            return Regex.Replace(statement ?? string.Empty, @"^\s*SELECT\s+\*", "SELECT " + string.Join(", ", fields.Select(f => f.Name)), RegexOptions.IgnoreCase);
        }

        public DataTable ExecuteQueryToSalesforce(SalesforceQuery query, BoardConnectorConnection connection, Func<string, BoardConnectorAdapter, BoardConnectorQuery, BoardConnectorConnection, DataTable> executeQuery)
        {
            return executeQuery(Adapter.DbName, Adapter, query, connection);
        }
    }

    public class GoogleBigQueryService : BoardConnectorService
    {
        public GoogleBigQueryService(BoardConnectorAdapter adapter) : base(adapter)
        {
        }

        /// <summary>The tables of the dataset the connection names, with their fields.</summary>
        public List<BigQueryTable> GetTables(string datasetId, GoogleBigQueryConnection connection, Func<string, BoardConnectorAdapter, BoardConnectorConnection, List<BoardConnectorTable>> getAllTables)
        {
            // The dataset id is not passed to the server call. It is only stored as each table's
            // Label.
            return getAllTables(Adapter.DbName, Adapter, connection).Select(t => new BigQueryTable
            {
                Name = t.Name,
                Label = datasetId,
                Fields = t.Fields.Select(f => (BoardConnectorField)new BigQueryField { FieldName = f.FieldName, Type = f.Type }).ToList()
            }).ToList();
        }

        public DataTable ExecuteQuery(GoogleBigQueryQuery query, GoogleBigQueryConnection connection, Func<string, BoardConnectorAdapter, BoardConnectorQuery, BoardConnectorConnection, DataTable> executeQuery)
        {
            // Unlike the base ExecuteQuery, this runs on the caller's thread with no catch, so a
            // failing server call throws to the caller instead of giving null.
            return executeQuery(Adapter.DbName, Adapter, query, connection);
        }
    }
}
