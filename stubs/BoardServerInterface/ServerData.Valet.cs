// Stand-in for the analytics server (see BoardServerInterface.cs): the sources the Valet wizard reads
// on the server (its files), each kept as delimited text.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BoardServerInterface
{
    public partial class ServerData
    {
        /// <summary>The files of the server's Valet folder.</summary>
        [XmlElement("ValetFile")] public List<ServerTextFile> ValetFiles { get; set; } = new List<ServerTextFile>();
    }

    public class ServerTextFile
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlText] public string Text { get; set; }
    }
}
