using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures.DBManagement;

namespace BoardSharedStructures
{
    /// <summary>How the versions of a new cube are made.</summary>
}

namespace BoardSharedStructures.FastTrack
{
    /// <summary>What a column of a FastTrack query loads: members (code, description), cube values, or nothing.</summary>
    public enum FieldType
    {
        Code,
        Desc,
        Cube,
        Ignore,
        Measure,
        Property,
        ExternalId
    }

    /// <summary>How a column loads: codes are added (Auto), cube values and descriptions replace or append.</summary>
    public enum FieldMode
    {
        None,
        Auto,
        Append,
        Replace,
        Included,
        Info,
        Lookup,
        Sort
    }

    /// <summary>A column of a FastTrack query: the name the SQL gives it and the entity or cube (AsName) it loads.</summary>
    [Serializable]
    public class SQLField
    {
        public string FieldName { get; set; }
        public string AsName { get; set; }
        public FieldType FieldType { get; set; }
        public bool IsRolap { get; set; }
        public FieldMode Mode { get; set; }

        /// <summary>The entity or cube the column loads: its AsName, else its own name.</summary>
        public string TargetName
        {
            get { return string.IsNullOrWhiteSpace(AsName) ? FieldName : AsName; }
        }
    }

    [Serializable]
    public class QuerySettings
    {
        /// <summary>Runs on the first SampleTopNr rows only.</summary>
        public bool SampleMode { get; set; }
        public int SampleTopNr { get; set; } = 100;
        /// <summary>Entities are created and their members added; otherwise the codes must exist.</summary>
        public bool LoadEntities { get; set; } = true;
        public bool CreateHierarchies { get; set; }
        public double MaxItemNrMultiplier { get; set; } = 1;
        public double SparsityUpperLimit { get; set; } = 0.5;
        public CubeVersionsCreationMode AggregatedVersions { get; set; }
        public bool ScanForSparsity { get; set; }
    }

    [Serializable]
    [XmlInclude(typeof(SqlQuery))]
    public abstract class Query
    {
        public string QueryTitle { get; set; }
        public bool IsSelected { get; set; }
        public ProtocolConnection Connection { get; set; }
        public QuerySettings Settings { get; set; } = new QuerySettings();

        /// <summary>Whether the user has given the query anything (so removing it asks first).</summary>
        public abstract bool IsSet();
    }

    /// <summary>A FastTrack query: an SQL statement on a connection and what each of its columns loads.</summary>
    [Serializable]
    public class SqlQuery : Query
    {
        public string SQLCommand { get; set; }
        public List<SQLField> Fields { get; set; } = new List<SQLField>();

        public override bool IsSet()
        {
            return !string.IsNullOrWhiteSpace(SQLCommand) || Fields.Count > 0;
        }

        /// <summary>A field per column of a result: numbers (not integers) load a cube, the others are codes.</summary>
        public static List<SQLField> ParseDataTable(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(c =>
            {
                bool cube = c.DataType == typeof(decimal) || c.DataType == typeof(double) || c.DataType == typeof(float);
                return new SQLField { FieldName = c.ColumnName, AsName = string.Empty, FieldType = cube ? FieldType.Cube : FieldType.Code, Mode = cube ? FieldMode.Replace : FieldMode.Auto };
            }).ToList();
        }
    }

    /// <summary>A FastTrack: queries that load a database's entities and cubes from SQL.</summary>
    [Serializable]
    public class FastTrackConfiguration
    {
        public List<Query> Queries { get; set; } = new List<Query>();

        /// <summary>The time entities of the database the queries load.</summary>
        public DBManager_TimeProperties DbTime { get; set; }

        public string ToXML()
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(FastTrackConfiguration)).Serialize(writer, this);
            return writer.ToString();
        }

        public static FastTrackConfiguration FromXML(string xml)
        {
            return (FastTrackConfiguration)new XmlSerializer(typeof(FastTrackConfiguration)).Deserialize(new StringReader(xml));
        }

        /// <summary>Throws at the first query that cannot run: no connection or statement, no code field, a description named after no code.</summary>
        public void Validate(string databaseName)
        {
            if (string.IsNullOrEmpty(databaseName))
                throw new SqlFederatorValidationException("No database is selected.");
            foreach (var query in Queries.OfType<SqlQuery>())
            {
                if (query.Connection == null)
                    throw new SqlFederatorValidationException(string.Format("The query '{0}' has no connection.", query.QueryTitle));
                if (string.IsNullOrWhiteSpace(query.SQLCommand))
                    throw new SqlFederatorValidationException(string.Format("The query '{0}' has no SQL statement.", query.QueryTitle));
                var codes = query.Fields.Where(f => f.FieldType == FieldType.Code).Select(f => f.TargetName).ToList();
                if (codes.Count == 0)
                    throw new SqlFederatorValidationException(string.Format("The query '{0}' has no code field.", query.QueryTitle));
                var desc = query.Fields.FirstOrDefault(f => f.FieldType == FieldType.Desc && !codes.Contains(f.TargetName, StringComparer.OrdinalIgnoreCase));
                if (desc != null)
                    throw new SqlFederatorValidationException(string.Format("The description '{0}' of the query '{1}' is named after no code field.", desc.FieldName, query.QueryTitle));
            }
        }
    }

    public class SqlFederatorValidationException : Exception
    {
        public SqlFederatorValidationException(string message) : base(message)
        {
        }
    }
}
