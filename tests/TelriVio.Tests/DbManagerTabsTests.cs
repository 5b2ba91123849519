using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities;
using EvvaRex.DB_Manager;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>The DB Manager's tabs (jobs B7 to B20) through their data sources, view models and the server.</summary>
    [Collection("Server")]
    public class DbManagerTabsTests : IDisposable
    {
        public DbManagerTabsTests()
        {
            Server.Data = null;
            var host = new HostDescription { Title = "localhost", Host = "localhost", Username = "Admin" };
            host.SetPassword("admin123");
            Server.Connect(false, host);
        }

        public void Dispose()
        {
            Server.Disconnect();
        }

        private static BoardServerInterface.ServerDatabase Db(string name = "Sales")
        {
            return Server.Data.Databases.First(d => d.Name == name);
        }

        [Fact]
        public void OptimizeDropsCellsOfMissingMembersAndLogsIt()
        {
            Db().Cubes[0].Cells.Add(new BoardServerInterface.ServerCell { Key = "9 1 1", Value = 5 });
            Assert.Contains("1 cells of the cube Revenue are at members", Server.DBVerify("Sales", false));
            Server.DBVerify("Sales", true);
            Assert.DoesNotContain(Db().Cubes[0].Cells, c => c.Key == "9 1 1");
            Assert.Contains("cells of the cube Revenue removed", Server.GetLog("Sales", false)["Log"]);
            Assert.Equal("No problems found.", Server.DBVerify("Sales", false));
        }

        [Fact]
        public void RestorePutsBackTheBackup()
        {
            Assert.Equal(new List<string> { "Finance" }, Server.GetAvailableDatabasesToRestore());
            Server.RestoreDatabase("Finance");
            Assert.Single(Db("Finance").Cubes[0].Cells);
        }
    }
}
