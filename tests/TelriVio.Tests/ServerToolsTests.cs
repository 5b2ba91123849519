/*
 * Covers the ribbon's server tools through the server interface: the task list and stopping a
 * task, user statistics, the licence description, messages, log categories, stopping a procedure
 * between steps and the SQL log. Each test runs in the administrator session from AdminSession and
 * checks the server's state right after the call it makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities;
using Procedures;
using Procedures.Action;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>The server tools of the main window's ribbon, as their views call the server.</summary>
    [Collection("Server")]
    public class ServerToolsTests : AdminSession
    {
        [Fact]
        public void StoppedTaskLeavesTheTaskList()
        {
            var tasks = Server.GetAllTasks();
            // The session starts with three tasks listed, and stopping the first removes it from
            // the next listing.
            Assert.Equal(3, tasks.Count);
            Server.StopTask(tasks[0].TaskGuid);
            Assert.DoesNotContain(Server.GetAllTasks(), t => t.TaskGuid == tasks[0].TaskGuid);
        }

        [Fact]
        public void UserStatisticsFollowLogInAndOut()
        {
            // The statistics object is read once, yet it still changes on disconnect, as the
            // asserts below check.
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
            // The message arrives in the administrator's own mailbox with Admin as its source.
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

        [Fact]
        public void StopEndsTheRunningProcedureBeforeItsNextStep()
        {
            // Two placeholder steps. The step callback stops the procedure's task before running
            // the first step, so the second step never starts and ran stays at 1.
            var group = new ActionsGroup("G") { Actions = new List<ISimpleAction> { new PlaceholderAction { DatabaseName = "Sales" }, new PlaceholderAction { DatabaseName = "Sales" } } };
            int ran = 0;
            var context = ClientProcedureRunner.RunSteps(new Procedure { Name = "Stopped", DefaultDatabase = "Sales", Groups = new List<ActionsGroup> { group } }, new ClientFilters(), step =>
            {
                ran++;
                // The running procedure appears in the task list as FLW.Procedure and is found by
                // that name.
                Server.StopTask(Server.GetAllTasks().Single(t => t.FullMethodName == "FLW.Procedure").TaskGuid);
                step();
            });
            Assert.True(context.IsStopped);
            Assert.Equal(1, ran);
        }

        [Fact]
        public void SqlLogShowsTheStatementsTheServerRan()
        {
            // The SQL log starts empty; after one read it holds a single entry that ends with a
            // space and the statement.
            Assert.Empty(Server.GetROLAPMessages());
            var sql = "SELECT city, amount FROM public.sales";
            Server.DataReader_GetSqlDataTable("Sales", new ODBCDataReadProtocol { ProtocolConnection = Server.DataReader_GetConnection("Sales", "Sales warehouse"), SqlSelect = sql });
            Assert.EndsWith(" " + sql, Server.GetROLAPMessages().Single());
        }
    }
}
