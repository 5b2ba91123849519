/*
 * Drives procedures end to end against the shared server: saving them in a capsule or a database,
 * analysis, cloning and step summaries, runs through ClientProcedureRunner, breakpoints, tasks,
 * triggers, repair and mailbox execution. The constructor resets the client context and registers
 * it, along with a ProcedureSerializer, with ServiceLocator. Dispose clears the current capsule
 * before the base class's Dispose and deletes the log file. Helpers build procedures from groups,
 * month selections on entity 2 of Sales, a Units-from-Revenue data flow, and WriteInLog steps;
 * Logged reads those log lines back to check the order in which steps ran.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BoardBaseClasses;
using BoardCapsuleManager;
using BoardClientLibrary.ProcedureActions;
using BoardSharedStructures;
using BoardUtilities;
using Procedures;
using Procedures.Action;
using Procedures.Interfaces;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>The procedures: design and keep, configure a step, run, debug, watch, triggers.</summary>
    [Collection("Server")]
    public class ProcedureTests : AdminSession
    {
        /// <summary>
        /// Path.GetTempFileName creates the file empty, so the WriteInLog steps write into an
        /// existing file and Logged can read it even when nothing was written.
        /// </summary>
        private readonly string _log = Path.GetTempFileName();

        public ProcedureTests()
        {
            BoardContext.Current.ClearCache();
            // Fills the context's database list from the server connection's list.
            BoardContext.Current.AvailableDatabases = new ObservableCollection<string>(Server.Connection.AvailableDatabases);
            BoardContext.Current.ClientFilters = new ClientFilters();
            ServiceLocator.DataDictionaryService = BoardContext.Current;
            ServiceLocator.ProcedureSerializer = new ProcedureSerializer();
        }

        public override void Dispose()
        {
            BoardContext.Current.CurrentCapsule = null;
            base.Dispose();
            File.Delete(_log);
        }

        private static Procedure NewProcedure(ProcedureType type, params ActionsGroup[] groups)
        {
            // A new Guid as the name keeps procedures from different tests apart in the same
            // database; the Monthly description appears in the database listing.
            return new Procedure { Name = Guid.NewGuid().ToString(), Description = "Monthly", DefaultDatabase = "Sales", ProcedureType = type, Groups = groups.ToList() };
        }

        private static ActionsGroup Group(string name, params ISimpleAction[] actions)
        {
            // Steps without a database are given Sales; steps added to a group after it is built
            // do not get this default.
            foreach (var action in actions)
                action.DatabaseName = action.DatabaseName ?? "Sales";
            return new ActionsGroup(name) { Actions = actions.ToList() };
        }

        private static SelectionAction SelectMonths(params int[] months)
        {
            var action = new SelectionAction { DatabaseName = "Sales" };
            // Entity 2 is the month entity, which the selection summary shows as Month.
            var selection = new UserSelection(2, UserSelectionMode.Include);
            selection.ElementsList.AddRange(months.Select(m => new UserSelectionElement(m)));
            action.Filters.Selections["Sales"] = new List<UserSelection> { selection };
            return action;
        }

        private WriteInLogAction Log(string text)
        {
            return new WriteInLogAction { FilePath = _log, CustomString = text };
        }

        private string[] Logged()
        {
            // Each log line has 20 characters before the step's text; these are cut so only the
            // custom string is compared.
            return File.ReadAllLines(_log).Select(l => l.Substring(20)).ToArray();
        }

        private static BoardServerInterface.ServerCube Cube(string name)
        {
            // Reads the cube directly from the server data, not through the client, to see what a
            // run wrote.
            return Server.Data.Databases.First(d => d.Name == "Sales").Cubes.First(c => c.Name == name);
        }

        /// <summary>Units = Revenue / 10: a layout of two cube blocks, Units the target.</summary>
        private static DataFlowAction UnitsFromRevenue()
        {
            var dd = BoardContext.Current.GetDataDictionary("Sales");
            var layout = new DataFlowLayout("Sales") { Expression = "a/10", TargetLetter = "b" };
            // Revenue sits at position 0 and Units at position 1, matching the letters a and b of
            // the expression, with b as the target.
            foreach (var block in new[] { new InfocubeBlock("Sales", false) { Position = 0, Cube = dd.GetCube("Revenue") }, new InfocubeBlock("Sales", false) { Position = 1, Cube = dd.GetCube("Units") } })
                layout.CoreLayout.Blocks[block.ID] = block;
            return new DataFlowAction { DatabaseName = "Sales", DataFlowLayout = layout, Detail = "Units = a/10" };
        }

        [Fact]
        public void ProcedureKeptInTheCapsuleAndInItsDatabaseIsReadBackWithItsSteps()
        {
            var capsule = CapsuleManager.NewCapsule("Blank");
            var procedure = NewProcedure(ProcedureType.Capsule, Group("Load", SelectMonths(1)), Group("Loop", new GoToGroupAction { Iterations = 3 }));
            // A capsule procedure is added to the capsule's ProceduresList, and SaveProcedure
            // returns the entry it adds.
            var core = CapsuleManager.SaveProcedure(capsule, procedure, SerializationHelper.SerializeProcedureToString(procedure));

            var loaded = CapsuleManager.LoadProcedure(capsule, capsule.ProceduresList.Single()).First;
            Assert.Equal(core, capsule.ProceduresList.Single());
            // ItemList lists the steps of all groups in order, so index 0 is the selection step
            // and index 1 the jump.
            Assert.Equal(procedure.ItemList.Select(a => a.ID), loaded.ItemList.Select(a => a.ID));
            Assert.Equal(1, ((SelectionAction)loaded.ItemList[0]).Filters.Selections["Sales"].Single().ElementsList.Single().ElementIdx);
            Assert.Equal(3, ((GoToGroupAction)loaded.ItemList[1]).Iterations);

            // Switched to Database, the same procedure is saved on the server and listed as its
            // name and description joined by #!!#. It is then loaded and deleted with no capsule.
            procedure.ProcedureType = ProcedureType.Database;
            var stored = CapsuleManager.SaveProcedure(capsule, procedure, SerializationHelper.SerializeProcedureToString(procedure));
            Assert.Contains(procedure.Name + "#!!#Monthly", Server.GetDatabaseProcedures("Sales"));
            Assert.Equal(2, CapsuleManager.LoadProcedure(null, stored).First.ItemList.Count);
            CapsuleManager.DeleteProcedure(null, stored);
            Assert.Empty(Server.GetDatabaseProcedures("Sales"));
        }

        [Fact]
        public void AnalyzerFindsTheClientStepsAndTheStepsThatCannotRun()
        {
            var missing = new GoToGroupAction { GoToID = Guid.NewGuid() };
            var procedure = NewProcedure(ProcedureType.Capsule, Group("Load", UnitsFromRevenue(), new PlaceholderAction(), missing, new ClearCubeAction { DatabaseName = "Nowhere", Cube = new CubeParameter() }));
            // Of the four steps, three are reported as problems; with no client-only step there is
            // no reason against a fast disconnect.
            var results = ProcedureAnalyzer.Analyze(null, procedure);
            Assert.Null(results.CantDoFastDisconnectWhenUnattendedReason);
            Assert.Equal(3, results.Problems.Count);

            var log = Log("x");
            // A WriteInLog step added to the first group produces a reason that names the step;
            // once the step is disabled it is ignored and the reason is null again.
            procedure.AdvancedObservableDataModel.ObservableDataModel[0].AdvancedObservableDataModel.ObservableDataModel.Add(log);
            Assert.Contains(log.ToString(), ProcedureAnalyzer.Analyze(null, procedure, false).CantDoFastDisconnectWhenUnattendedReason);
            log.IsDisabled = true;
            Assert.Null(ProcedureAnalyzer.Analyze(null, procedure, false).CantDoFastDisconnectWhenUnattendedReason);
        }

        [Fact]
        public void StepWindowEditsACopyAndTheSummariesFollowTheSettings()
        {
            var selection = SelectMonths(1, 2);
            // Clone keeps the ID but not the filters. Clearing the copy's selection leaves the
            // original's two months, so its summary reads Month (2).
            var copy = (SelectionAction)selection.Clone();
            copy.Filters.Selections["Sales"].Clear();
            Assert.Equal(selection.ID, copy.ID);

            selection.UpdateSelectText();
            Assert.Equal("Month (2)", selection.Detail);

            var then = new ActionsGroup("Then");
            var ifThenElse = new IfThenElseAction { CubeName = "Revenue", ThenCondition = new GoToGroupAction { GoToID = then.ID } };
            // The summary names the Then target by its group's description and, with no
            // ElseCondition set, says "the next step".
            Assert.Equal("If Revenue has data then Then else the next step", ifThenElse.Clone().RefreshActionDetail(NewProcedure(ProcedureType.Capsule, then), null));
        }

        [Fact]
        public void RunnerRunsTheStepsInOrderOnTheServer()
        {
            var context = ClientProcedureRunner.RunSteps(NewProcedure(ProcedureType.Capsule, Group("Load", SelectMonths(1), UnitsFromRevenue())), new ClientFilters());

            // After the run, one element is counted as selected on entity 2 of Sales.
            Assert.Equal(1, context.Filters.ActiveCountSelection["Sales"][2]);
            // Only the cell in the month-1 selection is written, as the log line reports; the
            // other Units cell keeps its value.
            Assert.Equal(new[] { "1 1:120", "3 1:9" }, Cube("Units").Cells.Select(c => c.Key + ":" + c.Value).OrderBy(k => k));
            Assert.Contains("Data flow Units = a/10: 1 cells written.", context.Log);
        }

        [Theory]
        [InlineData(1, "then,end,else,end")]
        [InlineData(5, "else,end,else,end")]
        public void IfThenElseAndGoToGroupDecideTheGroupsThatRun(int month, string expected)
        {
            var g2 = Group("Then", Log("then"));
            var g3 = Group("Else", Log("else"));
            var g4 = Group("End", Log("end"), new GoToGroupAction { GoToID = g3.ID, Iterations = 1 });
            var ifThenElse = new IfThenElseAction { CubeName = "Revenue", Filters = SelectMonths(month).Filters, ThenCondition = new GoToGroupAction { GoToID = g2.ID }, ElseCondition = new GoToGroupAction { GoToID = g3.ID } };
            // This step is added after Group ran, so it needs its own database name.
            g2.AdvancedObservableDataModel.ObservableDataModel.Add(new GoToGroupAction { DatabaseName = "Sales", GoToID = g4.ID });

            // Trace for month 1, where Revenue has data: Then logs "then" and jumps to End; End
            // logs "end" and jumps once to Else; Else logs "else" and falls through to End, which
            // logs "end" and, with its one jump used, finishes. For month 5 the condition sends
            // control to Else first, giving else,end,else,end.
            ClientProcedureRunner.RunSteps(NewProcedure(ProcedureType.Capsule, Group("If", ifThenElse), g2, g3, g4), new ClientFilters());

            Assert.Equal(expected, string.Join(",", Logged()));
        }

        [Fact]
        public void BreakpointPausesTheRunThenNextStepsAndStopEndsIt()
        {
            var first = Log("1");
            var second = Log("2");
            var third = Log("3");
            second.IsBreakpointEnabled = true;
            var paused = new List<IAction[]>();
            ClientProcedureRunner.RunSteps(NewProcedure(ProcedureType.Capsule, Group("G", first, second), Group("H", third)), new ClientFilters(), null, args =>
            {
                paused.Add(args.Context.CallStack.ToArray());
                // The first pause, at step 2, answers Next, which runs step 2 and pauses again at
                // step 3. The second pause answers Stop, so step 3 never writes.
                args.ContinueDebugAction = paused.Count == 1 ? ContinueDebugAction.Next : ContinueDebugAction.Stop;
            });

            Assert.Equal(new[] { "1", "2" }, Logged());
            // At each pause the call stack holds the step first and then its group.
            Assert.Equal(new[] { second.ID, paused[0][1].ID }, paused[0].Select(a => a.ID));
            Assert.Same(third, paused[1][0]);
            Assert.Equal("H", ((ActionsGroup)paused[1][1]).Description);
        }

        [Fact]
        public void RunningProcedureIsATaskOfTheUserThatTellsItsStep()
        {
            var first = Log("1");
            var second = Log("2");
            second.IsBreakpointEnabled = true;
            List<BoardTaskInfo> tasks = null;
            // The task list is read inside the pause, while the run is still live.
            ClientProcedureRunner.RunSteps(NewProcedure(ProcedureType.Capsule, Group("G", first, second)), new ClientFilters(), null, args => tasks = Server.GetAllTasks());

            var task = tasks.Single(t => t.FullMethodName.Contains("FLW"));
            Assert.Equal("Admin", task.UserName);
            // Paused at the second step, the task reports the first step as its current operation;
            // once the run ends, no FLW task is left.
            Assert.Equal(first.ToString(), task.CurrentOperationDescription);
            Assert.DoesNotContain(Server.GetAllTasks(), t => t.FullMethodName.Contains("FLW"));
        }

        [Fact]
        public void ScreenKeepsItsCloseTriggerAndRunsItsProcedureOnTheSelection()
        {
            var capsule = CapsuleManager.NewCapsule("Blank");
            var procedure = NewProcedure(ProcedureType.Capsule, Group("G", SelectMonths(3)));
            var core = CapsuleManager.SaveProcedure(capsule, procedure, SerializationHelper.SerializeProcedureToString(procedure));
            // The close trigger wraps the saved capsule procedure and has ExecuteOnlyOnChanged
            // set.
            capsule.Screens.Values.Single().OnCloseProcedure = new OnCloseCoreProcedure(core) { ExecuteOnlyOnChanged = true };

            // A round trip through ToXml and FromXml checks that the trigger's flag is kept.
            var screen = Capsule.FromXml(capsule.ToXml()).Screens.Values.Single();
            Assert.True(screen.OnCloseProcedure.ExecuteOnlyOnChanged);
            BoardContext.Current.CurrentCapsule = capsule;
            // The capsule holding the procedure is made current before the run, and the month-3
            // selection is then found in the context's ClientFilters.
            ClientProcedureRunner.RunProcedure(screen.OnCloseProcedure, new ClientFilters(), null, false);

            Assert.Equal(3, BoardContext.Current.ClientFilters.Selections["Sales"].Single().ElementsList.Single().ElementIdx);
        }

        [Fact]
        public void RepairDropsTheStepThatCannotBeReadAndKeepsTheOthers()
        {
            var procedure = NewProcedure(ProcedureType.Capsule, Group("G", Log("1"), Log("2")));
            var text = SerializationHelper.SerializeProcedureToString(procedure);
            // Turns the first IsDisabled value, with or without a namespace prefix, into maybe so
            // the first step can no longer be read; the count of 1 leaves the second step intact.
            var broken = new System.Text.RegularExpressions.Regex(@"(<(?:\w+:)?IsDisabled>)false<").Replace(text, "$1maybe<", 1);

            var repaired = (Procedure)XAMLFixer.Repair(broken, SerializationHelper.DeserializeProcedureFromString);
            Assert.Equal(new[] { procedure.ItemList[1].ID }, repaired.ItemList.Select(a => a.ID));
            // With the swap flag, a and b trade places, so a+b*c becomes b+a*c. Removing b with no
            // replacement shifts later letters down, so the c in a+c becomes b.
            Assert.Equal("b+a*c", LayoutUtils.ReplaceAlgorithmVariables("a", "b", "a+b*c", true));
            Assert.Equal("a+b", LayoutUtils.ReplaceAlgorithmVariables("b", null, "a+c", false));
        }

        [Fact]
        public void PagerTriggerRunsItsDatabaseProcedureOnThePagersMember()
        {
            var procedure = NewProcedure(ProcedureType.Database, Group("G", new ClearCubeAction { Cube = new CubeParameter { CubeName = "Units", CubeIdx = 2 } }));
            var trigger = new PagerTriggerCoreProcedure(CapsuleManager.SaveProcedure(null, procedure, SerializationHelper.SerializeProcedureToString(procedure)));
            // A new pager trigger has both DisableLayoutRefresh and RefreshAlsoOnReset set.
            Assert.True(trigger.DisableLayoutRefresh && trigger.RefreshAlsoOnReset);

            // The pager puts its member in the screen's pages.
            var filters = new ClientFilters();
            // Month 1 goes into Pages, not Selections, as a pager sets it. Clearing Units then
            // removes only month 1's cell, and key "3 1" is left.
            filters.Pages["Sales"] = SelectMonths(1).Filters.Selections["Sales"];
            ClientProcedureRunner.RunProcedure(Cloner.Clone(trigger), filters, null, false);
            Assert.Equal(new[] { "3 1" }, Cube("Units").Cells.Select(c => c.Key));
        }

        [Fact]
        public void MailboxMessageRunsItsProcedureWithTheJumpsOfTheClientRunner()
        {
            var g1 = Group("G1", Log("A"));
            // G2 jumps back to G1 twice before falling through, so the client order is
            // A,B,A,B,A,B,C.
            var procedure = NewProcedure(ProcedureType.Database, g1, Group("G2", Log("B"), new GoToGroupAction { GoToID = g1.ID, Iterations = 2 }), Group("G3", Log("C")));
            ClientProcedureRunner.RunSteps(procedure, new ClientFilters());
            var clientOrder = Logged();
            // The log is emptied so the mailbox run can be compared line for line with the client
            // run.
            File.WriteAllText(_log, string.Empty);

            // The procedure waits frozen in the user's mailbox; the message viewer's Execute runs it, then the same once it is deleted.
            CapsuleManager.SaveProcedure(null, procedure, SerializationHelper.SerializeProcedureToString(procedure));
            Func<FrozenProcedureMessage> message = () =>
            {
                // Each call adds a frozen procedure context and a message to the connected user
                // that points at it, then returns the FrozenProcedureMessage the mailbox builds
                // from them.
                var context = new BoardServerInterface.ProcedureContext { ContextID = Guid.NewGuid(), Database = "Sales", Procedure = procedure.Name, Frozen = true };
                Server.Data.ProcedureContexts.Add(context);
                Server.Data.Messages.Add(new BoardServerInterface.ServerMessage { Guid = Guid.NewGuid(), To = Server.Connection.UserName, ContextID = context.ContextID });
                return Server.GetMailboxMessages().OfType<FrozenProcedureMessage>().Single(m => m.ContextID == context.ContextID);
            };
            BoardServerInterface.MessaggeHelper.ExecuteMessage(message());
            Assert.Equal(new[] { "A", "B", "A", "B", "A", "B", "C" }, clientOrder);
            Assert.Equal(clientOrder, Logged());

            var orphan = message();
            Server.DeleteDatabaseProcedure("Sales", procedure.Name);
            // With its procedure deleted, executing the message throws an error that names the
            // procedure, and the message is removed from the mailbox anyway.
            Assert.StartsWith("The procedure '" + procedure.Name + "' stopped: ", Assert.Throws<BoardClientException>(() => BoardServerInterface.MessaggeHelper.ExecuteMessage(orphan)).Message);
            Assert.DoesNotContain(Server.GetMailboxMessages(), m => m.Guid == orphan.Guid);
        }

        [Fact]
        public void MessageStepSendsTheTextOfItsAnnotation()
        {
            // The message body as the annotation window keeps it: the XAML of its FlowDocument.
            var body = "<FlowDocument PagePadding=\"5,0,5,0\" AllowDrop=\"True\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Paragraph><Run>Revenue &amp; units</Run><LineBreak /><Run>are loaded.</Run></Paragraph></FlowDocument>";
            ClientProcedureRunner.RunSteps(NewProcedure(ProcedureType.Capsule, Group("Tell", new BroadcastingAction { MessageBody = body })), new ClientFilters());
            // Only the text of the runs reaches the message: the LineBreak becomes
            // Environment.NewLine and &amp; is unescaped.
            Assert.Contains(Server.GetMailboxMessages(), m => m.Message == "Revenue & units" + Environment.NewLine + "are loaded.");
        }
    }
}
