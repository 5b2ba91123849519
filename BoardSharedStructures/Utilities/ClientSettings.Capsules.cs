using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BoardSharedStructures
{
    public partial class ClientSettings
    {
        /// <summary>The favourite folder of the server's capsule tree, by host.</summary>
        public StringStringHashtable FavoriteRemoteFolders { get; set; }

        /// <summary>The favourite folder for local capsules.</summary>
        public string FavoriteLocalFolder { get; set; }

        /// <summary>The database chosen last for a new screen, by host.</summary>
        public StringStringHashtable LastDatabases { get; set; } = new StringStringHashtable();

        /// <summary>Whether a new screen is confirmed in the new screen dialog.</summary>
        public bool AskNewScreenConfirmation { get; set; } = true;

        public string GetLastDatabase(string host)
        {
            string database;
            return LastDatabases.TryGetValue(host ?? "", out database) ? database : null;
        }

        public void SetLastDatabase(string database, string host)
        {
            LastDatabases[host ?? ""] = database;
        }
    }

    /// <summary>Texts by text, kept in the settings file as Item elements.</summary>
    public class StringStringHashtable : Dictionary<string, string>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
                return;
            while (reader.NodeType == XmlNodeType.Element)
            {
                string key = reader.GetAttribute("Key");
                this[key] = reader.ReadElementContentAsString();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var pair in this)
            {
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("Key", pair.Key);
                writer.WriteString(pair.Value);
                writer.WriteEndElement();
            }
        }
    }
}
