// Stand-in for the analytics server (see BoardServerInterface.cs): the FastTracks and the Extract Manager's
// connectors it keeps, the tables of the web sources it cannot reach, and the descriptions a FastTrack gives members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardSharedStructures.FastTrack;
using ValetSharedStructures;

namespace BoardServerInterface
{
    public partial class ServerData
    {
        [XmlElement("FastTrack")] public List<ServerFastTrack> FastTracks { get; set; } = new List<ServerFastTrack>();
        [XmlElement("BoardConnector")] public List<ServerBoardConnector> BoardConnectors { get; set; } = new List<ServerBoardConnector>();
        [XmlElement("WebSource")] public List<ServerWebSource> WebSources { get; set; } = new List<ServerWebSource>();
    }

    /// <summary>The Extract Manager's connections and queries of a database.</summary>
    public class ServerBoardConnector
    {
        [XmlAttribute] public string Database { get; set; }
        [XmlElement("Connection")] public List<BoardConnectorConnection> Connections { get; set; } = new List<BoardConnectorConnection>();
        [XmlElement("Query")] public List<BoardConnectorQuery> Queries { get; set; } = new List<BoardConnectorQuery>();
    }

    /// <summary>A table of a web source the server cannot reach (Google BigQuery: of a dataset), as delimited text.</summary>
    public class ServerWebSource
    {
        [XmlAttribute] public BoardConnectorExtractionType Adapter { get; set; }
        [XmlAttribute] public string Dataset { get; set; }
        [XmlAttribute] public string Table { get; set; }
        [XmlText] public string Text { get; set; }
    }

    public class ServerFastTrack
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Database { get; set; }
        public FastTrackConfiguration Configuration { get; set; }
    }

    public partial class ServerDatabase
    {
        /// <summary>Gives the members of the entity of that name the descriptions the source has for their codes.</summary>
        public void SetDescriptions(ValetBlendEntity source)
        {
            var entity = Entities.First(e => string.Equals(e.Name, source.Name, StringComparison.OrdinalIgnoreCase));
            var descriptions = source.Elements.GroupBy(e => e.Code).ToDictionary(g => g.Key, g => g.Last().Description);
            string description;
            foreach (var element in Elements.Where(e => e.Entity == entity.Idx))
                if (descriptions.TryGetValue(element.Code, out description))
                    element.Description = description;
        }
    }
}
