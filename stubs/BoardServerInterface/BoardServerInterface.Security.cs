// Stand-in for the analytics server (see BoardServerInterface.cs): security administration (users, security,
// database and folder profiles) and the capsule folder tree.
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using BoardUtilities;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>The connected user, who must administer the server.</summary>
        private static ServerUser Administrator
        {
            get
            {
                var user = CurrentUser;
                if (!user.IsAdministrator)
                    throw new BoardServerException("Access denied", "Only an administrator manages the server's security.");
                return user;
            }
        }

        /// <summary>The users and Windows groups, by name; one who does not administer the server manages none.</summary>
        public static GenericSerializableHashtable<string, BoardAuthenticationObject> GetUsers()
        {
            var users = new GenericSerializableHashtable<string, BoardAuthenticationObject>();
            if (!CurrentUser.IsAdministrator)
                return users;
            foreach (var u in Data.Users)
            {
                var o = u.Group ? (BoardAuthenticationObject)new WinGroup(u.Name)
                    : new BoardUser(u.Name, !u.WindowsAccount) { WindowsGroup = u.WindowsGroup, ForceOnNextLogin = u.ForceOnNextLogin, LastPasswords = u.LastPasswords.ToList() };
                o.CommonProfile = u.Profile;
                foreach (var selection in u.UserSelections)
                    o.UserSelections[selection.Key] = Cloner.Clone(selection.Value);
                users[u.Name] = o;
            }
            return users;
        }

        /// <summary>The licences the server can give its users: the stand-in has no licence, so none.</summary>
        public static GetAvailableLicensesResponse GetAvailableLicenses()
        {
            var user = Administrator;
            return new GetAvailableLicensesResponse();
        }

        /// <summary>The security profiles, by name; one who does not administer the server manages none.</summary>
        public static GenericSerializableHashtable<string, BoardSecurityProfile> GetSecurityProfiles()
        {
            var profiles = new GenericSerializableHashtable<string, BoardSecurityProfile>();
            if (CurrentUser.IsAdministrator)
                foreach (var profile in Data.SecurityProfiles)
                    profiles[profile.ProfileName] = Cloner.Clone(profile);
            return profiles;
        }

        /// <summary>Replaces the users, the security and folder profiles, and the profiles of each database given.</summary>
        public static void SaveSecurity(GenericSerializableHashtable<string, BoardAuthenticationObject> users, GenericSerializableHashtable<string, BoardSecurityProfile> profiles,
            GenericSerializableHashtable<string, GenericSerializableHashtable<string, BoardDbProfile>> dbProfiles, GenericSerializableHashtableFast<string, FolderProfile> folderProfiles)
        {
            var admin = Administrator;
            Data.SecurityProfiles = profiles.Values.Select(p => Cloner.Clone(p)).ToList();
            Data.Users = users.Values.Select(o => SaveUser(o, profiles)).ToList();
            foreach (var database in dbProfiles)
            {
                Data.DbProfiles.RemoveAll(p => p.Database == database.Key);
                Data.DbProfiles.AddRange(database.Value.Values.Select(p => new ServerDbProfile
                {
                    Database = database.Key, Name = p.ProfileName, AccessMode = p.DbAccessMode, IsProfileManager = p.IsProfileManager,
                    CubesProfiles = Cloner.Clone(p.CubesProfiles), UserSelection = Cloner.Clone(p.UserSelection)
                }));
            }
            Data.FolderProfiles = folderProfiles.Values.Select(p => Cloner.Clone(p)).ToList();
        }

        /// <summary>The server's user for the one saved, the same object when it exists, so a connected user keeps it.</summary>
        private static ServerUser SaveUser(BoardAuthenticationObject saved, GenericSerializableHashtable<string, BoardSecurityProfile> profiles)
        {
            var u = Data.Users.FirstOrDefault(x => x.Name == saved.Name) ?? new ServerUser { Name = saved.Name };
            BoardSecurityProfile profile;
            u.Profile = saved.CommonProfile;
            u.IsAdministrator = saved.CommonProfile != null && profiles.TryGetValue(saved.CommonProfile, out profile) && profile.IsAdmin;
            u.UserSelections = new Dictionary<string, List<UserSelection>>();
            if (saved.UserSelections != null)
                foreach (var selection in saved.UserSelections)
                    u.UserSelections[selection.Key] = Cloner.Clone(selection.Value);
            var user = saved as BoardUser;
            u.Group = user == null;
            if (user != null)
            {
                u.WindowsAccount = !user.PasswordEnabled;
                u.WindowsGroup = user.WindowsGroup;
                u.ForceOnNextLogin = user.ForceOnNextLogin;
                if (user.PasswordHash != null && user.PasswordHash != u.PasswordHash)
                {
                    u.PasswordHash = user.PasswordHash;
                    u.LastPasswords.Add(user.PasswordHash);
                }
            }
            return u;
        }

        /// <summary>Turns the folder profiles on or off for the capsule folders.</summary>
        public static void FolderProfileStatusSave(bool enabled)
        {
            var admin = Administrator;
            Data.FolderProfileSecurity = enabled;
            Connection.IsSecurityFolderProfileEnabled = enabled;
        }

        /// <summary>The folder profiles, by Id.</summary>
        public static GenericSerializableHashtableFast<string, FolderProfile> GetFolderProfiles()
        {
            var user = CurrentUser;
            var profiles = new GenericSerializableHashtableFast<string, FolderProfile>();
            foreach (var profile in Data.FolderProfiles)
                profiles[profile.Id.ToString()] = Cloner.Clone(profile);
            return profiles;
        }

        /// <summary>Every capsule folder and capsule (the capsule tree, BoardServerInterface.Capsules.cs).</summary>
        public static FullSelectableDirectory GetFullCapsulesTree()
        {
            return GetCapsulesTree();
        }

        /// <summary>The capsule folders whatever the user's preferences: the stand-in keeps none, so the whole tree.</summary>
        public static FullSelectableDirectory GetCapsulesTreeIgnorePreferences()
        {
            return GetFullCapsulesTree();
        }
    }
}
