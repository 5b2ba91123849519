using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BoardSharedStructures
{
    /// <summary>A named connection to a relational database that SQL readers read through.</summary>
    [Serializable]
    public class ProtocolConnection
    {
        [XmlAttribute] public string ConName { get; set; }
        [XmlAttribute] public string ConConnectionString { get; set; }
        [XmlAttribute] public string ConUserName { get; set; }
        [XmlAttribute] public string ConPassword { get; set; }
        /// <summary>Seconds a statement may take.</summary>
        [XmlAttribute] public int ConTimeOut { get; set; }
        [XmlAttribute] public byte ConRDBMStype { get; set; }
        [XmlAttribute] public bool ConPromptComplete { get; set; }
        [XmlAttribute] public bool ConDisableCounting { get; set; }
        [XmlAttribute] public bool ConDisableSampling { get; set; }
        [XmlAttribute] public bool UseTransactionalPager { get; set; }

        [XmlIgnore]
        public BoardUtilities.RDBMSType ConRDBMSEnum
        {
            get { return (BoardUtilities.RDBMSType)ConRDBMStype; }
            set { ConRDBMStype = (byte)value; }
        }

        public override string ToString()
        {
            return ConName;
        }
    }

    /// <summary>A join of two tables of an SQL reader, on a field of each.</summary>
    [Serializable]
    public class SqlJoin
    {
        [XmlAttribute] public string LLib { get; set; }
        [XmlAttribute] public string LTable { get; set; }
        [XmlAttribute] public string LField { get; set; }
        [XmlAttribute] public string RLib { get; set; }
        [XmlAttribute] public string RTable { get; set; }
        [XmlAttribute] public string RField { get; set; }
        /// <summary>0: inner join, 1: left outer join, 2: right outer join.</summary>
        [XmlAttribute] public byte Join { get; set; }

        [XmlIgnore] public TableHeader LeftTableHeader { get { return new TableHeader(LLib, LTable); } }

        [XmlIgnore] public TableHeader RightTableHeader { get { return new TableHeader(RLib, RTable); } }
    }

    /// <summary>A connection and the tables it reaches.</summary>
    public class DataReadSqlTablesResponse
    {
        public ProtocolConnection Connection { get; set; }
        public List<string> Tables { get; set; } = new List<string>();
    }

    /// <summary>A table of an SQL reader, by its library (schema) and name.</summary>
    public class TableHeader
    {
        public TableHeader(string lib, string name)
        {
            Lib = lib ?? string.Empty;
            Name = name ?? string.Empty;
        }

        public string Lib { get; private set; }

        public string Name { get; private set; }

        /// <summary>A header equals another with the same library and name, and the text "lib.name" (or "name" without a library).</summary>
        public override bool Equals(object obj)
        {
            return obj != null && ToString() == obj.ToString() && (obj is TableHeader || obj is string);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return Lib.Length == 0 ? Name : Lib + "." + Name;
        }
    }

    /// <summary>The columns a data-mart or drill-through reader adds besides the entities and cubes.</summary>
    public enum DBManagerRolapMoreOpt
    {
        [System.ComponentModel.Description("None")] None,
        [System.ComponentModel.Description("Date created")] DateCreated,
        [System.ComponentModel.Description("Date modified")] DateModified,
        [System.ComponentModel.Description("User ID")] UserId,
        [System.ComponentModel.Description("Drill-through")] DrillThrough
    }
}

namespace BoardSharedStructures
{
    [Serializable]
    public class ODBCDataReadField : DataReadField
    {
        [XmlAttribute] public string SqlLib { get; set; }
        [XmlAttribute] public string Sqltable { get; set; }
        [XmlAttribute] public string Sqlfield { get; set; }
        /// <summary>The expression the query selects for the field.</summary>
        [XmlAttribute] public string SqlexpB { get; set; }
        [XmlAttribute] public int RdbTblLeft { get; set; }
        [XmlAttribute] public int RdbTblTop { get; set; }
    }

    [Serializable]
    public class ROLAPDataReadField : ODBCDataReadField
    {
        [XmlAttribute] public byte MoreOpt { get; set; }
        [XmlAttribute] public byte FlagNoWhere { get; set; }
    }

    /// <summary>An SQL reader: the rows a query returns over a connection, built from tables, joins and fields or written by hand.</summary>
    [Serializable]
    public class ODBCDataReadProtocol : DataReadProtocol
    {
        [XmlAttribute] public string ConName { get; set; }
        public ProtocolConnection ProtocolConnection { get; set; }
        [XmlElement("Field")] public List<ODBCDataReadField> Fields { get; set; } = new List<ODBCDataReadField>();
        [XmlElement("Join")] public List<SqlJoin> SqlJoin { get; set; } = new List<SqlJoin>();
        [XmlAttribute] public byte SqlJoinMode { get; set; }
        [XmlAttribute] public string SqlWhere { get; set; } = string.Empty;
        /// <summary>1 when SqlSelect was written by hand, 0 when it is built from the fields.</summary>
        [XmlAttribute] public byte SqlManual { get; set; }
        [XmlAttribute] public string SqlSelect { get; set; } = string.Empty;
        [XmlAttribute] public byte SqlCastMode { get; set; }
        [XmlAttribute] public string SqlDateFormat { get; set; } = string.Empty;
        [XmlAttribute] public string TablesFilter { get; set; } = string.Empty;

        public override IEnumerable<DataReadField> ReadFields { get { return Fields; } }
    }

    /// <summary>An SQL reader that a cube's drill-through runs.</summary>
    [Serializable]
    public class DrillThroughDataReadProtocol : ODBCDataReadProtocol { }

    /// <summary>The SQL table a cube version keeps its data in (a relational data mart).</summary>
    [Serializable]
    public class ROLAPDataReadProtocol : ODBCDataReadProtocol { }
}

namespace BoardSharedStructures.FastTrack
{
    /// <summary>A field an SQL query is built from: the table column it reads and the expression selected for it.</summary>
    public interface IQueryBuilderField
    {
        DBManagerDataReaderFieldTypeEnum Type { get; }
        string SqlLib { get; }
        string SqlTable { get; }
        string SqlField { get; }
        string SqlExpB { get; }
        int SqlType { get; }
        int SqlSize { get; }
        bool FlagSum { get; }
    }
}
