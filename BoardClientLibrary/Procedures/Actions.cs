using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using Procedures.Interfaces;
using Server = BoardServerInterface.BoardServerInterface;

namespace Procedures.Interfaces
{
    /// <summary>The entity a step acts on, kept by its index.</summary>
    public class EntityParameter
    {
        public EntityParameter() { }

        public EntityParameter(Entity entity)
        {
            EntityIdx = entity == null ? 0 : entity.Idx;
            EntityName = entity == null ? null : entity.Description;
        }

        public int EntityIdx { get; set; }

        public string EntityName { get; set; }
    }

    /// <summary>The cube a step acts on, kept by its name.</summary>
    public class CubeParameter
    {
        public CubeParameter() { }

        public CubeParameter(Cube cube)
        {
            CubeName = cube.Name;
            CubeIdx = cube.Idx;
        }

        public string CubeName { get; set; }

        public int CubeIdx { get; set; }
    }
}

namespace Procedures.Action
{
    /// <summary>The base of the steps: identity, database, summary and the switches of the procedure's list.</summary>
    public abstract class AbstractAction : ISimpleAction, INotifyPropertyChanged
    {
        private string _detail;
        private bool _isDisabled;
        private bool _isBreakpointEnabled;
        private string _databaseName;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public Guid ID { get; set; } = Guid.NewGuid();

        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; NotifyPropertyChanged("DatabaseName"); }
        }

        public string Detail
        {
            get { return _detail; }
            set { _detail = value; NotifyPropertyChanged("Detail"); }
        }

        public bool IsDisabled
        {
            get { return _isDisabled; }
            set { _isDisabled = value; NotifyPropertyChanged("IsDisabled"); }
        }

        public bool IsBreakpointEnabled
        {
            get { return _isBreakpointEnabled; }
            set { _isBreakpointEnabled = value; NotifyPropertyChanged("IsBreakpointEnabled"); }
        }

        /// <summary>The kind of step, from its class: "DataFlowAction" gives "Data flow".</summary>
        public string Title
        {
            get
            {
                var words = Regex.Replace(GetType().Name.Replace("Action", ""), "(?<=[a-z])(?=[A-Z])", " ");
                return Localize.Me(words.Substring(0, 1) + words.Substring(1).ToLowerInvariant());
            }
        }

        public void Execute(ProcedureContext context)
        {
            if (context != null)
            {
                Run(context);
                return;
            }
            // The Test button: the step runs alone on the current selection, and says what it did.
            context = new ProcedureContext(null, Cloner.Clone(BoardContext.Current.ClientFilters));
            Run(context);
            if (context.Log.Count > 0)
                ShowLog(context);
        }

        private static void ShowLog(ProcedureContext context)
        {
            WorkspaceCommands.ShowNotification.Execute(new Notification(string.Join(Environment.NewLine, context.Log)), BoardContext.Current.MainWindow);
        }

        protected abstract void Run(ProcedureContext context);

        public virtual ProcedureExecutionSide GetProcedureExecutionSide()
        {
            return ProcedureExecutionSide.Client;
        }

        public virtual string RefreshActionDetail(Procedure procedure, DataDictionary dataDictionary)
        {
            return Detail;
        }

        public object Clone()
        {
            return ProcedureSerializer.Copy(this);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Detail) ? Title : Title + ": " + Detail;
        }
    }

    /// <summary>A step that runs on the server: the client waits for it.</summary>
    public abstract class ServerAction : AbstractAction
    {
        public override ProcedureExecutionSide GetProcedureExecutionSide()
        {
            return ProcedureExecutionSide.Server;
        }
    }

    /// <summary>A new step whose kind is not chosen yet: it does nothing.</summary>
    public class PlaceholderAction : AbstractAction
    {
        protected override void Run(ProcedureContext context)
        {
            context.Log.Add(Localize.Me("A step with no action was skipped."));
        }
    }

    #region Selections

    /// <summary>Replaces the selection of the entities it names, on its database.</summary>
    public class SelectionAction : AbstractAction
    {
        public ClientFilters Filters { get; set; } = new ClientFilters();

        protected override void Run(ProcedureContext context)
        {
            List<UserSelection> own;
            Filters.Selections.TryGetValue(DatabaseName, out own);
            var selections = context.SelectionsOf(DatabaseName);
            foreach (var selection in own ?? new List<UserSelection>())
            {
                selections.RemoveAll(s => s.EntityIdx == selection.EntityIdx);
                selections.Add(Cloner.Clone(selection));
            }
            context.Filters = Server.ExecuteSelection(context.Filters, DatabaseName).ClientFilters;
            context.Log.Add(string.Format(Localize.Me("Selection on {0}: {1}"), DatabaseName, Detail));
        }

        /// <summary>The summary: each entity selected with the number of its members chosen.</summary>
        public void UpdateSelectText()
        {
            List<UserSelection> own;
            Filters.Selections.TryGetValue(DatabaseName ?? string.Empty, out own);
            var dd = BoardContext.Current.GetDataDictionary(DatabaseName);
            Detail = string.Join("; ", (own ?? new List<UserSelection>()).Select(s =>
                string.Format("{0} ({1})", dd.GetEntity(s.EntityIdx) == null ? s.EntityIdx.ToString() : dd.GetEntity(s.EntityIdx).Description, s.ElementsList.Count)));
        }
    }

    /// <summary>Lets the user make the selection while the procedure runs.</summary>
    public class InteractiveSelectionAction : AbstractAction
    {
        /// <summary>Whether only the entity given is offered.</summary>
        public bool UseSelectedEntity { get; set; }

        public EntityParameter Entity { get; set; }

        protected override void Run(ProcedureContext context)
        {
            var args = new BoardClientLibrary.ProcedureActions.ProcedureCommandsArgs { Context = context, CurrentAction = this };
            WorkspaceCommands.OpenSelectWindowForProcedures.Execute(args, BoardContext.Current.MainWindow);
            context.Log.Add(string.Format(Localize.Me("Selection on {0} made by the user."), DatabaseName));
        }
    }

    /// <summary>Selects the members of an entity that a cube holds data for.</summary>
    public class SelectEntityBasedOnCubeAction : AbstractAction
    {
        public EntityParameter Entity { get; set; }

        public CubeParameter Cube { get; set; }

        protected override void Run(ProcedureContext context)
        {
            var cube = BoardContext.Current.GetDataDictionary(DatabaseName).GetCube(Cube.CubeName);
            var elements = Server.GetElementsWithData(DatabaseName, cube.Idx, Entity.EntityIdx, context.Filters);
            ProcedureSteps.Select(context, DatabaseName, Entity.EntityIdx, elements);
            context.Log.Add(string.Format(Localize.Me("{0} members of {1} selected."), elements.Count, Entity.EntityName));
        }
    }

    /// <summary>Selects the members of a layout's row entity that a block of a data view of a screen shows data for.</summary>
    public class BlockSelectionAction : AbstractAction
    {
        public Guid GoToScreenID { get; set; }

        public Guid SelectedDataViewID { get; set; }

        public Guid SelectionBlockID { get; set; }

        protected override void Run(ProcedureContext context)
        {
            var layout = ProcedureSteps.FindLayout(GoToScreenID, SelectedDataViewID);
            var block = layout.CoreLayout.GetBlockByID(SelectionBlockID) as InfocubeBlock;
            if (block == null || layout.CoreLayout.ByRowIdx.Count == 0)
                throw new BoardClientException(Localize.Me("The block of the selection is not a cube block of a layout with rows."));
            int entity = layout.CoreLayout.ByRowIdx[0];
            var elements = Server.GetElementsWithData(DatabaseName, block.Cube.Idx, entity, context.Filters);
            ProcedureSteps.Select(context, DatabaseName, entity, elements);
            context.Log.Add(string.Format(Localize.Me("{0} members selected from the block {1}."), elements.Count, block.Label));
        }
    }

    /// <summary>Keeps the selection under a name, for the steps after it.</summary>
    public class SaveCurrentSelectionAction : AbstractAction
    {
        public string SaveName { get; set; }

        protected override void Run(ProcedureContext context)
        {
            context.SavedSelections[SaveName ?? string.Empty] = Cloner.Clone(context.Filters);
            context.Log.Add(string.Format(Localize.Me("Selection saved as {0}."), SaveName));
        }
    }

    #endregion

    #region Data readers

    /// <summary>Runs a data reader of the database.</summary>
    public abstract class DataReaderAction : ServerAction
    {
        public int ProtocolIdx { get; set; }

        public string ProtocolName { get; set; }

        protected override void Run(ProcedureContext context)
        {
            var response = Read();
            context.Log.Add(string.Format(Localize.Me("{0}: {1} rows read, {2} rejected."), ProtocolName, response.RowsRead, response.RowsRejected));
        }

        protected virtual DataReaderRunResponse Read()
        {
            return Server.RunDataReader(DatabaseName, ProtocolIdx, null, null);
        }
    }

    /// <summary>Runs a text data reader, on its own files, on one of them or on another path.</summary>
    public class ASCIIDataReaderAction : DataReaderAction
    {
        public DataReaderFile File { get; set; }

        /// <summary>A path (or a URL, for a reader of the web) read instead of the reader's files; empty for none.</summary>
        public string NewPath { get; set; }

        protected override DataReaderRunResponse Read()
        {
            string file = File == null || File.FileName == AsciiDataReadProtocol.READALLFILES ? null : File.FileName;
            return Server.RunDataReader(DatabaseName, ProtocolIdx, file, string.IsNullOrEmpty(NewPath) ? null : NewPath);
        }
    }

    public class SQLDataReaderAction : DataReaderAction { }

    public class SAPDataReaderAction : DataReaderAction { }

    public class BoardConnectorDataReaderAction : DataReaderAction { }

    /// <summary>Loads a file of the Valet's remote folder with a text data reader of a database.</summary>
    public class ExecuteValetAction : ServerAction
    {
        public string FileToLoad { get; set; }

        /// <summary>"Database: reader", as GetProtocolList names it.</summary>
        public string Protocol { get; set; }

        protected override void Run(ProcedureContext context)
        {
            var response = Server.RunValetLoad(FileToLoad, Protocol);
            context.Log.Add(string.Format(Localize.Me("{0} loaded by {1}: {2} rows read, {3} rejected."), FileToLoad, Protocol, response.RowsRead, response.RowsRejected));
        }
    }

    #endregion

    #region Calculations and the database

    /// <summary>Computes the cells of the target cube block from the layout's expression, on the selection.</summary>
    public class DataFlowAction : ServerAction
    {
        private DataFlowLayout _dataFlowLayout = new DataFlowLayout();

        /// <summary>The layout of the step; a new one is on the step's database.</summary>
        public DataFlowLayout DataFlowLayout
        {
            get
            {
                if (_dataFlowLayout.CoreLayout.DatabaseName == null)
                    _dataFlowLayout.CoreLayout.DatabaseName = DatabaseName;
                return _dataFlowLayout;
            }
            set { _dataFlowLayout = value; }
        }

        /// <summary>Whether the calculation runs the way older servers ran it (not in high performance mode).</summary>
        public bool BackCompatible { get; set; }

        /// <summary>Whether high performance mode is used even where the server would not choose it.</summary>
        public bool TryForceHBMPMode { get; set; }

        protected override void Run(ProcedureContext context)
        {
            int cells = Server.ExecuteDataFlow(DatabaseName, DataFlowLayout.CoreLayout, DataFlowLayout.TargetLetter, DataFlowLayout.Expression, context.Filters);
            context.Log.Add(string.Format(Localize.Me("Data flow {0}: {1} cells written."), Detail, cells));
        }
    }

    /// <summary>Writes back the values a Nexel configuration holds into its cube.</summary>
    public class NexelWriteBackAction : ServerAction
    {
        public string ConfigurationName { get; set; }

        protected override void Run(ProcedureContext context)
        {
            int cells = Server.NexelWriteBack(DatabaseName, ConfigurationName);
            context.Log.Add(string.Format(Localize.Me("Nexel {0}: {1} cells written back."), ConfigurationName, cells));
        }
    }

    /// <summary>Clears the cells of a cube in the selection.</summary>
    public class ClearCubeAction : ServerAction
    {
        public CubeParameter Cube { get; set; }

        protected override void Run(ProcedureContext context)
        {
            int cells = Server.ClearCube(DatabaseName, Cube.CubeIdx, context.Filters);
            context.Log.Add(string.Format(Localize.Me("{0}: {1} cells cleared."), Cube.CubeName, cells));
        }
    }

    /// <summary>Aligns a cube with its entities: cells at members that no longer exist are dropped.</summary>
    public class CubeAlignAction : ServerAction
    {
        public CubeParameter Cube { get; set; }

        protected override void Run(ProcedureContext context)
        {
            int cells = Server.AlignCube(DatabaseName, Cube.CubeIdx);
            context.Log.Add(string.Format(Localize.Me("{0} aligned: {1} cells dropped."), Cube.CubeName, cells));
        }
    }

    /// <summary>Removes every member of an entity, with the cells and links at them.</summary>
    public class ClearEntityAction : ServerAction
    {
        public EntityParameter Entity { get; set; }

        protected override void Run(ProcedureContext context)
        {
            context.Log.Add(Server.ClearEntity(DatabaseName, Entity.EntityIdx).Message);
        }
    }

    /// <summary>Normalizes a hierarchy (every hierarchy for entity 0): links to members that do not exist are dropped.</summary>
    public class NormalizeTreeAction : ServerAction
    {
        public EntityParameter Entity { get; set; }

        protected override void Run(ProcedureContext context)
        {
            int links = Server.NormalizeTree(DatabaseName, Entity == null ? 0 : Entity.EntityIdx);
            context.Log.Add(string.Format(Localize.Me("Hierarchy normalized: {0} links dropped."), links));
        }
    }

    /// <summary>Writes the database restricted to the selection as new databases: one, one per member of the entity, or one per user.</summary>
    public class CreateDataMartAction : ServerAction
    {
        public EntityParameter Entity { get; set; }

        public List<string> Users { get; set; } = new List<string>();

        protected override void Run(ProcedureContext context)
        {
            var names = Server.CreateDataMart(DatabaseName, Entity == null ? 0 : Entity.EntityIdx, Users, context.Filters);
            // AvailableDatabases is bound in the windows: added to on their thread (a server step runs off it).
            BoardContext.Current.UIDispatcher.Invoke(new System.Action(() =>
            {
                foreach (var name in names.Where(n => !BoardContext.Current.AvailableDatabases.Contains(n)))
                    BoardContext.Current.AvailableDatabases.Add(name);
            }));
            context.Log.Add(string.Format(Localize.Me("Data marts created: {0}."), string.Join(", ", names)));
        }
    }

    /// <summary>Runs a batch file of the server.</summary>
    public class ServerCommandAction : ServerAction
    {
        public DataReaderFile File { get; set; }

        protected override void Run(ProcedureContext context)
        {
            int exitCode = Server.RunServerCommand(DatabaseName, File.FileName);
            context.Log.Add(string.Format(Localize.Me("{0} ended with code {1}."), File.FileName, exitCode));
        }
    }

    /// <summary>Writes something of the database to a text file of the server.</summary>
    public abstract class AbstractExtractAction : ServerAction
    {
        public string OutputFile { get; set; }
    }

    /// <summary>Writes the cells of a version of a cube in the selection (codes, then the value).</summary>
    public class ExtractCubeAction : AbstractExtractAction
    {
        public CubeParameter Cube { get; set; }

        public short Version { get; set; } = 1;

        protected override void Run(ProcedureContext context)
        {
            int rows = Server.ExtractCube(DatabaseName, Cube.CubeIdx, Version, OutputFile, context.Filters);
            context.Log.Add(string.Format(Localize.Me("{0} rows of {1} extracted to {2}."), rows, Cube.CubeName, OutputFile));
        }
    }

    /// <summary>Writes the members of an entity (code and description).</summary>
    public class ExtractEntityAction : AbstractExtractAction
    {
        public EntityParameter Entity { get; set; }

        protected override void Run(ProcedureContext context)
        {
            int rows = Server.ExtractEntity(DatabaseName, Entity.EntityIdx, OutputFile);
            context.Log.Add(string.Format(Localize.Me("{0} members of {1} extracted to {2}."), rows, Entity.EntityName, OutputFile));
        }
    }

    /// <summary>Writes the hierarchy above an entity: each member with the codes of the members it aggregates into.</summary>
    public class ExtractTreeAction : AbstractExtractAction
    {
        public EntityParameter Entity { get; set; }

        protected override void Run(ProcedureContext context)
        {
            int rows = Server.ExtractTree(DatabaseName, Entity.EntityIdx, OutputFile);
            context.Log.Add(string.Format(Localize.Me("{0} rows of the hierarchy of {1} extracted to {2}."), rows, Entity.EntityName, OutputFile));
        }
    }

    #endregion

    #region Flow

    /// <summary>Goes to the first step of a group, Iterations times; then the procedure goes on after it.</summary>
    public class GoToGroupAction : AbstractAction
    {
        public Guid GoToID { get; set; }

        public string GroupName { get; set; }

        public int Iterations { get; set; } = 1;

        protected override void Run(ProcedureContext context)
        {
            int done;
            context.Iterations.TryGetValue(ID, out done);
            if (done < Iterations)
            {
                context.Iterations[ID] = done + 1;
                Jump(context);
            }
            else
                context.Iterations.Remove(ID);
        }

        /// <summary>Goes to the group whatever the iterations.</summary>
        public void Jump(ProcedureContext context)
        {
            context.JumpTo = GoToID;
            context.Log.Add(string.Format(Localize.Me("Go to {0}."), GroupName));
        }

        public override string RefreshActionDetail(Procedure procedure, DataDictionary dataDictionary)
        {
            var group = procedure == null ? null : procedure.GetGroup(GoToID);
            return string.Format(Localize.Me("{0} ({1} times)"), group == null ? GroupName : group.Description, Iterations);
        }
    }

    /// <summary>Goes to the Then group when a cube holds data in its selection (with the procedure's), else to the Else group.</summary>
    public class IfThenElseAction : AbstractAction
    {
        public ClientFilters Filters { get; set; } = new ClientFilters();

        public string CubeName { get; set; }

        public GoToGroupAction ThenCondition { get; set; }

        public GoToGroupAction ElseCondition { get; set; }

        /// <summary>Whether the condition holds: the cube's total in the selection is not zero.</summary>
        public bool Evaluate(ProcedureContext context)
        {
            var filters = Cloner.Clone(context.Filters);
            List<UserSelection> own;
            if (Filters.Selections.TryGetValue(DatabaseName, out own) && own != null)
            {
                List<UserSelection> selections;
                if (!filters.Selections.TryGetValue(DatabaseName, out selections) || selections == null)
                    filters.Selections[DatabaseName] = selections = new List<UserSelection>();
                foreach (var selection in own)
                {
                    selections.RemoveAll(s => s.EntityIdx == selection.EntityIdx);
                    selections.Add(selection);
                }
            }
            return Server.GetCubeTotal(DatabaseName, CubeName, filters) != 0;
        }

        protected override void Run(ProcedureContext context)
        {
            bool holds = Evaluate(context);
            context.Log.Add(string.Format(Localize.Me("{0} has data: {1}."), CubeName, holds));
            var branch = holds ? ThenCondition : ElseCondition;
            if (branch != null && branch.GoToID != Guid.Empty)
                branch.Jump(context);
        }

        public new IfThenElseAction Clone()
        {
            return (IfThenElseAction)base.Clone();
        }

        public override string RefreshActionDetail(Procedure procedure, DataDictionary dataDictionary)
        {
            Func<GoToGroupAction, string> name = g => g == null || g.GoToID == Guid.Empty ? Localize.Me("the next step")
                : procedure != null && procedure.GetGroup(g.GoToID) != null ? procedure.GetGroup(g.GoToID).Description : g.GroupName;
            return string.Format(Localize.Me("If {0} has data then {1} else {2}"), CubeName, name(ThenCondition), name(ElseCondition));
        }
    }

    /// <summary>What a message step does after the user answered.</summary>
    public enum MessageBoxResponseActionEnum
    {
        DoNothing,
        GoToGroup,
        Stop
    }

    /// <summary>Shows a message (or a notification); a Yes/No question goes to the group of the answer.</summary>
    public class ShowMessageAction : AbstractAction
    {
        public string Message { get; set; }

        public BoardMessageBoxImageEnum MessageBoxImage { get; set; } = BoardMessageBoxImageEnum.Information;

        public bool ShowAsNotification { get; set; }

        public bool IsYesNo { get; set; }

        public Guid YesActionGroup { get; set; }

        public Guid NoActionGroup { get; set; }

        protected override void Run(ProcedureContext context)
        {
            if (ShowAsNotification)
            {
                WorkspaceCommands.ShowNotification.Execute(new Notification(Message, MessageBoxImage), BoardContext.Current.MainWindow);
                return;
            }
            var image = MessageBoxImage == BoardMessageBoxImageEnum.Error ? System.Windows.MessageBoxImage.Error
                : MessageBoxImage == BoardMessageBoxImageEnum.Exclamation ? System.Windows.MessageBoxImage.Exclamation
                : MessageBoxImage == BoardMessageBoxImageEnum.None ? System.Windows.MessageBoxImage.None : System.Windows.MessageBoxImage.Information;
            var answer = BoardMessageBox.Show(Message, Localize.Me("Procedure"), IsYesNo ? System.Windows.MessageBoxButton.YesNo : System.Windows.MessageBoxButton.OK, image, false);
            var group = !IsYesNo ? Guid.Empty : answer == System.Windows.MessageBoxResult.Yes ? YesActionGroup : NoActionGroup;
            if (group != Guid.Empty)
                context.JumpTo = group;
        }
    }

    /// <summary>Runs another procedure, with this one's selection.</summary>
    public class CallProcedureAction : AbstractAction
    {
        public CoreProcedure ProcedureToExecute { get; set; }

        protected override void Run(ProcedureContext context)
        {
            var loaded = BoardCapsuleManager.CapsuleManager.LoadProcedure(BoardContext.Current.CurrentCapsule, ProcedureToExecute);
            if (loaded == null)
                throw new BoardClientException(string.Format(Localize.Me("The procedure '{0}' cannot be read."), ProcedureToExecute.Description));
            var inner = ClientProcedureRunner.RunSteps(loaded.First, context.Filters);
            context.Filters = inner.Filters;
            context.IsStopped = inner.IsStopped;
            context.Log.AddRange(inner.Log);
        }
    }

    /// <summary>Writes a line to a log file.</summary>
    public class WriteInLogAction : AbstractAction
    {
        public string FilePath { get; set; }

        public string CustomString { get; set; }

        protected override void Run(ProcedureContext context)
        {
            System.IO.File.AppendAllText(FilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + CustomString + Environment.NewLine);
            context.Log.Add(string.Format(Localize.Me("Written to {0}."), FilePath));
        }
    }

    /// <summary>Compares two text files line by line and writes the lines that differ to FilePath.</summary>
    public class CompareFileAction : AbstractAction
    {
        public string FilePath { get; set; }

        public string FilePath1 { get; set; }

        public string FilePath2 { get; set; }

        protected override void Run(ProcedureContext context)
        {
            var first = System.IO.File.ReadAllLines(FilePath1);
            var second = System.IO.File.ReadAllLines(FilePath2);
            var differences = Enumerable.Range(0, Math.Max(first.Length, second.Length))
                .Where(i => i >= first.Length || i >= second.Length || first[i] != second[i])
                .Select(i => string.Format("{0}: {1} | {2}", i + 1, i < first.Length ? first[i] : "", i < second.Length ? second[i] : "")).ToList();
            if (!string.IsNullOrEmpty(FilePath))
                System.IO.File.WriteAllLines(FilePath, differences);
            context.Log.Add(differences.Count == 0 ? Localize.Me("The files are the same.") : string.Format(Localize.Me("The files differ in {0} lines."), differences.Count));
        }
    }

    #endregion

    #region Screens, print and export

    /// <summary>Opens a screen of the current capsule (or of the capsule named).</summary>
    public class GoToScreenAction : AbstractAction
    {
        public Guid GoToScreenID { get; set; }

        public string CapsulePath { get; set; }

        protected override void Run(ProcedureContext context)
        {
            var capsule = BoardContext.Current.CurrentCapsule;
            if (!string.IsNullOrEmpty(CapsulePath) && (capsule == null || capsule.Path != CapsulePath))
                WorkspaceCommands.GoToCapsule.Execute(CapsulePath, BoardContext.Current.MainWindow);
            capsule = BoardContext.Current.CurrentCapsule;
            string name;
            if (capsule == null || !capsule.ScreenList.TryGetValue(GoToScreenID, out name))
                throw new BoardClientException(Localize.Me("The screen of the step is not in the capsule."));
            WorkspaceCommands.GoToScreen.Execute(name, BoardContext.Current.MainWindow);
            context.Log.Add(string.Format(Localize.Me("Screen {0} opened."), name));
        }
    }

    /// <summary>Opens a capsule of the server.</summary>
    public class GoToCapsuleAction : AbstractAction
    {
        public string CapsulePath { get; set; }

        protected override void Run(ProcedureContext context)
        {
            WorkspaceCommands.GoToCapsule.Execute(CapsulePath, BoardContext.Current.MainWindow);
            context.Log.Add(string.Format(Localize.Me("Capsule {0} opened."), CapsulePath));
        }
    }

    /// <summary>Prints the current screen.</summary>
    public abstract class AbstractPrintAction : AbstractAction
    {
        public PrintType PrintType { get; set; }

        /// <summary>The printer; null for the client's (ClientSettings.PrintSettings).</summary>
        public BoardPrintJobSettings PrintJobSettings { get; set; }
    }

    public class PrintScreenAction : AbstractPrintAction
    {
        protected override void Run(ProcedureContext context)
        {
            ProcedureSteps.CurrentScreen();
            new PrintManagerInfragistics(BoardContext.Current.CurrentScreen, PrintJobSettings, null).Print();
            context.Log.Add(string.Format(Localize.Me("Screen {0} printed."), BoardContext.Current.CurrentScreen.ScreenName));
        }
    }

    /// <summary>Writes the current screen to a file: a Word, PowerPoint or RTF document of its print pages, or the data of its layouts (Excel, as CSV).</summary>
    public abstract class AbstractExportAction : AbstractPrintAction
    {
        public string FilePath { get; set; }
    }

    public class ExportScreenAction : AbstractExportAction
    {
        protected override void Run(ProcedureContext context)
        {
            ProcedureSteps.CurrentScreen();
            if (PrintType == PrintType.Excel)
            {
                var lines = BoardContext.Current.CurrentScreen.PageDesigner.AllChildren.OfType<IBoardToolboxControlWithLayout>().Where(c => c.Layout != null)
                    .SelectMany(c => ProcedureSteps.LayoutToCsv(c.Layout.CoreLayout, context.Filters));
                System.IO.File.WriteAllLines(FilePath, lines);
            }
            else if (PrintType == PrintType.PowerPoint)
                DocumentGeneration.GeneratePPT(BoardContext.Current.CurrentScreen, FilePath);
            else if (PrintType == PrintType.Word)
                DocumentGeneration.GenerateWord(BoardContext.Current.CurrentScreen, OfficeVersion.NoOffice, FilePath);
            else
                DocumentGeneration.GenerateRTF(BoardContext.Current.CurrentScreen, FilePath);
            context.Log.Add(string.Format(Localize.Me("Screen exported to {0}."), FilePath));
        }
    }

    /// <summary>Writes what a layout computes to a CSV file (which Excel opens).</summary>
    public class LayoutExportAction : AbstractAction
    {
        public CoreLayout CoreLayout { get; set; }

        public string FilePath { get; set; }

        protected override void Run(ProcedureContext context)
        {
            System.IO.File.WriteAllLines(FilePath, ProcedureSteps.LayoutToCsv(CoreLayout, context.Filters));
            context.Log.Add(string.Format(Localize.Me("Layout exported to {0}."), FilePath));
        }
    }

    /// <summary>Opens an Office file with the shell (its add-in refreshes its data as it opens), or prints it.</summary>
    public class RefreshOfficeFilesAction : AbstractAction
    {
        public string FilePath { get; set; }

        public bool PrintFile { get; set; }

        public bool SaveFile { get; set; }

        /// <summary>Whether the file's data follow the procedure's selection.</summary>
        public bool ApplyDataSelection { get; set; }

        protected override void Run(ProcedureContext context)
        {
            if (ApplyDataSelection)
                BoardContext.Current.ClientFilters = Cloner.Clone(context.Filters);
            using (var process = Process.Start(new ProcessStartInfo(FilePath) { UseShellExecute = true, Verb = PrintFile ? "print" : "open" }))
            {
                if (process != null && SaveFile)
                    process.WaitForExit();
            }
            context.Log.Add(string.Format(Localize.Me("{0} refreshed."), FilePath));
        }
    }

    /// <summary>Sends the message body to every user's mailbox (and writes it to the folder, when one is given), for a screen.</summary>
    public class BroadcastingAction : AbstractAction
    {
        public Guid GoToScreenID { get; set; }

        public Guid SelectedDataViewID { get; set; }

        public Guid SelectedDWEmailBlockID { get; set; }

        /// <summary>The folder the messages are also written to; empty for none.</summary>
        public string FilePath { get; set; }

        /// <summary>The body, as the annotation window keeps it (a FlowDocument's XAML).</summary>
        public string MessageBody { get; set; }

        protected virtual string Body(ProcedureContext context)
        {
            return ProcedureSteps.PlainText(MessageBody);
        }

        protected override void Run(ProcedureContext context)
        {
            var body = Body(context);
            int users = Server.Broadcast(body);
            if (!string.IsNullOrEmpty(FilePath))
                System.IO.File.WriteAllText(Path.Combine(FilePath, "Broadcast " + DateTime.Now.ToString("yyyyMMdd HHmmss") + ".txt"), body);
            context.Log.Add(string.Format(Localize.Me("Message sent to {0} users."), users));
        }
    }

    /// <summary>A broadcast whose body is what a block of a data view of the screen computes.</summary>
    public class BroadcastingActionTXT : BroadcastingAction
    {
        public Guid SelectedDwEmailBodyBlockId { get; set; }

        protected override string Body(ProcedureContext context)
        {
            if (SelectedDwEmailBodyBlockId == Guid.Empty)
                return base.Body(context);
            var layout = ProcedureSteps.FindLayout(GoToScreenID, SelectedDataViewID);
            var core = Cloner.Clone(layout.CoreLayout);
            foreach (var id in core.Blocks.Keys.Where(k => k != SelectedDwEmailBodyBlockId).ToList())
                core.Blocks.Remove(id);
            return string.Join(Environment.NewLine, ProcedureSteps.LayoutToCsv(core, context.Filters));
        }
    }

    #endregion
}
