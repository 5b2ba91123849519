// Stand-in for the analytics server (see BoardServerInterface.cs): the data readers of a database
// (protocols, their groups, SQL connections) and the DB Manager locks.
using System.Collections.Generic;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;

namespace BoardServerInterface
{
    public partial class ServerData
    {
        [XmlElement("DataReaders")] public List<ServerDataReaders> DataReaders { get; set; } = new List<ServerDataReaders>();

        /// <summary>The databases being managed, by database, with the user who manages each.</summary>
        [XmlIgnore] public Dictionary<string, string> DbManagerLocks { get; } = new Dictionary<string, string>();
    }

    public partial class ServerDataReaders
    {
        [XmlAttribute] public string Database { get; set; }
        [XmlElement("Protocol")] public List<DataReadProtocol> Protocols { get; set; } = new List<DataReadProtocol>();
        [XmlElement("Connection")] public List<ProtocolConnection> Connections { get; set; } = new List<ProtocolConnection>();
        [XmlElement("AsciiGroup")] public List<DB_Group> AsciiGroups { get; set; } = new List<DB_Group>();
        [XmlElement("SAPGroup")] public List<DB_Group> SAPGroups { get; set; } = new List<DB_Group>();
        [XmlElement("ConnectorGroup")] public List<DB_Group> ConnectorGroups { get; set; } = new List<DB_Group>();
        [XmlElement("ODBCGroup")] public List<DB_Group> ODBCGroups { get; set; } = new List<DB_Group>();
        [XmlElement("DrillThroughGroup")] public List<DB_Group> DrillThroughGroups { get; set; } = new List<DB_Group>();
    }
}
