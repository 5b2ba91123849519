// Stand-in for the analytics server (see BoardServerInterface.cs): the Extract Manager's connections and queries, kept
// per database, and the web sources they read. OData and REST services are called over HTTP (their $metadata read
// with Microsoft.OData.Edm, their JSON with Newtonsoft.Json); Google BigQuery, Salesforce and Yahoo, which cannot be
// reached, are stood in for by tables of the data file (WebSource) that their statements select from.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using BoardApiContract.API;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardSharedStructures.GoogleBigQuery;
using BoardSharedStructures.Odata;
using BoardSharedStructures.REST;
using BoardSharedStructures.Yahoo;
using BoardUtilities;
using Microsoft.OData.Edm;
using Microsoft.OData.Edm.Csdl;
using Newtonsoft.Json.Linq;
using ValetSharedStructures;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        private static ServerBoardConnector Connectors(string databaseName)
        {
            Database(databaseName);
            var connectors = Data.BoardConnectors.FirstOrDefault(c => c.Database == databaseName);
            if (connectors == null)
                Data.BoardConnectors.Add(connectors = new ServerBoardConnector { Database = databaseName });
            return connectors;
        }

        public static List<BoardConnectorConnection> BoardConnector_GetConnections(string databaseName)
        {
            return Connectors(databaseName).Connections.Select(Cloner.Clone).ToList();
        }

        public static List<BoardConnectorQuery> BoardConnector_GetQueries(string databaseName)
        {
            return Connectors(databaseName).Queries.Select(Cloner.Clone).ToList();
        }

        public static void BoardConnector_SetConnections(string databaseName, List<BoardConnectorConnection> connections)
        {
            Connectors(databaseName).Connections = connections.Select(Cloner.Clone).ToList();
        }

        public static void BoardConnector_SetQueries(string databaseName, List<BoardConnectorQuery> queries)
        {
            Connectors(databaseName).Queries = queries.Select(Cloner.Clone).ToList();
        }

        /// <summary>Whether the source answers to the connection (an OData service gives its metadata).</summary>
        public static bool Login(string databaseName, BoardConnectorAdapter adapter, BoardConnectorConnection connection)
        {
            try
            {
                return GetAllTables(databaseName, adapter, connection) != null;
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>The tables of the source (an OData service's entity sets, a dataset's tables) with their columns.</summary>
        public static List<BoardConnectorTable> GetAllTables(string databaseName, BoardConnectorAdapter adapter, BoardConnectorConnection connection)
        {
            Database(databaseName);
            var odata = connection as ODataConnection;
            if (odata == null)
                return Sources(connection).Select(s => new BoardConnectorTable { Name = s.Table, Label = s.Table, Fields = Fields(CsvText.ToTable(s.Text)) }).ToList();
            IEdmModel model;
            using (var reader = XmlReader.Create(new StringReader(Download(connection, odata.Url + "$metadata", null))))
                model = CsdlReader.Parse(reader);
            return model.EntityContainer.EntitySets().Select(set => new BoardConnectorTable
            {
                Name = set.Name,
                Label = set.EntityType().Name,
                Fields = set.EntityType().StructuralProperties().Select(p => new BoardConnectorField { FieldName = p.Name, Type = p.Type.ShortQualifiedName() })
                    .Concat(set.EntityType().NavigationProperties().Select(p => new BoardConnectorField { FieldName = p.Name, Type = "Navigation" })).ToList()
            }).ToList();
        }

        public static List<BoardConnectorField> GetAllFields(string databaseName, BoardConnectorAdapter adapter, BoardConnectorConnection connection, string tableName)
        {
            var table = GetAllTables(databaseName, adapter, connection).FirstOrDefault(t => t.Name == tableName);
            if (table == null)
                throw new BoardClientException(string.Format("The source has no table '{0}'.", tableName));
            return table.Fields;
        }

        /// <summary>The rows a connector query gives, read from its web source through the connection given.</summary>
        public static DataTable ExecuteQuery(string databaseName, BoardConnectorAdapter adapter, BoardConnectorQuery query, BoardConnectorConnection connection)
        {
            Database(databaseName);
            string statement = query.Statement ?? string.Empty;
            if (connection is ODataConnection)
                return JsonTable(JToken.Parse(Download(connection, ((ODataConnection)connection).Url + statement, "application/json")));
            if (connection is RESTConnection)
                return JsonTable(JToken.Parse(Download(connection, ((RESTConnection)connection).Url + statement, "application/json")));
            var yahoo = query as YahooQuery;
            if (yahoo != null && yahoo.QueryType == QueryTypeDefinition.ShowTables)
                return OneColumn(Sources(connection).Select(s => s.Table), "table");
            if (yahoo != null && yahoo.QueryType == QueryTypeDefinition.Describe)
                return OneColumn(Source(connection, statement.Trim()).Columns.Cast<DataColumn>().Select(c => c.ColumnName), "column");
            return SelectFrom(connection, statement);
        }

        /// <summary>The number of entities of the OData entity set a query reads (its options aside).</summary>
        public static long ExecuteCount(string databaseName, BoardConnectorAdapter adapter, BoardConnectorQuery query, BoardConnectorConnection connection)
        {
            var odata = connection as ODataConnection;
            if (odata == null)
                return ExecuteQuery(databaseName, adapter, query, connection).Rows.Count;
            string entitySet = (query.Statement ?? string.Empty).Split('?')[0];
            return long.Parse(Download(connection, odata.Url + entitySet + "/$count", "text/plain").Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>The columns of a database's connector query, as the connector reader maps them.</summary>
        public static BoardConnectorQueryMetaData DataReader_ParseBoardConnectorQuery(string databaseName, string queryName)
        {
            var table = ConnectorTable(databaseName, queryName);
            return new BoardConnectorQueryMetaData { ExtractionMetadataList = table.Columns.Cast<DataColumn>().Select(c => new BoardConnectorField { FieldName = c.ColumnName, Type = c.DataType.Name }).ToList() };
        }

        public static int DataReader_SetBoardConnectorProtocol(string databaseName, AsciiDataReadProtocol protocol, List<DB_Group> groups)
        {
            return SetProtocol(databaseName, protocol);
        }

        public static void DataReader_SetBoardConnectorGroups(string databaseName, List<DB_Group> groups)
        {
            Readers(databaseName).ConnectorGroups = groups.Select(Cloner.Clone).ToList();
        }

        private static DataTable ConnectorTable(string databaseName, string queryName)
        {
            var query = Connectors(databaseName).Queries.FirstOrDefault(q => q.Name == queryName);
            if (query == null)
                throw new BoardClientException(string.Format("The extraction '{0}' does not exist.", queryName));
            var connection = Connectors(databaseName).Connections.FirstOrDefault(c => c.ConnectionName == query.Connection.ConnectionName) ?? query.Connection;
            return ExecuteQuery(databaseName, AdaptersFactoryForClient.GetAdapter(query), query, connection);
        }

        /// <summary>The text a web address answers, asked with the connection's credentials (REST: as its kind of authentication says).</summary>
        private static string Download(BoardConnectorConnection connection, string url, string accept)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (accept != null)
                request.Accept = accept;
            if (connection.ConnectionTimeout > 0)
                request.Timeout = connection.ConnectionTimeout * 1000;
            var rest = connection as RESTConnection;
            var auth = rest == null ? (string.IsNullOrEmpty(connection.Username) ? AUTHTYPE.AUTH_ANONYMOUS : AUTHTYPE.AUTH_BASIC) : rest.AuthType;
            if (auth == AUTHTYPE.AUTH_BASIC)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(connection.Username + ":" + connection.Password));
            else if (auth == AUTHTYPE.AUTH_OAUTH2)
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + connection.Password;
            else if (auth == AUTHTYPE.AUTH_CUSTOM)
                foreach (var header in new[] { new { Name = rest.Param1, Value = rest.Value1 }, new { Name = rest.Param2, Value = rest.Value2 } }.Where(h => !string.IsNullOrEmpty(h.Name)))
                    request.Headers[header.Name] = header.Value;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// The rows of a JSON answer: its array (an OData "value", else the first array it holds) or the object itself, one
        /// column per property; nested objects give "parent.child" columns.
        /// </summary>
        private static DataTable JsonTable(JToken json)
        {
            var rows = json as JArray ?? (JArray)((JObject)json)["value"] ?? json.Children<JProperty>().Select(p => p.Value).OfType<JArray>().FirstOrDefault() ?? new JArray(json);
            var table = new DataTable();
            foreach (var item in rows.OfType<JObject>())
            {
                var values = item.Descendants().OfType<JValue>().Where(v => !(v.Parent is JArray)).ToDictionary(v => Regex.Replace(v.Path.Substring(item.Path.Length).TrimStart('.'), @"^\['(.*)'\]$", "$1"), v => v.Value);
                foreach (var name in values.Keys.Where(k => !table.Columns.Contains(k)))
                    table.Columns.Add(name, typeof(object));
                var row = table.NewRow();
                foreach (var value in values)
                    row[value.Key] = value.Value ?? DBNull.Value;
                table.Rows.Add(row);
            }
            return table;
        }

        private static IEnumerable<ServerWebSource> Sources(BoardConnectorConnection connection)
        {
            var type = connection.GetAdapterType();
            var dataset = connection is GoogleBigQueryConnection ? ((GoogleBigQueryConnection)connection).DatasetID : null;
            return Data.WebSources.Where(s => s.Adapter == type && (dataset == null || s.Dataset == dataset));
        }

        private static DataTable Source(BoardConnectorConnection connection, string tableName)
        {
            var source = Sources(connection).FirstOrDefault(s => string.Equals(s.Table, tableName, StringComparison.OrdinalIgnoreCase));
            if (source == null)
                throw new BoardClientException(string.Format("The source has no table '{0}'.", tableName));
            return CsvText.ToTable(source.Text);
        }

        /// <summary>"SELECT columns|* FROM table [WHERE condition] [LIMIT n]" on a table of the web source.</summary>
        private static DataTable SelectFrom(BoardConnectorConnection connection, string statement)
        {
            var match = Regex.Match(statement, @"^\s*SELECT\s+(.+?)\s+FROM\s+([\w.]+)(?:\s+WHERE\s+(.+?))?(?:\s+LIMIT\s+(\d+))?\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
                throw new BoardClientException("The source reads only SELECT columns FROM table [WHERE condition] [LIMIT n].");
            var table = Source(connection, match.Groups[2].Value);
            var columns = match.Groups[1].Value.Trim() == "*" ? table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList() : match.Groups[1].Value.Split(',').Select(c => c.Trim()).ToList();
            var result = new DataTable();
            foreach (var column in columns)
            {
                if (!table.Columns.Contains(column))
                    throw new BoardClientException(string.Format("The table '{0}' has no column '{1}'.", match.Groups[2].Value, column));
                result.Columns.Add(table.Columns[column].ColumnName, table.Columns[column].DataType);
            }
            var rows = match.Groups[3].Success ? table.Select(match.Groups[3].Value) : table.Select();
            foreach (var row in rows.Take(match.Groups[4].Success ? int.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture) : int.MaxValue))
                result.Rows.Add(columns.Select(c => row[c]).ToArray());
            return result;
        }

        private static List<BoardConnectorField> Fields(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(c => new BoardConnectorField { FieldName = c.ColumnName, Type = c.DataType.Name }).ToList();
        }

        private static DataTable OneColumn(IEnumerable<string> names, string column)
        {
            var table = new DataTable();
            table.Columns.Add(column);
            foreach (var name in names)
                table.Rows.Add(name);
            return table;
        }
    }
}
