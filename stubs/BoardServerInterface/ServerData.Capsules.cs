// Stand-in for the analytics server (see BoardServerInterface.cs): its capsule folder tree and the
// workspace customizations it keeps.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BoardServerInterface
{
    public partial class ServerData
    {
        [XmlElement("CapsuleFolder")] public ServerCapsuleFolder CapsuleRoot { get; set; } = new ServerCapsuleFolder { Name = "Capsules" };
        public string ToolboxCustomization { get; set; }
        public string ColorCustomization { get; set; }
    }

    /// <summary>A folder of the capsule tree.</summary>
    public class ServerCapsuleFolder
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlElement("CapsuleFolder")] public List<ServerCapsuleFolder> Folders { get; set; } = new List<ServerCapsuleFolder>();
        [XmlElement("Capsule")] public List<ServerCapsuleFile> Capsules { get; set; } = new List<ServerCapsuleFile>();
    }

    /// <summary>A capsule of the tree: its name (with the .cpsx extension) and its file (Capsule.ToXml).</summary>
    public class ServerCapsuleFile
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlText] public string Content { get; set; }
    }
}
