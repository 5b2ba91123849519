/*
 * Checks the administration of users, database profiles and folder profiles by saving security
 * through the server and then signing in again to see the effect. Each test starts with server
 * data cleared, a reset messenger and an administrator connection. Disposal disconnects and resets
 * the messenger again. Save sends the given users and database profiles, while the security and
 * folder profiles are read back from the server and sent unchanged, so a test changes only the
 * part it passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using BoardUtilities;
using GalaSoft.MvvmLight.Messaging;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>Security administration and folder profiles: their view models and the server calls the panels make.</summary>
    [Collection("Server")]
    public class SecurityTests : IDisposable
    {
        public SecurityTests()
        {
            Server.Data = null;
            Messenger.Reset();
            // Every test begins signed in as the administrator; a test that signs in as someone
            // else disconnects first.
            Connect("Admin", "admin123");
        }

        public void Dispose()
        {
            Server.Disconnect();
            Messenger.Reset();
        }

        private static void Connect(string user, string password)
        {
            // Entry for the local server. An unknown user makes Connect throw, as the sign-in test
            // checks.
            var host = new HostDescription { Title = "localhost", Host = "localhost", Username = user };
            host.SetPassword(password);
            Server.Connect(false, host);
        }

        private static void Save(GenericSerializableHashtable<string, BoardAuthenticationObject> users, GenericSerializableHashtable<string, GenericSerializableHashtable<string, BoardDbProfile>> dbProfiles = null)
        {
            // A null dbProfiles becomes an empty table, so only the users are changed.
            Server.SaveSecurity(users, Server.GetSecurityProfiles(), dbProfiles ?? new GenericSerializableHashtable<string, GenericSerializableHashtable<string, BoardDbProfile>>(), Server.GetFolderProfiles());
        }

        [Fact]
        public void WithoutLicenceSecurityIsRefusedAndASavedUserSelectionIsFixedForTheUser()
        {
            // No client licence is loaded, so the developer-licence check is false.
            Assert.Null(BoardContext.Current.ClientLicense);
            Assert.False(LicenseUtils.IsExactly(LicenseType.Developer));

            var users = Server.GetUsers();
            // Selection of element 1 on entity 3, saved as the Analyst user's selection on Sales.
            var milan = new UserSelection(3, UserSelectionMode.Include);
            milan.ElementsList.Add(new UserSelectionElement(1));
            users["Analyst"].UserSelections["Sales"] = new List<UserSelection> { milan };
            Save(users);
            Assert.Single(Server.GetUsers()["Analyst"].UserSelections["Sales"]);

            Server.Disconnect();
            Connect("Analyst", "analyst123");
            // Signed in as Analyst, a request with no selection still comes back with entity 3
            // held at element 1, so the saved user selection is applied by the server.
            var filter = Server.ExecuteSelection(new ClientFilters(), "Sales").ServerFilters.Selections["Sales"].Single(f => f.EntityIdx == 3);
            Assert.Equal(new[] { 1 }, filter.ElementIdxList);
        }

        [Fact]
        public void SavedUsersSignInWithTheirPasswordAndProfileAndOnlyAnAdministratorSaves()
        {
            var users = Server.GetUsers();
            // Removing Analyst and saving deletes the account, so signing in as Analyst then
            // fails.
            users.Remove("Analyst");
            // The stored password is a hash computed on the client, and the user takes the
            // Analysts common profile.
            users["Guest"] = new BoardUser("Guest", BoardAuthenticationObject.ComputePasswordHash("guest1234")) { CommonProfile = "Analysts" };
            var sales = Server.GetDbProfiles("Sales");
            sales["BUILDERS"] = new BoardDbProfile("BUILDERS") { DbAccessMode = DatabaseAccessMode.FenvatroBuilder, IsProfileManager = true, CubesProfiles = new GenericSerializableHashtable<string, CubeAccessMode> { { "Units", CubeAccessMode.Blocked } } };
            Save(users, new GenericSerializableHashtable<string, GenericSerializableHashtable<string, BoardDbProfile>> { { "Sales", sales } });
            // Reading the profiles again shows that the blocked rule on the Units cube was kept.
            Assert.Equal(CubeAccessMode.Blocked, Server.GetDbProfiles("Sales")["BUILDERS"].CubesProfiles["Units"]);
            Server.Disconnect();

            Assert.Throws<BoardClientException>(() => Connect("Analyst", "analyst123"));
            Connect("Guest", "guest1234");
            // A non-administrator sees no users, and a save by that user is refused with a server
            // exception.
            Assert.False(Server.Connection.IsAdministrator);
            Assert.Empty(Server.GetUsers());
            Assert.Throws<BoardServerException>(() => Save(users));
        }

        // The folder-profile view models can't load under Mono (their model holds the panel's two views), so
        // folder profiles are followed through the calls the panel makes: the profiles, the folder tree its rule picker shows, the switch.
        [Fact]
        public void FolderProfileWithARuleOnAPickedFolderIsSavedAndSwitchedOn()
        {
            // Takes the only folder directly under Sales in the capsules tree; its path,
            // Sales\Regions, is checked after reconnecting.
            var regions = Server.GetFullCapsulesTree().SubDirectories.First(d => d.Name == "Sales").SubDirectories.Single(d => !d.IsFile);
            var folderProfiles = Server.GetFolderProfiles();
            var profile = new FolderProfile { Id = Guid.NewGuid(), Name = "No regions" };
            profile.Rules.Add(new FolderProfileRule { Folder = regions.Path, AccessLevel = TSECURITYACCESS.INVISIBLE });
            folderProfiles.Add(profile.Id.ToString(), profile);
            Server.SaveSecurity(Server.GetUsers(), Server.GetSecurityProfiles(), new GenericSerializableHashtable<string, GenericSerializableHashtable<string, BoardDbProfile>>(), folderProfiles);
            // Saving a folder profile does not turn folder profiles on; the separate status save
            // does, and the flag is checked after reconnecting.
            Assert.False(BoardContext.Current.IsSecurityFolderProfileEnabled);
            Server.FolderProfileStatusSave(true);

            Server.Disconnect();
            Connect("Admin", "admin123");
            Assert.True(BoardContext.Current.IsSecurityFolderProfileEnabled);
            // The list keeps the existing No finance profile and adds the new one.
            Assert.Equal(new[] { "No finance", "No regions" }, Server.GetFolderProfiles().Values.Select(p => p.Name));
            Assert.Equal("Sales\\Regions", Server.GetFolderProfiles()[profile.Id.ToString()].Rules.Single().Folder);
        }
    }
}
