using System;

namespace BoardSharedStructures.Security
{
    public enum DatabaseAccessMode
    {
        ReadOnly,
        ReadAndWrite,
        ReadWrite = ReadAndWrite,
        Editable = ReadAndWrite,
        FullAccess,
        ProfileBased,
        Administration,
        FenvatroBuilder
    }

    /// <summary>What the connected user may do on one database.</summary>
    [Serializable]
    public class DbSecuritySettings
    {
        public DatabaseAccessMode DbAccessMode { get; set; }

        public bool IsProfileManager { get; set; }

        /// <summary>Whether the user's profile fixes a selection on the database, which the server applies to every selection.</summary>
        public bool HasSelectOnProfile { get; set; }
    }
}

namespace BoardSharedStructures.Security
{
    /// <summary>A database profile: how the users given it may use one database.</summary>
    [Serializable]
    public class BoardDbProfile
    {
        public BoardDbProfile() { }

        public BoardDbProfile(string profileName)
        {
            ProfileName = profileName;
        }

        public string ProfileName { get; set; }

        public DatabaseAccessMode DbAccessMode { get; set; }

        public bool IsProfileManager { get; set; }

        /// <summary>The selection the profile fixes on the database.</summary>
        public System.Collections.Generic.List<UserSelection> UserSelection { get; set; } = new System.Collections.Generic.List<UserSelection>();

        /// <summary>What the profile may do on each cube, by cube name; a cube not listed is denied.</summary>
        public BoardUtilities.GenericSerializableHashtable<string, CubeAccessMode> CubesProfiles { get; set; }
    }
}
