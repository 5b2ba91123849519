// Stand-in for the analytics server (see BoardServerInterface.cs): the sources the Valet wizard reads
// on the server (its files and connector extractions), each kept as delimited text.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BoardServerInterface
{
    public partial class ServerData
    {
        /// <summary>The files of the server's Valet folder.</summary>
        [XmlElement("ValetFile")] public List<ServerTextFile> ValetFiles { get; set; } = new List<ServerTextFile>();
        [XmlElement("ConnectorQuery")] public List<ServerConnectorQuery> ConnectorQueries { get; set; } = new List<ServerConnectorQuery>();
    }

    public class ServerTextFile
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlText] public string Text { get; set; }
    }

    /// <summary>A connector extraction of a database, with the rows its web source returned.</summary>
    public class ServerConnectorQuery
    {
        [XmlAttribute] public string Database { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Adapter { get; set; }
        [XmlAttribute] public string Statement { get; set; }
        [XmlText] public string Result { get; set; }
    }
}
