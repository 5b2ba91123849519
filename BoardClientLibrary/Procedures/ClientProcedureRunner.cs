using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardClientLibrary.ProcedureActions;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using Procedures.Action;
using Server = BoardServerInterface.BoardServerInterface;

namespace BoardClientLibrary.ProcedureActions
{
    /// <summary>What the user chose in the debug window: go on to the next breakpoint, stop at the next step, or stop the procedure.</summary>
    public enum ContinueDebugAction
    {
        Continue,
        Next,
        Stop
    }

    /// <summary>A running procedure and the step it is at, for the windows that act on it.</summary>
    public class ProcedureCommandsArgs
    {
        public Procedures.ProcedureContext Context { get; set; }

        public Procedures.Action.ISimpleAction CurrentAction { get; set; }
    }

    /// <summary>A procedure paused at a step, and what the user chose in the debug window.</summary>
    public class DebugProcedureCommandsArgs : ProcedureCommandsArgs
    {
        public ContinueDebugAction ContinueDebugAction { get; set; }
    }
}

namespace Procedures
{
    /// <summary>Runs procedures in the client: their steps in order, group after group, as the flow steps direct.</summary>
    public static class ClientProcedureRunner
    {
        private static readonly SemaphoreSlim Queue = new SemaphoreSlim(1, 1);

        /// <summary>Runs the procedure a trigger names (from the capsule, or from its database).</summary>
        public static void RunProcedure(CoreProcedure procedure, ClientFilters filters, object context, bool async)
        {
            var loaded = BoardCapsuleManager.CapsuleManager.LoadProcedure(BoardContext.Current.CurrentCapsule, procedure);
            if (loaded == null)
                throw new BoardClientException(string.Format(Localize.Me("The procedure '{0}' cannot be read."), procedure.Description));
            if (async)
                RunProcedure(loaded.First, filters);
            else
                BoardContext.Current.ClientFilters = RunSteps(loaded.First, filters).Filters;
        }

        /// <summary>
        /// Runs the procedure in the background while its window shows the server's work; the steps of the client
        /// run on the windows' thread. When it ends the selection it made becomes the client's.
        /// </summary>
        public static void RunProcedure(Procedure procedure, ClientFilters filters)
        {
            var dispatcher = BoardContext.Current.UIDispatcher;
            WorkspaceCommands.ShowProcedureRunning.Execute(procedure.ProcedureWindowEnum, BoardContext.Current.MainWindow);
            ThreadPool.QueueUserWorkItem(state =>
            {
                ProcedureContext result = null;
                Exception error = null;
                bool queued = procedure.ProcedureBehaviour == ProcedureBehaviours.Queue;
                if (queued)
                    Queue.Wait();
                try
                {
                    result = RunSteps(procedure, filters, a => dispatcher.Invoke(a));
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    if (queued)
                        Queue.Release();
                }
                dispatcher.BeginInvoke(new System.Action(() =>
                {
                    BoardContext.Current.CloseProcedureRunningWindow();
                    if (error != null)
                        BoardMessageBox.Show(string.Format(Localize.Me("The procedure '{0}' stopped: {1}"), procedure.Description, error.Message), Localize.Me("Procedure Error"), MessageBoxButton.OK, MessageBoxImage.Exclamation, false);
                    else
                    {
                        BoardContext.Current.ClientFilters = result.Filters;
                        WorkspaceCommands.ShowNotification.Execute(new Notification(string.Format(Localize.Me("The procedure '{0}' ended."), procedure.Description)), BoardContext.Current.MainWindow);
                    }
                }));
            });
        }

        /// <summary>
        /// Runs the steps on this thread, as a task of the server that tells which step runs; the steps of the client go
        /// through onClient when it is given. A step with a breakpoint, or any step while stepping, first goes to onBreak
        /// (by default the debug window, WorkspaceCommands.DebugProcedure), which says how to go on.
        /// </summary>
        public static ProcedureContext RunSteps(Procedure procedure, ClientFilters filters, Action<System.Action> onClient = null, Action<DebugProcedureCommandsArgs> onBreak = null)
        {
            var context = new ProcedureContext(procedure, Cloner.Clone(filters));
            onBreak = onBreak ?? (a => WorkspaceCommands.DebugProcedure.Execute(a, BoardContext.Current.MainWindow));
            int steps = Math.Max(1, procedure.ItemList.Count), done = 0;
            var task = Server.BeginProcedureTask(procedure.Description ?? procedure.Name);
            try
            {
                context.PushFirstFrom(0);
                while (!context.IsStopped && context.CallStack.Count > 0)
                {
                    var action = (ISimpleAction)context.CallStack.Peek();
                    if (!action.IsDisabled && (action.IsBreakpointEnabled || context.IsStepping))
                    {
                        var args = new DebugProcedureCommandsArgs { Context = context, CurrentAction = action };
                        Invoke(onClient, () => onBreak(args));
                        context.IsStepping = args.ContinueDebugAction == ContinueDebugAction.Next;
                        if (args.ContinueDebugAction == ContinueDebugAction.Stop || context.CallStack.Count == 0)
                            break;
                        // The debug window may have replaced the procedure and its call stack with the saved one.
                        action = (ISimpleAction)context.CallStack.Peek();
                    }
                    context.JumpTo = null;
                    if (!action.IsDisabled)
                    {
                        context.IsStopped = !Server.UpdateProcedureTask(task, (byte)Math.Min(99, 100 * done++ / steps), action.ToString());
                        if (context.IsStopped)
                            break;
                        if (action.GetProcedureExecutionSide() == ProcedureExecutionSide.Client)
                            Invoke(onClient, () => action.Execute(context));
                        else
                            action.Execute(context);
                    }
                    context.Advance();
                }
            }
            finally
            {
                Server.EndProcedureTask(task);
            }
            return context;
        }

        private static void Invoke(Action<System.Action> onClient, System.Action action)
        {
            if (onClient == null)
                action();
            else
                onClient(action);
        }
    }

    /// <summary>What the analysis of a procedure found.</summary>
    public class ProcedureAnalyzerResults
    {
        /// <summary>Why the client must stay until the end of an unattended run (a step runs in the client); null when it need not.</summary>
        public string CantDoFastDisconnectWhenUnattendedReason { get; set; }

        /// <summary>The steps that cannot run as they are, with the reason.</summary>
        public List<string> Problems { get; } = new List<string>();
    }

    public static class ProcedureAnalyzer
    {
        /// <summary>
        /// Analyzes the enabled steps: the first that runs in the client keeps the client for an unattended run. With
        /// checkReferences, the steps whose database is not on the server, whose group is not in the procedure, or whose
        /// screen is not in the capsule are problems, and so are the steps of no kind.
        /// </summary>
        public static ProcedureAnalyzerResults Analyze(Capsule capsule, Procedure procedure, bool checkReferences = true)
        {
            var results = new ProcedureAnalyzerResults();
            if (procedure == null)
                return results;
            foreach (var action in procedure.ItemList.Where(a => !a.IsDisabled))
            {
                var title = action.ToString();
                if (results.CantDoFastDisconnectWhenUnattendedReason == null && action.GetProcedureExecutionSide() == ProcedureExecutionSide.Client && !(action is GoToGroupAction) && !(action is PlaceholderAction))
                    results.CantDoFastDisconnectWhenUnattendedReason = string.Format(Localize.Me("The step '{0}' runs in the client."), title);
                if (!checkReferences)
                    continue;
                if (action is PlaceholderAction)
                    results.Problems.Add(string.Format(Localize.Me("The step '{0}' has no action."), title));
                else if (!string.IsNullOrEmpty(action.DatabaseName) && !BoardContext.Current.AvailableDatabases.Contains(action.DatabaseName))
                    results.Problems.Add(string.Format(Localize.Me("The step '{0}' acts on the database '{1}', which is not on the server."), title, action.DatabaseName));
                foreach (var target in Targets(action).Where(id => id != Guid.Empty && procedure.GetGroup(id) == null))
                    results.Problems.Add(string.Format(Localize.Me("The step '{0}' goes to a group the procedure does not have."), title));
                var screen = action as GoToScreenAction;
                if (screen != null && string.IsNullOrEmpty(screen.CapsulePath) && (capsule == null || !capsule.ScreenList.ContainsKey(screen.GoToScreenID)))
                    results.Problems.Add(string.Format(Localize.Me("The step '{0}' opens a screen the capsule does not have."), title));
            }
            return results;
        }

        private static IEnumerable<Guid> Targets(ISimpleAction action)
        {
            var goTo = action as GoToGroupAction;
            var ifThenElse = action as IfThenElseAction;
            var message = action as ShowMessageAction;
            if (goTo != null)
                yield return goTo.GoToID;
            if (ifThenElse != null && ifThenElse.ThenCondition != null)
                yield return ifThenElse.ThenCondition.GoToID;
            if (ifThenElse != null && ifThenElse.ElseCondition != null)
                yield return ifThenElse.ElseCondition.GoToID;
            if (message != null)
            {
                yield return message.YesActionGroup;
                yield return message.NoActionGroup;
            }
        }
    }
}

namespace Procedures.Action
{
    /// <summary>What several steps do alike: select members, find a layout of a screen, write what a layout computes.</summary>
    internal static class ProcedureSteps
    {
        /// <summary>Makes the members the only ones selected of the entity.</summary>
        public static void Select(ProcedureContext context, string databaseName, int entityIdx, IEnumerable<int> elements)
        {
            var selections = context.SelectionsOf(databaseName);
            selections.RemoveAll(s => s.EntityIdx == entityIdx);
            var selection = new UserSelection(entityIdx, UserSelectionMode.Include);
            selection.ElementsList.AddRange(elements.Select(e => new UserSelectionElement(e)));
            selections.Add(selection);
            context.Filters = Server.ExecuteSelection(context.Filters, databaseName).ClientFilters;
        }

        /// <summary>The layout of the control of that ID on the screen of the current capsule.</summary>
        public static Layout FindLayout(Guid screenId, Guid controlId)
        {
            var capsule = BoardContext.Current.CurrentCapsule;
            if (capsule == null || !capsule.Screens.ContainsKey(screenId))
                throw new BoardClientException(Localize.Me("The screen of the step is not in the capsule."));
            var screen = BoardCapsuleManager.CapsuleManager.OpenScreen(capsule, screenId);
            var control = screen.PageDesigner.AllChildren.OfType<IBoardToolboxControlWithLayout>().FirstOrDefault(c => c.ID == controlId && c.Layout != null);
            if (control == null)
                throw new BoardClientException(Localize.Me("The data view of the step is not on its screen."));
            return control.Layout;
        }

        /// <summary>What the layout computes as CSV lines: the row headings, then a column per block.</summary>
        public static IEnumerable<string> LayoutToCsv(CoreLayout layout, ClientFilters filters)
        {
            var response = Server.ExecuteLayoutToSpread(layout, Guid.Empty, layout.DatabaseName, filters, null, string.Empty, string.Empty, Guid.Empty);
            Func<string, string> cell = t => t != null && (t.Contains(",") || t.Contains("\"")) ? "\"" + t.Replace("\"", "\"\"") + "\"" : t;
            yield return string.Join(",", response.Headings.Select(cell));
            foreach (var row in response.Rows)
                yield return string.Join(",", row.Headings.Select(cell).Concat(row.Values.Select(v => v.HasValue ? v.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "")));
        }

        /// <summary>The drawn current screen, which print and export steps act on.</summary>
        public static FrameworkElement CurrentScreen()
        {
            var screen = BoardContext.Current.CurrentScreen;
            if (screen == null || screen.PageDesigner == null)
                throw new BoardClientException(Localize.Me("There is no screen to print."));
            return (FrameworkElement)screen.PageDesigner;
        }

        /// <summary>The text of a FlowDocument's XAML (the annotation window's message body).</summary>
        public static string PlainText(string flowDocumentXaml)
        {
            if (string.IsNullOrEmpty(flowDocumentXaml))
                return string.Empty;
            var text = System.Text.RegularExpressions.Regex.Replace(flowDocumentXaml, @"</(Paragraph|LineBreak)>|<LineBreak\s*/>", Environment.NewLine);
            return System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", string.Empty)).Trim();
        }
    }
}
