using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using BoardUtilities;
using BoardUtilities.Globalization;
using Procedures;
using Procedures.Action;
using Server = BoardServerInterface.BoardServerInterface;

namespace BoardCapsuleManager
{
    public static partial class CapsuleManager
    {
        /// <summary>The procedure as it is kept (in the capsule, or in its database on the server); null when there is none.</summary>
        public static string LoadProcedureString(Capsule capsule, CoreProcedure procedure)
        {
            if (procedure.ProcedureType == ProcedureType.Database)
                return Server.GetDatabaseProcedure(procedure.DefaultDatabase, procedure.Name);
            string text;
            return capsule != null && capsule.Procedures.TryGetValue(procedure.Name, out text) ? text : null;
        }

        /// <summary>The procedure with the text it was read from; null when it cannot be read.</summary>
        public static TypedPair<Procedure, string> LoadProcedure(Capsule capsule, CoreProcedure procedure)
        {
            var text = LoadProcedureString(capsule, procedure);
            if (string.IsNullOrEmpty(text))
                return null;
            try
            {
                var loaded = SerializationHelper.DeserializeProcedureFromString(text);
                loaded.Name = procedure.Name;
                loaded.Description = procedure.Description ?? loaded.Description;
                loaded.ProcedureType = procedure.ProcedureType;
                return new TypedPair<Procedure, string>(loaded, SerializationHelper.SerializeProcedureToString(loaded));
            }
            catch (Exception ex) when (ex is System.Runtime.Serialization.SerializationException || ex is System.Xml.XmlException || ex is InvalidCastException)
            {
                return null;
            }
        }

        /// <summary>Keeps the procedure (as its text): a capsule procedure in the capsule, which is saved when it has a place; a database one on the server.</summary>
        public static CoreProcedure SaveProcedure(Capsule capsule, Procedure procedure, string serializedProcedure)
        {
            var core = procedure.ToCoreProcedure();
            if (procedure.ProcedureType == ProcedureType.Database)
            {
                Server.SaveDatabaseProcedure(procedure.DefaultDatabase, procedure.Name, procedure.Description, serializedProcedure);
                return core;
            }
            if (capsule == null)
                throw new BoardClientException(Localize.Me("A capsule procedure needs an open capsule."));
            capsule.Procedures[procedure.Name] = serializedProcedure;
            int index = capsule.ProceduresList.IndexOf(core);
            if (index < 0)
                capsule.ProceduresList.Add(core);
            else
                core = capsule.ProceduresList[index];
            core.Description = procedure.Description;
            core.DefaultDatabase = procedure.DefaultDatabase;
            if (capsule.Path != null)
                SaveCapsule(capsule);
            return core;
        }

        public static void DeleteProcedure(Capsule capsule, CoreProcedure procedure)
        {
            if (procedure.ProcedureType == ProcedureType.Database)
                Server.DeleteDatabaseProcedure(procedure.DefaultDatabase, procedure.Name);
            else if (capsule != null)
                capsule.Procedures.Remove(procedure.Name);
        }

        /// <summary>The screen of the capsule of that name, drawn.</summary>
        public static Screen GetScreen(Capsule capsule, string screenName)
        {
            return OpenScreen(capsule, capsule.ScreenList.GetKey(screenName));
        }
    }
}

namespace BoardClientLibrary
{
    public partial class LockManager
    {
        private static string ProcedureKey(Capsule capsule, CoreProcedure procedure)
        {
            return procedure.ProcedureType == ProcedureType.Database
                ? string.Format("Procedure:{0}:{1}", procedure.DefaultDatabase, procedure.Name)
                : string.Format("Procedure:{0}:{1}", capsule == null ? null : capsule.Path, procedure.Name);
        }

        /// <summary>Takes the lock on a procedure to edit it; a database procedure is locked on the server, and false when another user edits it.</summary>
        public bool AddProcedure(Capsule capsule, CoreProcedure procedure)
        {
            lock (_heldLocks)
            {
                var key = ProcedureKey(capsule, procedure);
                if (_heldLocks.Contains(key))
                    return true;
                if (procedure.ProcedureType == ProcedureType.Database && !Server.ProcedureLock(procedure.DefaultDatabase, procedure.Name, true))
                    return false;
                _heldLocks.Add(key);
                return true;
            }
        }

        public void RemoveProcedure(Capsule capsule, CoreProcedure procedure)
        {
            if (procedure == null)
                return;
            lock (_heldLocks)
            {
                if (_heldLocks.Remove(ProcedureKey(capsule, procedure)) && procedure.ProcedureType == ProcedureType.Database && Server.IsConnected)
                    Server.ProcedureLock(procedure.DefaultDatabase, procedure.Name, false);
            }
        }
    }

    public static partial class WorkspaceCommands
    {
        /// <summary>Lets the user change the selection of a running procedure; its parameter is a ProcedureCommandsArgs.</summary>
        public static readonly RoutedUICommand OpenSelectWindowForProcedures = new RoutedUICommand("Select", "OpenSelectWindowForProcedures", typeof(WorkspaceCommands));

        /// <summary>Shows what a layout run from the debug window computed; its parameter is an ExecuteCustomDebugLayout.</summary>
        public static readonly RoutedUICommand RunDebugLayout = new RoutedUICommand("Run Debug Layout", "RunDebugLayout", typeof(WorkspaceCommands));

        /// <summary>Shows the debug window of a procedure paused at a step, until the user continues; its parameter is a DebugProcedureCommandsArgs.</summary>
        public static readonly RoutedUICommand DebugProcedure = new RoutedUICommand("Debug Procedure", "DebugProcedure", typeof(WorkspaceCommands));

        /// <summary>Shows the window of the running procedures; its parameter is the ProcedureWindowEnum of the procedure.</summary>
        public static readonly RoutedUICommand ShowProcedureRunning = new RoutedUICommand("Running Procedures", "ShowProcedureRunning", typeof(WorkspaceCommands));

        /// <summary>Opens the capsule of the server's tree at the path given as parameter, in place of the current one.</summary>
        public static readonly RoutedUICommand GoToCapsule = new RoutedUICommand("Go To Capsule", "GoToCapsule", typeof(WorkspaceCommands));
    }

    public static partial class BoardClientUtils
    {
        /// <summary>The elements of the type in the logical tree below the element.</summary>
        public static List<DependencyObject> FindLogicControl(DependencyObject element, Type type)
        {
            var found = new List<DependencyObject>();
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
            {
                if (type.IsInstanceOfType(child))
                    found.Add(child);
                found.AddRange(FindLogicControl(child, type));
            }
            return found;
        }

        /// <summary>The XAML of a document, as an annotation keeps it.</summary>
        public static string FromFlowDocToString(FlowDocument document)
        {
            return XamlWriter.Save(document);
        }

        /// <summary>The document of an annotation's XAML; an empty document for none.</summary>
        public static FlowDocument FromStringToFlowDoc(string xaml)
        {
            return string.IsNullOrEmpty(xaml) ? new FlowDocument() : (FlowDocument)XamlReader.Parse(xaml);
        }
    }

    public static partial class ReportingUtilities
    {
        /// <summary>The file types an export to Excel writes (the data of the layouts, as CSV).</summary>
        public static string GetExcelDialogFilter(bool withAllFiles)
        {
            return Localize.Me("Excel (*.csv)|*.csv") + (withAllFiles ? "|" + Localize.Me("All Files") + " (*.*)|*.*" : "");
        }

    }

    public partial class BoardServerService
    {

        public List<NexelConfiguration> GetNexelConfigurations(string databaseName)
        {
            return Server.GetNexelConfigurations(databaseName);
        }
    }
}

namespace BoardBaseClasses
{
    public partial class BoardContext
    {
        /// <summary>The procedure the user copied, to paste over another.</summary>
        public Procedure CopiedProcedure { get; set; }

        /// <summary>The procedure step the user copied, to paste over another.</summary>
        public ISimpleAction CopiedProcedureAction { get; set; }

        /// <summary>The layouts the debug window runs on the selection of a paused procedure.</summary>
        public List<DataViewLayout> WatchedLayouts { get; } = new List<DataViewLayout>();

        /// <summary>The folder the server keeps database backups in; empty for its default one.</summary>
        public string BackupDirectory
        {
            get { return IsConnected ? Server.GetBackupDirectory() : string.Empty; }
        }

        /// <summary>The licence type of the connected user's security profile, read once per connection.</summary>
        private LicenseType ProfileLicense
        {
            get { return Cached("PROFILELICENSE", () => Server.GetUserProfileLicense()); }
        }

        /// <summary>Only a Developer profile designs procedures.</summary>
        public bool DenyProcedureEditing
        {
            get { return ProfileLicense < LicenseType.Developer; }
        }

        /// <summary>Only a Developer profile designs layouts.</summary>
        public bool DenyLayout
        {
            get { return ProfileLicense < LicenseType.Developer; }
        }

        /// <summary>A Mobile or Valet profile cannot make selections.</summary>
        public bool DenySelect
        {
            get { return ProfileLicense < LicenseType.Board; }
        }
    }
}
