// Stand-in for the analytics server (see BoardServerInterface.cs): the database federator, which reads a cube of
// an external source (here a table of an SQL connection: its text columns are the dimensions, its numeric columns
// the measures) into the database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;
using BoardDBConnection;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>The database's federator (a procedure as the client stores it); empty when it has none.</summary>
        public static string LoadDatabaseFederator(string databaseName)
        {
            return Database(databaseName).Federator ?? string.Empty;
        }

        public static void SaveDatabaseFederator(string databaseName, string federator)
        {
            Database(databaseName).Federator = federator;
        }

        private static DataTable ReadTable(string databaseName, string connectionName, string table, bool schemaOnly)
        {
            var name = table.Split(new[] { '.' }, 2);
            var protocol = new ODBCDataReadProtocol { ProtocolConnection = new ProtocolConnection { ConName = connectionName } };
            protocol.SqlSelect = "SELECT * FROM " + (name.Length == 2 ? RDBMS.CreateStatement(name[0], name[1], RDBMSType.POSTGRESQL) : RDBMS.Quote(table, RDBMSType.POSTGRESQL)) + (schemaOnly ? " LIMIT 0" : "");
            return DataReader_GetSqlDataTable(databaseName, protocol);
        }

        private static bool IsMeasure(DataColumn column)
        {
            return column.DataType == typeof(decimal) || column.DataType == typeof(double) || column.DataType == typeof(float) || column.DataType == typeof(int) || column.DataType == typeof(long) || column.DataType == typeof(short);
        }

        /// <summary>The dimensions of the cube, each with its hierarchies: a dimension (with a single hierarchy) per text column.</summary>
        public static Dictionary<string, List<string>> DataReader_GetMdxDimensions(string databaseName, string connectionName, string cubeName)
        {
            return ReadTable(databaseName, connectionName, cubeName, true).Columns.Cast<DataColumn>().Where(c => !IsMeasure(c)).ToDictionary(c => c.ColumnName, c => new List<string> { c.ColumnName });
        }

        /// <summary>
        /// Reads the cube: each dimension included into the entity of its name (made when missing), each measure (every
        /// numeric column, and the forced measures) into the cube of its name, made when missing and stored by the
        /// forced base entities (by every included dimension when none is forced). The cubes are filled again.
        /// </summary>
        public static string RunFederator(string databaseName, string connectionName, string cubeName, List<string> included, List<string> forcedBaseEntities, List<string> forcedMeasures)
        {
            var database = Database(databaseName);
            try
            {
                var table = ReadTable(databaseName, connectionName, cubeName, false);
                var dimensions = table.Columns.Cast<DataColumn>().Where(c => included.Contains(c.ColumnName, StringComparer.OrdinalIgnoreCase)).ToList();
                var measures = table.Columns.Cast<DataColumn>().Where(c => IsMeasure(c) || forcedMeasures.Contains(c.ColumnName, StringComparer.OrdinalIgnoreCase)).Except(dimensions).ToList();
                var entities = dimensions.Select(d => database.EntityNamedOrNew(d.ColumnName)).ToList();
                var baseNames = forcedBaseEntities.Where(f => !string.IsNullOrEmpty(f)).ToList();
                var structure = baseNames.Count == 0 ? entities : entities.Where(e => baseNames.Contains(e.Name, StringComparer.OrdinalIgnoreCase)).ToList();
                int loaded = 0;
                foreach (var measure in measures)
                {
                    var cube = database.Cubes.FirstOrDefault(c => string.Equals(c.Name, measure.ColumnName, StringComparison.OrdinalIgnoreCase));
                    if (cube == null)
                        database.Cubes.Add(cube = new ServerCube { Idx = database.Cubes.Select(c => c.Idx).DefaultIfEmpty().Max() + 1, Name = measure.ColumnName, Description = measure.ColumnName, Structure = string.Join(" ", structure.Select(e => e.Idx)) });
                    var order = cube.StructureList.Select(idx => entities.FindIndex(e => e.Idx == idx)).ToList();
                    if (order.Contains(-1))
                    {
                        database.WriteLog("Federator", string.Format("The cube {0} is stored by entities the source has not.", cube.Description));
                        continue;
                    }
                    var cells = new Dictionary<string, double>();
                    foreach (DataRow row in table.Rows)
                    {
                        var key = string.Join(" ", order.Select(i => database.MemberOf(entities[i].Idx, Convert.ToString(row[dimensions[i]], CultureInfo.InvariantCulture))));
                        double value;
                        cells.TryGetValue(key, out value);
                        cells[key] = value + (row.IsNull(measure) ? 0 : Convert.ToDouble(row[measure], CultureInfo.InvariantCulture));
                    }
                    cube.Cells = cells.Select(c => new ServerCell { Key = c.Key, Value = c.Value }).ToList();
                    loaded += cells.Count;
                }
                var report = string.Format("{0}: {1} rows read, {2} cells loaded into {3}.", cubeName, table.Rows.Count, loaded, string.Join(", ", measures.Select(m => m.ColumnName)));
                database.WriteLog("Federator", report);
                DataDictionaryChanged?.Invoke(databaseName);
                return report;
            }
            catch (Exception e)
            {
                database.WriteLog("Federator", cubeName + ": " + e.Message);
                throw;
            }
        }
    }

    public partial class ServerDatabase
    {
        /// <summary>The federator the client stores (a serialized procedure).</summary>
        [XmlElement("Federator")] public string Federator { get; set; }

        public ServerEntity EntityNamedOrNew(string name)
        {
            var entity = Entities.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
            if (entity == null)
                Entities.Add(entity = new ServerEntity { Idx = Math.Max(11, Entities.Select(e => e.Idx).DefaultIfEmpty().Max() + 1), Name = name, Description = name });
            return entity;
        }

        /// <summary>The index of the member of that code, added when missing.</summary>
        public int MemberOf(int entityIdx, string code)
        {
            var element = Elements.FirstOrDefault(e => e.Entity == entityIdx && e.Code == code);
            if (element == null)
                Elements.Add(element = new ServerElement { Entity = entityIdx, Idx = Elements.Where(e => e.Entity == entityIdx).Select(e => e.Idx).DefaultIfEmpty().Max() + 1, Code = code, Description = code });
            return element.Idx;
        }
    }
}
