// Stand-in for the analytics server (see BoardServerInterface.cs): the state it starts from,
// read from ServerData.xml beside the assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardSharedStructures.Security;

namespace BoardServerInterface
{
    [XmlRoot("Server")]
    public partial class ServerData
    {
        [XmlAttribute] public string IdentityProviderUrl { get; set; }
        [XmlAttribute] public double OperationTimeout { get; set; }
        [XmlElement("User")] public List<ServerUser> Users { get; set; } = new List<ServerUser>();
        [XmlElement("Database")] public List<ServerDatabase> Databases { get; set; } = new List<ServerDatabase>();
        [XmlElement("Message")] public List<ServerMessage> Messages { get; set; } = new List<ServerMessage>();
        [XmlElement("DbProfile")] public List<ServerDbProfile> DbProfiles { get; set; } = new List<ServerDbProfile>();
        [XmlElement("Task")] public List<BoardTaskInfo> Tasks { get; set; } = new List<BoardTaskInfo>();
        /// <summary>The SQL log: each statement the server ran on a connection, with its time.</summary>
        [XmlIgnore] public List<string> RolapMessages { get; set; } = new List<string>();
        [XmlElement("LogCategory")] public List<LogCategory> LogCategories { get; set; } = new List<LogCategory>();

        public static ServerData Load(string path)
        {
            ServerData data;
            using (var stream = File.OpenRead(path))
                data = (ServerData)new XmlSerializer(typeof(ServerData)).Deserialize(stream);
            foreach (var p in data.ProfileDatabases)
                data.SecurityProfiles.Find(s => s.ProfileName == p.SecurityProfile).DatabaseProfiles[p.Database] = p.DbProfile;
            return data;
        }
    }

    public partial class ServerUser
    {
        [XmlAttribute] public string Name { get; set; }
        /// <summary>BoardAuthenticationObject.ComputePasswordHash of the password.</summary>
        [XmlAttribute] public string PasswordHash { get; set; }
        [XmlAttribute] public bool IsAdministrator { get; set; }
        /// <summary>Whether the user may sign in as the Windows account of the same name.</summary>
        [XmlAttribute] public bool WindowsAccount { get; set; }
        [XmlElement("LastPassword")] public List<string> LastPasswords { get; set; } = new List<string>();
        /// <summary>The selection the administrator fixed for the user, by database.</summary>
        [XmlIgnore] public Dictionary<string, List<UserSelection>> UserSelections { get; set; } = new Dictionary<string, List<UserSelection>>();
        /// <summary>The user's sessions since the server started.</summary>
        [XmlIgnore] public UserStat Stat { get; set; }
    }


    public partial class ServerMessage
    {
        [XmlAttribute] public Guid Guid { get; set; }
        /// <summary>The user the message is for.</summary>
        [XmlAttribute] public string To { get; set; }
        [XmlAttribute] public string Source { get; set; }
        [XmlText] public string Text { get; set; }
    }

    public class LogCategory
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public bool Enabled { get; set; }
    }

    public partial class ServerDbProfile
    {
        [XmlAttribute] public string Database { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public DatabaseAccessMode AccessMode { get; set; }
        [XmlAttribute] public bool IsProfileManager { get; set; }
    }
}
