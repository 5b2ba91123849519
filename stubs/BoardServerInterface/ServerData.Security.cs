// Stand-in for the analytics server (see BoardServerInterface.cs): its security state and capsule folders.
using System.Collections.Generic;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using BoardUtilities;

namespace BoardServerInterface
{
    public partial class ServerData
    {
        [XmlElement("SecurityProfile")] public List<BoardSecurityProfile> SecurityProfiles { get; set; } = new List<BoardSecurityProfile>();
        [XmlElement("FolderProfile")] public List<FolderProfile> FolderProfiles { get; set; } = new List<FolderProfile>();
        /// <summary>Whether the folder profiles apply to the capsule folders.</summary>
        [XmlAttribute] public bool FolderProfileSecurity { get; set; }
        /// <summary>The root of the capsule folders.</summary>
        [XmlElement("CapsuleFolder")] public ServerFolder Capsules { get; set; } = new ServerFolder();
    }

    public partial class ServerUser
    {
        /// <summary>The name of the user's security profile.</summary>
        [XmlAttribute] public string Profile { get; set; }
        /// <summary>Whether this is a Windows group rather than a user.</summary>
        [XmlAttribute] public bool Group { get; set; }
        [XmlAttribute] public string WindowsGroup { get; set; }
        [XmlAttribute] public bool ForceOnNextLogin { get; set; }
    }

    public partial class ServerDbProfile
    {
        [XmlIgnore] public GenericSerializableHashtable<string, CubeAccessMode> CubesProfiles { get; set; }
        [XmlIgnore] public List<UserSelection> UserSelection { get; set; }
    }

    public class ServerFolder
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlElement("Folder")] public List<ServerFolder> Folders { get; set; } = new List<ServerFolder>();
        /// <summary>The capsules' file names.</summary>
        [XmlElement("Capsule")] public List<string> Capsules { get; set; } = new List<string>();
    }
}
