// Stand-in for the analytics server and the client's interface to it. The server, a multidimensional
// database engine, is not rebuilt: this keeps the server's state in memory, loaded at start from
// ServerData.xml, and answers each call the client makes from that state and the call's arguments.
using System;
using System.Collections.Generic;
using System.IO;
using SearchOption = BoardUtilities.SearchOption;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using BoardSAMLUtils;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        private static ServerData _data;
        private static ServerUser _user;

        /// <summary>The server's state; read from ServerData.xml beside this assembly the first time it is needed.</summary>
        public static ServerData Data
        {
            get { return _data ?? (_data = ServerData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerData.xml"))); }
            set { _data = value; }
        }

        /// <summary>The host of the last connection attempt.</summary>
        public static HostDescription SelectedHost { get; private set; }

        public static bool IsConnected { get { return _user != null; } }

        /// <summary>The server's answer to the open connection.</summary>
        public static ConnectResponse Connection { get; private set; }

        /// <summary>The SAML sign-in that the next connection to a SAML host presents.</summary>
        public static SAMLEncryptedUserNameClaim Claim { get; set; }

        public static ConnectResponse Connect(bool isOfficeAddIn, HostDescription host)
        {
            SelectedHost = host;
            ServerUser user;
            if (host.UseSAML)
            {
                if (Claim == null)
                    throw new BoardClientException("No SAML sign-in was presented.");
                user = FindUser(Claim.GetUserName());
            }
            else if (!host.ProvidesPassword)
            {
                var account = Utils.RemoveDomain(Environment.UserName);
                user = Data.Users.FirstOrDefault(u => u.WindowsAccount && string.Equals(u.Name, account, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                user = FindUser(host.Username);
                if (user != null && user.PasswordHash != BoardAuthenticationObject.ComputePasswordHash(host.GetPassword()))
                    user = null;
            }
            if (user == null)
                throw new BoardClientException("Invalid user name or password.");

            _user = user;
            user.Stat = new UserStat { Username = user.Name, IsLoggedIn = true, LastLoginTime = DateTime.Now, LastOperationTime = DateTime.Now, SessionId = Guid.NewGuid().ToString(), LastLogoutTime = user.Stat?.LastLogoutTime };
            Connection = new ConnectResponse
            {
                UserName = user.Name,
                IsAdministrator = user.IsAdministrator,
                AvailableDatabases = Data.Databases.Select(d => d.Name).ToArray(),
                OperationTimeout = Data.OperationTimeout,
                LastPasswords = user.LastPasswords.ToList(),
                IsSecurityFolderProfileEnabled = Data.FolderProfileSecurity
            };
            return Connection;
        }

        public static void Disconnect()
        {
            if (_user != null)
                LogOut(_user);
            _user = null;
            Connection = null;
            if (SelectedHost != null)
                SelectedHost.IsConnected = false;
        }

        private static ServerUser FindUser(string name)
        {
            return Data.Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static ServerUser CurrentUser
        {
            get
            {
                if (_user == null)
                    throw new BoardClientException("Not connected.");
                _user.Stat.LastOperationTime = DateTime.Now;
                return _user;
            }
        }

        /// <summary>Changes the current user's password; both arguments are password hashes.</summary>
        public static void ChangePassword(string oldPasswordHash, string newPasswordHash)
        {
            var user = CurrentUser;
            if (user.PasswordHash != oldPasswordHash)
                throw new BoardClientException("The old password is not correct.");
            user.PasswordHash = newPasswordHash;
            user.LastPasswords.Add(newPasswordHash);
            Connection.LastPasswords = user.LastPasswords.ToList();
        }

        /// <summary>The SAML AuthnRequest that the client posts to the identity provider.</summary>
        public static SAMLAuthenticationRequest GetSAMLAuthRequest(HostDescription host)
        {
            var request = string.Format(
                "<samlp:AuthnRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" ID=\"_{0:N}\" Version=\"2.0\" IssueInstant=\"{1:yyyy-MM-ddTHH:mm:ssZ}\" Destination=\"{2}\"><saml:Issuer xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\">{3}</saml:Issuer></samlp:AuthnRequest>",
                Guid.NewGuid(), DateTime.UtcNow, Data.IdentityProviderUrl, host.Host);
            return new SAMLAuthenticationRequest
            {
                IDP_URL = Data.IdentityProviderUrl,
                SAMLRequest = "SAMLRequest=" + HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(request)))
            };
        }

        /// <summary>Reads the user of a base64 SAML response and gives the token for that user.</summary>
        public static string ValidateSAMLResponse(string samlResponse)
        {
            var document = new XmlDocument();
            document.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(samlResponse)));
            var nameId = document.GetElementsByTagName("NameID", "urn:oasis:names:tc:SAML:2.0:assertion");
            var user = nameId.Count == 0 ? null : FindUser(nameId[0].InnerText.Trim());
            if (user == null)
                throw new BoardClientException("The SAML response names no user of this server.");
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(user.Name));
        }
    
        /// <summary>The messages the server keeps for the current user.</summary>
        public static MailboxMessage[] GetMailboxMessages()
        {
            var user = CurrentUser;
            return Data.Messages.Where(m => string.Equals(m.To, user.Name, StringComparison.OrdinalIgnoreCase))
                .Select(ToMailboxMessage)
                .ToArray();
        }
    
        private static void LogOut(ServerUser user)
        {
            user.Stat.IsLoggedIn = false;
            user.Stat.LastLogoutTime = DateTime.Now;
        }

        /// <summary>The SQL statements the server sent to relational sources.</summary>
        public static List<string> GetROLAPMessages()
        {
            var user = CurrentUser;
            lock (Data.RolapMessages)
                return Data.RolapMessages.ToList();
        }

        public static List<BoardTaskInfo> GetAllTasks()
        {
            var user = CurrentUser;
            lock (Data.Tasks)
                return Data.Tasks.ToList();
        }

        /// <summary>Stops a running task: it leaves the list, and a procedure running as that task stops before its next step (UpdateProcedureTask); an unknown task is ignored, as one that has just ended.</summary>
        public static void StopTask(Guid taskGuid)
        {
            var user = CurrentUser;
            lock (Data.Tasks)
                Data.Tasks.RemoveAll(t => t.TaskGuid == taskGuid);
        }

        /// <summary>The sessions of every user who has logged in since the server started, by user name.</summary>
        public static GenericSerializableHashtable<string, UserStat> GetUserStats()
        {
            var user = CurrentUser;
            var stats = new GenericSerializableHashtable<string, UserStat>();
            foreach (var u in Data.Users.Where(u => u.Stat != null))
                stats[u.Name] = u.Stat;
            return stats;
        }

        /// <summary>The server's licence, property by property. The stand-in has no licence.</summary>
        public static List<TypedPair<string, string>> GetServerLicenseDescription()
        {
            var user = CurrentUser;
            return new List<TypedPair<string, string>> { new TypedPair<string, string>("License", "No license is installed on this server.") };
        }

        /// <summary>The server's log categories and whether each is written.</summary>
        public static List<TypedPair<string, bool>> GetLogCategories()
        {
            var user = CurrentUser;
            return Data.LogCategories.Select(c => new TypedPair<string, bool>(c.Name, c.Enabled)).ToList();
        }

        public static void SetLogCategories(IEnumerable<TypedPair<string, bool>> categories)
        {
            var user = CurrentUser;
            foreach (var category in categories)
                Data.LogCategories.First(c => c.Name == category.First).Enabled = category.Second;
        }

        /// <summary>Puts the text in the mailbox of every connected user, and logs the others out when asked.</summary>
        public static void SendMessage(string text, bool disconnectUsers)
        {
            var sender = CurrentUser;
            foreach (var user in Data.Users.Where(u => u.Stat != null && u.Stat.IsLoggedIn))
            {
                Data.Messages.Add(new ServerMessage { Guid = Guid.NewGuid(), To = user.Name, Source = sender.Name, Text = text });
                if (disconnectUsers && user != sender)
                    LogOut(user);
            }
        }
    
        private static ServerDatabase Database(string name)
        {
            var user = CurrentUser;
            var database = Data.Databases.FirstOrDefault(d => d.Name == name);
            if (database == null)
                throw new BoardClientException(string.Format("The database '{0}' does not exist.", name));
            return database;
        }

        /// <summary>The structure of a database: its entities, hierarchies and cubes.</summary>
        public static DataDictionary AskDataDictionary(string databaseName)
        {
            return Database(databaseName).BuildDataDictionary();
        }

        /// <summary>The profiles of a database, by name; only an administrator may read them.</summary>
        public static GenericSerializableHashtable<string, BoardDbProfile> GetDbProfiles(string databaseName)
        {
            Database(databaseName);
            if (!_user.IsAdministrator)
                throw new BoardClientException("Your security profile does not allow this operation.");
            var profiles = new GenericSerializableHashtable<string, BoardDbProfile>();
            foreach (var p in Data.DbProfiles.Where(p => p.Database == databaseName))
                profiles[p.Name] = new BoardDbProfile(p.Name) { DbAccessMode = p.AccessMode, IsProfileManager = p.IsProfileManager, CubesProfiles = Cloner.Clone(p.CubesProfiles), UserSelection = Cloner.Clone(p.UserSelection) };
            return profiles;
        }

        /// <summary>What the connected user may do on a database: what the database profile of the user's security profile gives (read only with none).</summary>
        public static DbSecuritySettings GetDbSecuritySettings(string databaseName)
        {
            Database(databaseName);
            List<UserSelection> fixedSelection;
            string name = null;
            var securityProfile = Data.SecurityProfiles.FirstOrDefault(p => p.ProfileName == _user.Profile);
            if (securityProfile != null)
                securityProfile.DatabaseProfiles.TryGetValue(databaseName, out name);
            var profile = Data.DbProfiles.FirstOrDefault(p => p.Database == databaseName && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            return new DbSecuritySettings
            {
                DbAccessMode = profile == null ? DatabaseAccessMode.ReadOnly : profile.AccessMode,
                IsProfileManager = profile != null && profile.IsProfileManager,
                HasSelectOnProfile = _user.UserSelections.TryGetValue(databaseName, out fixedSelection) && fixedSelection.Count > 0
            };
        }

        /// <summary>Runs the user's selections on a database, with the selection fixed for the user: the active elements of every entity.</summary>
        public static SelectResponse ExecuteSelection(ClientFilters clientFilters, string databaseName, object context = null)
        {
            var database = Database(databaseName);
            List<UserSelection> selections, fixedSelection;
            clientFilters.Selections.TryGetValue(databaseName, out selections);
            var all = (selections ?? new List<UserSelection>()).ToList();
            if (_user.UserSelections.TryGetValue(databaseName, out fixedSelection))
                all.AddRange(fixedSelection);
            var active = database.ComputeActive(all);

            var result = Cloner.Clone(clientFilters);
            result.IsInitialized = true;
            result.ActiveCountSelection[databaseName] = new GenericSerializableHashtable<int, int>();
            var filters = new List<FilterParams>();
            foreach (var entity in active)
            {
                result.ActiveCountSelection[databaseName][entity.Key] = entity.Value == null ? database.Elements.Count(e => e.Entity == entity.Key) : entity.Value.Count;
                filters.Add(entity.Value == null
                    ? new FilterParams { EntityIdx = entity.Key, FilterMode = FiltersTypeEnum.IsEmpty }
                    : new FilterParams { EntityIdx = entity.Key, FilterMode = FiltersTypeEnum.FILTER, ElementIdxList = entity.Value.OrderBy(i => i).ToList() });
            }
            var serverFilters = new ServerFilters { IsInitialized = true };
            serverFilters.Selections[databaseName] = filters;
            return new SelectResponse { ClientFilters = result, ServerFilters = serverFilters };
        }

        /// <summary>Drops the user's selections on a database, keeping the one fixed for the user.</summary>
        public static SelectResponse ResetAllSelection(string databaseName)
        {
            var filters = new ClientFilters();
            filters.Selections[databaseName] = new List<UserSelection>();
            return ExecuteSelection(filters, databaseName);
        }

        /// <summary>The elements of an entity that are active under the filters and match the search, one page of them.</summary>
        public static ElementsResponse RetrieveElements(string databaseName, ServerActions.RetrieveElementsParams parameters, object context = null)
        {
            var database = Database(databaseName);
            IEnumerable<Element> elements = database.ElementsOf(parameters.EntityIdx);
            if (parameters.ClientFilters != null)
            {
                var active = ExecuteSelection(parameters.ClientFilters, databaseName).ServerFilters.Selections[databaseName].First(f => f.EntityIdx == parameters.EntityIdx);
                elements = elements.Where(e => active.IsActive(e.Idx));
            }
            elements = elements.Where(e => Matches(e, parameters.SearchText, parameters.SearchOption)).Skip(parameters.Start);
            if (parameters.Count > 0)
                elements = elements.Take(parameters.Count);
            return new ElementsResponse { Elements = elements.ToList() };
        }

        /// <summary>Whether an element matches a search text (ignoring case) the way the option asks.</summary>
        public static bool Matches(Element element, string text, SearchOption option)
        {
            if (string.IsNullOrEmpty(text))
                return true;
            Func<string, bool> test;
            switch (option)
            {
                case SearchOption.StartsWith: test = v => v.StartsWith(text, StringComparison.OrdinalIgnoreCase); break;
                case SearchOption.EntireWord: test = v => string.Equals(v, text, StringComparison.OrdinalIgnoreCase); break;
                default: test = v => v.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0; break;
            }
            if (option == SearchOption.Code)
                return test(element.Code ?? "");
            if (option == SearchOption.Description)
                return test(element.Description ?? "");
            return test(element.Code ?? "") || test(element.Description ?? "");
        }
    }
}
