// Stand-in for the analytics server (see BoardServerInterface.cs): the FastTracks (SQL federator configurations)
// it keeps by name, and their run: each query's SQL read through the database's connection into its entities and cubes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardSharedStructures.FastTrack;
using ValetSharedStructures;
using BoardUtilities;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        public static List<string> GetSQLFederatorProtocols()
        {
            var user = CurrentUser;
            return Data.FastTracks.Select(f => f.Name).ToList();
        }

        public static FastTrackConfiguration LoadSQLFederator(string name)
        {
            var stored = Data.FastTracks.FirstOrDefault(f => f.Name == name);
            if (stored == null)
                throw new BoardClientException(string.Format("The FastTrack '{0}' does not exist.", name));
            return FastTrackConfiguration.FromXML(stored.Configuration.ToXML());
        }

        /// <summary>Keeps the configuration under its name (replacing one of the same name).</summary>
        public static void SaveSQLFederator(FastTrackConfiguration configuration, string databaseName, string name)
        {
            Database(databaseName);
            Data.FastTracks.RemoveAll(f => f.Name == name);
            Data.FastTracks.Add(new ServerFastTrack { Name = name, Database = databaseName, Configuration = FastTrackConfiguration.FromXML(configuration.ToXML()) });
        }

        public static void RemoveSQLFederatorProtocol(string name)
        {
            Data.FastTracks.RemoveAll(f => f.Name == name);
        }

        /// <summary>
        /// Runs a FastTrack: each query's rows (the first ones only in sample mode) load the members of its code fields
        /// (named after them, with the descriptions of the description fields of the same name) and the values of its
        /// cube fields into cubes by those entities, replacing or adding to the cells as each field says. Gives the rows read.
        /// </summary>
        public static int ExecuteFastTrack(string databaseName, string name, FastTrackConfiguration configuration)
        {
            var database = Database(databaseName);
            configuration.Validate(databaseName);
            int rows = 0;
            foreach (var query in configuration.Queries.OfType<SqlQuery>())
            {
                var table = DataReader_GetSqlDataTable(databaseName, new ODBCDataReadProtocol { ProtocolConnection = query.Connection, SqlSelect = query.SQLCommand });
                var read = table.Rows.Cast<DataRow>().Take(query.Settings.SampleMode ? query.Settings.SampleTopNr : int.MaxValue).ToList();
                rows += read.Count;
                Func<DataRow, SQLField, string> text = (row, f) => Convert.ToString(row[f.FieldName], CultureInfo.InvariantCulture).Trim();
                var codes = query.Fields.Where(f => f.FieldType == FieldType.Code).ToList();
                var data = new ValetBlendData();
                var described = new List<ValetBlendEntity>();
                foreach (var code in codes)
                {
                    var desc = query.Fields.FirstOrDefault(f => f.FieldType == FieldType.Desc && string.Equals(f.TargetName, code.TargetName, StringComparison.OrdinalIgnoreCase));
                    var entity = new ValetBlendEntity { Name = code.TargetName };
                    entity.Elements.AddRange(read.Select(r => new Element(0, text(r, code), desc == null ? text(r, code) : text(r, desc))));
                    if (query.Settings.LoadEntities)
                        data.Entities.Add(entity);
                    if (desc != null && desc.Mode == FieldMode.Replace)
                        described.Add(entity);
                }
                database.Blend(data);
                described.ForEach(database.SetDescriptions);
                foreach (var cube in query.Fields.Where(f => f.FieldType == FieldType.Cube))
                {
                    var values = new ValetBlendCube { Name = cube.TargetName };
                    values.Structure.AddRange(codes.Select(c => c.TargetName));
                    if (!cube.IsRolap)
                        values.Cells.AddRange(read.Select(r => new TypedPair<string[], double>(codes.Select(c => text(r, c)).ToArray(), Value(r, cube))));
                    database.Blend(new ValetBlendData { Replace = cube.Mode == FieldMode.Replace, Cubes = { values } });
                }
            }
            return rows;
        }

        private static double Value(DataRow row, SQLField field)
        {
            return row[field.FieldName] is DBNull ? 0 : Convert.ToDouble(row[field.FieldName], CultureInfo.InvariantCulture);
        }
    }
}
