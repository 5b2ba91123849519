// Stand-in for the analytics server (see BoardServerInterface.cs): what the DB Manager's tabs keep beside
// the databases (backups, logs).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace BoardServerInterface
{
    public partial class ServerData
    {
        /// <summary>The copies of databases the server can restore.</summary>
        [XmlElement("Backup")] public List<ServerDatabase> Backups { get; set; } = new List<ServerDatabase>();
    }

    public partial class ServerDatabase
    {
        [XmlElement("LogLine")] public List<ServerLogLine> Log { get; set; } = new List<ServerLogLine>();

        /// <summary>Adds a line to a section of the database's log ("Log", "Errors" or "Federator").</summary>
        public void WriteLog(string section, string text)
        {
            Log.Add(new ServerLogLine { Section = section, Time = System.DateTime.Now, Text = text });
        }

        /// <summary>A deep copy, through the data file's form.</summary>
        public ServerDatabase Copy()
        {
            var serializer = new XmlSerializer(typeof(ServerDatabase));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, this);
                stream.Position = 0;
                return (ServerDatabase)serializer.Deserialize(stream);
            }
        }
    }

    public class ServerLogLine
    {
        [XmlAttribute] public string Section { get; set; }
        [XmlAttribute] public System.DateTime Time { get; set; }
        [XmlText] public string Text { get; set; }
    }
}
