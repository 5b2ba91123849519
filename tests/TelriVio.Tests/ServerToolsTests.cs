using System;
using System.Linq;
using BoardUtilities;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>The server tools of the main window's ribbon (jobs 8 to 12), as their views call the server.</summary>
    [Collection("Server")]
    public class ServerToolsTests : AdminSession
    {
        [Fact]
        public void StoppedTaskLeavesTheTaskList()
        {
            var tasks = Server.GetAllTasks();
            Assert.Equal(3, tasks.Count);
            Server.StopTask(tasks[0].TaskGuid);
            Assert.DoesNotContain(Server.GetAllTasks(), t => t.TaskGuid == tasks[0].TaskGuid);
        }

        [Fact]
        public void UserStatisticsFollowLogInAndOut()
        {
            var stat = Server.GetUserStats()["Admin"];
            Assert.True(stat.IsLoggedIn);
            Server.Disconnect();
            Assert.False(stat.IsLoggedIn);
            Assert.NotNull(stat.LastLogoutTime);
        }

        [Fact]
        public void ServerReportsNoLicense()
        {
            Assert.Equal("No license is installed on this server.", Server.GetServerLicenseDescription().Single().Second);
        }

        [Fact]
        public void SentMessageReachesTheConnectedUsersMailbox()
        {
            Server.SendMessage("Server restart at noon", false);
            Assert.Contains(Server.GetMailboxMessages(), m => m.Message == "Server restart at noon" && m.Source == "Admin");
        }

        [Fact]
        public void SwitchedLogCategoriesAreKept()
        {
            var categories = Server.GetLogCategories();
            Assert.False(categories.Single(c => c.First == "Procedures").Second);
            categories.Single(c => c.First == "Procedures").Second = true;
            Server.SetLogCategories(categories);
            Assert.True(Server.GetLogCategories().Single(c => c.First == "Procedures").Second);
        }
    }
}
