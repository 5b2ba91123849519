// Stand-in for the analytics server (see BoardServerInterface.cs): the SQL data readers. The server keeps the
// connections a database's readers use and hands their SQL to a real database through its ADO.NET provider
// (PostgreSQL through Npgsql; the stand-in serves no other kind).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using BoardDBConnection;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;
using Npgsql;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>The database's connections, each as "@" and its name (the server lists no ODBC data sources, "#name").</summary>
        public static string[] DataReader_GetConnectionsList(string databaseName)
        {
            return Readers(databaseName).Connections.Select(c => "@" + c.ConName).OrderBy(c => c).ToArray();
        }

        /// <summary>The connection of that name; null when there is none.</summary>
        public static ProtocolConnection DataReader_GetConnection(string databaseName, string connectionName)
        {
            return Cloner.Clone(Readers(databaseName).Connections.FirstOrDefault(c => c.ConName == connectionName));
        }

        /// <summary>Adds the connection, or replaces the one of the same name.</summary>
        public static bool DataReader_SaveConnection(string databaseName, ProtocolConnection connection)
        {
            var readers = Readers(databaseName);
            readers.Connections.RemoveAll(c => string.Equals(c.ConName, connection.ConName, StringComparison.OrdinalIgnoreCase));
            readers.Connections.Add(Cloner.Clone(connection));
            return true;
        }

        /// <summary>Removes the connection and gives the connections left.</summary>
        public static string[] DataReader_DeleteConnection(string databaseName, string connectionName)
        {
            Readers(databaseName).Connections.RemoveAll(c => c.ConName == connectionName);
            return DataReader_GetConnectionsList(databaseName);
        }

        /// <summary>Adds a statement the server runs, with its time, to the SQL log (GetROLAPMessages).</summary>
        private static void LogSql(string statement)
        {
            lock (Data.RolapMessages)
                Data.RolapMessages.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + statement);
        }

        private static DbConnection Open(string databaseName, string connectionName)
        {
            var connection = Readers(databaseName).Connections.FirstOrDefault(c => c.ConName == connectionName);
            if (connection == null)
                throw new BoardClientException(string.Format("The connection {0} does not exist.", connectionName));
            if (connection.ConRDBMSEnum != RDBMSType.POSTGRESQL)
                throw new BoardClientException(string.Format("The server has no provider for {0}.", RDBMS.GetRDBMSName(connection.ConRDBMStype)));
            var builder = new NpgsqlConnectionStringBuilder(connection.ConConnectionString);
            if (!string.IsNullOrEmpty(connection.ConUserName))
                builder.Username = connection.ConUserName;
            if (!string.IsNullOrEmpty(connection.ConPassword))
                builder.Password = connection.ConPassword;
            if (connection.ConTimeOut > 0)
                builder.CommandTimeout = connection.ConTimeOut;
            var db = new NpgsqlConnection(builder.ConnectionString);
            db.Open();
            return db;
        }

        /// <summary>The connection with the tables and views it reaches ("schema.table"), those whose name contains the filter.</summary>
        public static DataReadSqlTablesResponse DataReader_GetSqlTablesList(string databaseName, string connectionName, string filter)
        {
            var response = new DataReadSqlTablesResponse { Connection = DataReader_GetConnection(databaseName, connectionName) };
            using (var db = Open(databaseName, connectionName))
            using (var command = db.CreateCommand())
            {
                command.CommandText = "SELECT table_schema, table_name FROM information_schema.tables WHERE table_schema NOT IN ('pg_catalog', 'information_schema') AND table_name LIKE @filter ORDER BY 1, 2";
                var parameter = command.CreateParameter();
                parameter.ParameterName = "filter";
                parameter.Value = "%" + (filter ?? string.Empty) + "%";
                command.Parameters.Add(parameter);
                LogSql(command.CommandText);
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        response.Tables.Add(reader.GetString(0) + "." + reader.GetString(1));
            }
            return response;
        }

        /// <summary>
        /// The fields of the tables, as the readers parse them: "||schema.table" opens a table; each field follows as
        /// "name|" with its size (5 characters), 5 spaces, its type (5: 1 text, 2 number, 3 date, 0 other), its type
        /// name (20) and a sample value from the table's first row.
        /// </summary>
        public static string[] DataReader_GetSqlTablesFields(string databaseName, string connectionName, string[] tables)
        {
            var lines = new List<string>();
            using (var db = Open(databaseName, connectionName))
                foreach (var table in tables)
                {
                    lines.Add("||" + table);
                    var name = table.Split(new[] { '.' }, 2);
                    using (var command = db.CreateCommand())
                    {
                        command.CommandText = "SELECT * FROM " + (name.Length == 2 ? RDBMS.CreateStatement(name[0], name[1], RDBMSType.POSTGRESQL) : RDBMS.Quote(table, RDBMSType.POSTGRESQL)) + " LIMIT 1";
                        LogSql(command.CommandText);
                        using (var reader = command.ExecuteReader())
                        {
                            bool hasRow = reader.Read();
                            var schema = reader.GetSchemaTable();
                            for (int i = 0; i < reader.FieldCount; i++)
                                lines.Add(FieldLine(reader.GetName(i), Convert.ToInt32(schema.Rows[i]["ColumnSize"] is DBNull ? -1 : schema.Rows[i]["ColumnSize"]), reader.GetFieldType(i), reader.GetDataTypeName(i), hasRow ? Convert.ToString(reader.GetValue(i)) : string.Empty));
                        }
                    }
                }
            return lines.ToArray();
        }

        private static string FieldLine(string name, int size, Type type, string typeName, string sample)
        {
            int code = type == typeof(string) ? 1 : type == typeof(DateTime) ? 3 : type.IsPrimitive || type == typeof(decimal) ? 2 : 0;
            return string.Format("{0}|{1,5}     {2,5}{3,-20}{4}", name, Math.Max(0, size), code, typeName.Length > 20 ? typeName.Substring(0, 20) : typeName, sample);
        }

        /// <summary>The rows the protocol's query gives.</summary>
        public static DataTable DataReader_GetSqlDataTable(string databaseName, ODBCDataReadProtocol protocol)
        {
            var table = new DataTable();
            using (var db = Open(databaseName, protocol.ProtocolConnection.ConName))
            using (var command = db.CreateCommand())
            {
                command.CommandText = protocol.SqlSelect;
                LogSql(command.CommandText);
                using (var reader = command.ExecuteReader())
                    table.Load(reader);
            }
            return table;
        }

        /// <summary>Drops a table of the connection (a data mart table being made again).</summary>
        public static bool DataReader_RemoveSqlTable(string databaseName, string connectionName, string table)
        {
            var name = table.Split(new[] { '.' }, 2);
            using (var db = Open(databaseName, connectionName))
            using (var command = db.CreateCommand())
            {
                command.CommandText = "DROP TABLE " + (name.Length == 2 ? RDBMS.CreateStatement(name[0], name[1], RDBMSType.POSTGRESQL) : RDBMS.Quote(table, RDBMSType.POSTGRESQL));
                LogSql(command.CommandText);
                command.ExecuteNonQuery();
            }
            return true;
        }

        /// <summary>
        /// Creates the table of a cube version's data mart: a column per entity of the version (by index), the value, and the user
        /// and dates when asked; replaces an existing one when asked. Gives its fields as DataReader_GetSqlTablesFields does.
        /// </summary>
        public static string[] DataReader_CreateSqlTable(string databaseName, string connectionName, Cube cube, short version, bool userId, bool dateCreated, bool dateModified, bool replace, object context)
        {
            var database = Database(databaseName);
            string table = string.Format("{0}_v{1}", cube.Name, version);
            var columns = cube.ExtractVersion(version).Dimensions.Select(d => d.EntityIdx).OrderBy(e => e).Select(e => RDBMS.Quote(database.Entities.First(x => x.Idx == e).Name, RDBMSType.POSTGRESQL) + " varchar(64)").ToList();
            columns.Add(RDBMS.Quote(cube.Name, RDBMSType.POSTGRESQL) + " double precision");
            if (userId) columns.Add("user_id varchar(64)");
            if (dateCreated) columns.Add("date_created timestamp");
            if (dateModified) columns.Add("date_modified timestamp");
            using (var db = Open(databaseName, connectionName))
            using (var command = db.CreateCommand())
            {
                command.CommandText = (replace ? "DROP TABLE IF EXISTS " + RDBMS.CreateStatement("public", table, RDBMSType.POSTGRESQL) + "; " : string.Empty)
                    + "CREATE TABLE " + RDBMS.CreateStatement("public", table, RDBMSType.POSTGRESQL) + " (" + string.Join(", ", columns) + ")";
                LogSql(command.CommandText);
                command.ExecuteNonQuery();
            }
            return DataReader_GetSqlTablesFields(databaseName, connectionName, new[] { "public." + table });
        }

        private static int SetODBC(string databaseName, ODBCDataReadProtocol protocol)
        {
            if (protocol.ProtocolConnection != null)
                protocol.ConName = protocol.ProtocolConnection.ConName;
            return SetProtocol(databaseName, protocol);
        }

        public static int DataReader_SetODBCProtocol(string databaseName, ODBCDataReadProtocol protocol, List<DB_Group> groups)
        {
            return SetODBC(databaseName, protocol);
        }

        public static int DataReader_SetDTProtocol(string databaseName, DrillThroughDataReadProtocol protocol, List<DB_Group> groups)
        {
            return SetODBC(databaseName, protocol);
        }

        public static int DataReader_SetROLAPProtocol(string databaseName, ROLAPDataReadProtocol protocol)
        {
            return SetODBC(databaseName, protocol);
        }

        public static ODBCDataReadProtocol DataReader_GetODBCProtocol(string databaseName, int idx)
        {
            return GetProtocol<ODBCDataReadProtocol>(databaseName, idx);
        }

        public static void DataReader_SetODBCGroups(string databaseName, List<DB_Group> groups)
        {
            Readers(databaseName).ODBCGroups = groups.Select(Cloner.Clone).ToList();
        }

        public static void DataReader_SetDTGroups(string databaseName, List<DB_Group> groups)
        {
            Readers(databaseName).DrillThroughGroups = groups.Select(Cloner.Clone).ToList();
        }

        /// <summary>The rows of an SQL protocol's query, each as the texts of its fields: the query selects one column per field that reads one.</summary>
        private static IEnumerable<List<string>> SqlRows(string databaseName, ODBCDataReadProtocol protocol)
        {
            var table = DataReader_GetSqlDataTable(databaseName, protocol);
            var reading = protocol.Fields.Select((f, i) => new { f, i }).Where(x => protocol.SqlManual == 1 || !string.IsNullOrEmpty(x.f.SqlexpB)).Select(x => x.i).ToList();
            foreach (DataRow row in table.Rows)
            {
                var values = protocol.Fields.Select(f => string.Empty).ToList();
                for (int c = 0; c < reading.Count && c < table.Columns.Count; c++)
                    values[reading[c]] = Convert.ToString(row[c], System.Globalization.CultureInfo.InvariantCulture).Trim();
                yield return values;
            }
        }
    }
}
