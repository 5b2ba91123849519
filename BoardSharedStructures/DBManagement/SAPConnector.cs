using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BoardApiContract
{
    /// <summary>The kinds of SAP extraction the SAP connector service offers.</summary>
    public enum ExtractionType
    {
        None,
        Table,
        BAPI,
        Query,
        BWCube,
        OHS,
        Hierarchy,
        DeltaQ,
        Report,
        TableJoin
    }
}

namespace BoardSharedStructures
{
    using BoardApiContract;

    /// <summary>A SAP connector service an SAP data reader reads through, by its address.</summary>
    [Serializable]
    public class TheobaldConnection
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string URL { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>An extraction the SAP connector service offers.</summary>
    [Serializable]
    public class SAPRepositoryQuery
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public ExtractionType Type { get; set; }
        [XmlAttribute] public string Created { get; set; }
        [XmlAttribute] public string LastChange { get; set; }
        [XmlAttribute] public string LastRun { get; set; }
    }

    public class SAPRepositoryMetadata
    {
        public List<SAPRepositoryQuery> RepositoryMetadataList { get; set; } = new List<SAPRepositoryQuery>();
    }

    /// <summary>A column of an extraction.</summary>
    [Serializable]
    public class SerializableExtractionMetadata
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Description { get; set; }
        [XmlAttribute] public string DotNetType { get; set; }
        [XmlAttribute] public string AbapType { get; set; }
        [XmlAttribute] public int CharLength { get; set; }
    }

    /// <summary>The columns of an extraction, and the address its rows are read from (as CSV).</summary>
    public class SAPQueryMetaData
    {
        public List<SerializableExtractionMetadata> ExtractionMetadataList { get; set; } = new List<SerializableExtractionMetadata>();
        public string BaseURL { get; set; }
    }
}
