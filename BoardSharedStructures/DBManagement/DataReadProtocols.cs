using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures.DBManagement;
using BoardSharedStructures.Grouping;

namespace BoardSharedStructures
{
    /// <summary>
    /// What a data reader field loads: an entity's codes (or a period's dates), an entity's descriptions, a cube's
    /// values, or a constant. Each reader names them its own way; the other names are the same members.
    /// </summary>
    public enum DBManagerDataReaderFieldTypeEnum
    {
        None,
        Code,
        ENTITY = Code,
        Entity = Code,
        Key = Code,
        xAttribute = Code,
        Description,
        SUBCUBE_NAME = Description,
        EntityDescription = Description,
        DescriptionAlone = Description,
        Measure = Description,
        Date,
        DYNAMIC_ENTITY = Date,
        Time = Date,
        xDBItem = Date,
        Master = Date,
        CoefApplier = Date,
        Cube,
        CUBE = Cube,
        HyperCube = Cube,
        HypercubeDescription = Cube,
        MDBAscii = Cube,
        ConstantChar,
        Custom,
        MoreOpt
    }

    /// <summary>How a field's values are loaded: not at all, adding new elements (or adding to the cells), or replacing.</summary>
    public enum DBManagerReadTypeEnum
    {
        None,
        DEFAULT = None,
        @default = None,
        Normal = None,
        Code = None,
        Append,
        to = Append,
        Replace,
        from = Replace
    }

    public enum DataReadProtocolType
    {
        Ascii,
        SqlServer,
        DrillThrough,
        DataMart
    }

    public enum CSVDelimiter
    {
        COMMA,
        SEMICOLON,
        Tab,
        PIPE,
        SPACE
    }

    public static class DataReaderEnumExtensions
    {
        private static readonly Dictionary<DBManagerDataReaderFieldTypeEnum, string> FieldTypeNames = new Dictionary<DBManagerDataReaderFieldTypeEnum, string>
        {
            { DBManagerDataReaderFieldTypeEnum.None, "None" }, { DBManagerDataReaderFieldTypeEnum.Code, "Code" },
            { DBManagerDataReaderFieldTypeEnum.Description, "Description" }, { DBManagerDataReaderFieldTypeEnum.Date, "Date" },
            { DBManagerDataReaderFieldTypeEnum.Cube, "Cube" }, { DBManagerDataReaderFieldTypeEnum.ConstantChar, "Constant" },
            { DBManagerDataReaderFieldTypeEnum.Custom, "Custom" }, { DBManagerDataReaderFieldTypeEnum.MoreOpt, "More options" }
        };

        /// <summary>The type's name (its members have several names, so ToString may give any of them).</summary>
        public static string GetDescription(this DBManagerDataReaderFieldTypeEnum type)
        {
            return FieldTypeNames[type];
        }

        private static readonly char[] Chars = { ',', ';', '\t', '|', ' ' };

        public static char ToChar(this CSVDelimiter delimiter)
        {
            return Chars[(int)delimiter];
        }

        /// <summary>The delimiter whose character starts the text; a comma when none does.</summary>
        public static CSVDelimiter ToCSVDelimiter(this string text)
        {
            int i = string.IsNullOrEmpty(text) ? -1 : Array.IndexOf(Chars, text[0]);
            return i < 0 ? CSVDelimiter.COMMA : (CSVDelimiter)i;
        }
    }

    /// <summary>A formula of a reader's ETL sheet: the cell it sits in (1-based) and its text without the leading '='.</summary>
    [Serializable]
    public class ETLFormula
    {
        [XmlAttribute] public int Row { get; set; }
        [XmlAttribute] public int Col { get; set; }
        [XmlAttribute] public string Formula { get; set; }
    }

    /// <summary>A file on the server.</summary>
    [Serializable]
    public class BoardFile
    {
        [XmlAttribute] public string FileName { get; set; }

        public override string ToString()
        {
            return FileName;
        }
    }

    /// <summary>A file a text reader reads.</summary>
    [Serializable]
    public class DataReaderFile : BoardFile
    {
        public DataReaderFile() { }

        public DataReaderFile(string fileName)
        {
            FileName = fileName;
        }
    }

    /// <summary>A field of a protocol: where it is read from (Start and Width: characters of a line, or the column of a CSV row) and what it loads.</summary>
    [Serializable]
    public class DataReadField
    {
        [XmlAttribute] public DBManagerDataReaderFieldTypeEnum Type { get; set; }
        [XmlAttribute] public short Start { get; set; }
        [XmlAttribute] public short Width { get; set; }
        [XmlAttribute] public DBManagerReadTypeEnum Mode { get; set; }
        [XmlAttribute] public int EntityIdx { get; set; }
        [XmlAttribute] public int HyperCubeIdx { get; set; }
        /// <summary>A loaded value is divided by it; 0 or 1 leave it as read.</summary>
        [XmlAttribute] public double DivideBy { get; set; }
        [XmlAttribute] public byte FlagSum { get; set; }
    }

    [Serializable]
    public class AsciiDataReadField : DataReadField { }

    /// <summary>A data reader: how rows read from a source load a database's entities and cubes.</summary>
    [Serializable]
    [XmlInclude(typeof(AsciiDataReadProtocol)), XmlInclude(typeof(ODBCDataReadProtocol)), XmlInclude(typeof(DrillThroughDataReadProtocol)), XmlInclude(typeof(ROLAPDataReadProtocol))]
    public abstract class DataReadProtocol : IIdxItem
    {
        [XmlAttribute] public int Idx { get; set; }
        [XmlAttribute] public string Title { get; set; }
        [XmlAttribute] public bool HasETLFormulas { get; set; }
        [XmlElement("ETLFormula")] public List<ETLFormula> ETLFormulas { get; set; } = new List<ETLFormula>();

        /// <summary>The protocol's fields in reading order.</summary>
        [XmlIgnore] public abstract IEnumerable<DataReadField> ReadFields { get; }

        public override string ToString()
        {
            return Title;
        }
    }

    /// <summary>
    /// A text reader: fixed-width or CSV lines of files (the files at Path matching Pattern) or of a URL. The SAP
    /// reader (TheobaldConnector) and the connector reader (BoardConnectorQueryName) keep their protocols in this form too.
    /// </summary>
    [Serializable]
    public class AsciiDataReadProtocol : DataReadProtocol
    {
        /// <summary>The file entry that stands for every file of the reader.</summary>
        public const string READALLFILES = "<All files>";

        [XmlAttribute] public string Path { get; set; }
        [XmlAttribute] public string Pattern { get; set; }
        [XmlAttribute] public string URL { get; set; }
        [XmlAttribute] public bool HTTPMode { get; set; }
        [XmlAttribute] public bool CSVMode { get; set; }
        [XmlAttribute] public string CSVDelimiter { get; set; } = ",";
        [XmlAttribute] public bool CSVFirstRowAsHeader { get; set; }
        [XmlAttribute] public string Encoding { get; set; }
        /// <summary>The entity whose elements (AcrossElementIdx) a cube field holds one value each of, side by side.</summary>
        [XmlAttribute] public int AcrossEntityIdx { get; set; }
        private int[] _acrossElementIdx = new int[1];
        [XmlElement("AcrossElement")] public int[] AcrossElementIdx { get { return _acrossElementIdx; } set { _acrossElementIdx = value ?? new int[1]; } }
        [XmlElement("File")] public List<DataReaderFile> Files { get; set; } = new List<DataReaderFile>();
        [XmlElement("Field")] public List<AsciiDataReadField> Fields { get; set; } = new List<AsciiDataReadField>();
        [XmlAttribute] public bool TheobaldConnector { get; set; }
        [XmlAttribute] public string TheobaldConnectionName { get; set; }
        [XmlAttribute] public string TheobaldQuery { get; set; }
        [XmlAttribute] public string BoardConnectorQueryName { get; set; }

        [XmlIgnore] public bool IsConnector { get { return !string.IsNullOrEmpty(BoardConnectorQueryName); } }

        public override IEnumerable<DataReadField> ReadFields { get { return Fields; } }
    }

    /// <summary>The protocols of a database and how each list of them is grouped.</summary>
    public class DataReadProtocols
    {
        public List<AsciiDataReadProtocol> AsciiProtocols { get; set; } = new List<AsciiDataReadProtocol>();
        public List<AsciiDataReadProtocol> SAPProtocols { get; set; } = new List<AsciiDataReadProtocol>();
        public List<AsciiDataReadProtocol> ConnectorProtocols { get; set; } = new List<AsciiDataReadProtocol>();
        public List<ODBCDataReadProtocol> ODBCProtocols { get; set; } = new List<ODBCDataReadProtocol>();
        public List<DrillThroughDataReadProtocol> DrillThroughProtocols { get; set; } = new List<DrillThroughDataReadProtocol>();
        public List<DB_Group> AsciiGroups { get; set; } = new List<DB_Group>();
        public List<DB_Group> SAPGroups { get; set; } = new List<DB_Group>();
        public List<DB_Group> ConnectorGroups { get; set; } = new List<DB_Group>();
        public List<DB_Group> ODBCGroups { get; set; } = new List<DB_Group>();
        public List<DB_Group> DrillThroughGroups { get; set; } = new List<DB_Group>();

        public IEnumerable<AsciiDataReadProtocol> SortedAsciiProtocols { get { return AsciiProtocols.OrderBy(p => p.Title); } }
        public IEnumerable<ODBCDataReadProtocol> SortedODBCProtocols { get { return ODBCProtocols.OrderBy(p => p.Title); } }
        public IEnumerable<AsciiDataReadProtocol> SortedSAPProtocols { get { return SAPProtocols.OrderBy(p => p.Title); } }
        public IEnumerable<AsciiDataReadProtocol> SortedConnectorProtocols { get { return ConnectorProtocols.OrderBy(p => p.Title); } }
    }

    /// <summary>What a protocol run did: the rows it loaded and those it could not.</summary>
    public class DataReaderRunResponse
    {
        public int RowsRead { get; set; }
        public int RowsRejected { get; set; }
    }

    /// <summary>A field the server proposes for a file's column (a CSV header naming an entity or a cube).</summary>
    public class PreconfiguredField
    {
        public int Idx { get; set; }
        public DBManagerDataReaderFieldTypeEnum FieldType { get; set; }
        public int Start { get; set; }
        public int Width { get; set; }
    }

    /// <summary>A line of a fixed-width file.</summary>
    public class ParseFileResponse
    {
        public string RowText { get; set; }
        public List<PreconfiguredField> PreconfiguredFields { get; set; } = new List<PreconfiguredField>();
    }

    /// <summary>Rows of a CSV file, as a table whose columns are the file's columns.</summary>
    public class CSVParseFileResponse
    {
        public System.Data.DataTable DataTable { get; set; }
        public char Delimiter { get; set; }
        public bool HasHeaders { get; set; }
        public List<PreconfiguredField> PreconfiguredFields { get; set; } = new List<PreconfiguredField>();
    }
}
