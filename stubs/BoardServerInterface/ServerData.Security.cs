// Stand-in for the analytics server (see BoardServerInterface.cs): its security state.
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
        /// <summary>The database profile of a security profile's users on a database (BoardSecurityProfile.DatabaseProfiles, which XML does not carry), given to the security profiles at start.</summary>
        [XmlElement("ProfileDatabase")] public List<ServerProfileDatabase> ProfileDatabases { get; set; } = new List<ServerProfileDatabase>();
    }

    public class ServerProfileDatabase
    {
        [XmlAttribute] public string SecurityProfile { get; set; }
        [XmlAttribute] public string Database { get; set; }
        [XmlAttribute] public string DbProfile { get; set; }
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
}
