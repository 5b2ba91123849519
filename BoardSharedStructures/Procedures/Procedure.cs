using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardSharedStructures.Grouping;
using Procedures.Action;

namespace Procedures.Action
{
    /// <summary>A step of a procedure, or a group of steps: what the call stack of a running procedure holds.</summary>
    public interface IAction
    {
        Guid ID { get; set; }
    }

    /// <summary>A step of a procedure.</summary>
    public interface ISimpleAction : IAction, IItem, ICloneable
    {
        /// <summary>The database the step acts on.</summary>
        string DatabaseName { get; set; }

        /// <summary>What the step does, as the procedure's list shows it.</summary>
        string Detail { get; set; }

        bool IsDisabled { get; set; }

        bool IsBreakpointEnabled { get; set; }

        /// <summary>Runs the step; without a context (the Test button) it runs on the current selection of its database.</summary>
        void Execute(ProcedureContext context);

        ProcedureExecutionSide GetProcedureExecutionSide();

        /// <summary>The step's Detail as its settings give it now.</summary>
        string RefreshActionDetail(Procedure procedure, DataDictionary dataDictionary);
    }

    /// <summary>A group of steps; a go-to-group step jumps to the first step of a group.</summary>
    public class ActionsGroup : Group<ISimpleAction>, IAction
    {
        public ActionsGroup() { }

        public ActionsGroup(string description) : base(description) { }

        public Guid ID { get; set; } = Guid.NewGuid();

        /// <summary>The steps, in the form procedures are kept in.</summary>
        public List<ISimpleAction> Actions
        {
            get { return AdvancedObservableDataModel.ObservableDataModel.ToList(); }
            set
            {
                AdvancedObservableDataModel.ObservableDataModel.Clear();
                foreach (var action in value ?? new List<ISimpleAction>())
                    AdvancedObservableDataModel.ObservableDataModel.Add(action);
            }
        }

        public void Remove(ISimpleAction action)
        {
            AdvancedObservableDataModel.ObservableDataModel.Remove(action);
        }
    }
}

namespace Procedures
{
    /// <summary>Whether a step runs in the client or on the server.</summary>
    public enum ProcedureExecutionSide
    {
        Client,
        Server
    }

    /// <summary>A procedure: its groups of steps, run one after the other.</summary>
    public class Procedure : GroupContainer<ISimpleAction, ActionsGroup>, ICloneable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The key the procedure is kept under.</summary>
        public string Name { get; set; }

        /// <summary>The name users see.</summary>
        public string Description { get; set; }

        public string DefaultDatabase { get; set; }

        public ProcedureType ProcedureType { get; set; }

        public ProcedureBehaviours ProcedureBehaviour { get; set; }

        public ProcedureWindowEnum ProcedureWindowEnum { get; set; }

        /// <summary>The groups, in the form procedures are kept in.</summary>
        public List<ActionsGroup> Groups
        {
            get { return AdvancedObservableDataModel.ObservableDataModel.ToList(); }
            set
            {
                Clear();
                foreach (var group in value ?? new List<ActionsGroup>())
                    AdvancedObservableDataModel.ObservableDataModel.Add(group);
            }
        }

        /// <summary>The group of that ID; null when there is none.</summary>
        public ActionsGroup GetGroup(Guid id)
        {
            return AdvancedObservableDataModel.ObservableDataModel.FirstOrDefault(g => g.ID == id);
        }

        /// <summary>Removes every group and step.</summary>
        public void Clear()
        {
            AdvancedObservableDataModel.ObservableDataModel.Clear();
        }

        public CoreProcedure ToCoreProcedure()
        {
            return new CoreProcedure(Name, Description, DefaultDatabase, ProcedureType);
        }

        /// <summary>A copy through the form the procedure is kept in.</summary>
        public object Clone()
        {
            return SerializationHelper.DeserializeProcedureFromString(SerializationHelper.SerializeProcedureToString(this));
        }

        /// <summary>Tells the procedure's views that its steps changed.</summary>
        public void NotifyChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AdvancedObservableDataModel"));
        }
    }

    /// <summary>The state of a running procedure: its selection, the steps left (the call stack) and what its steps asked for.</summary>
    public class ProcedureContext
    {
        public ProcedureContext(Procedure procedure, ClientFilters filters)
        {
            Procedure = procedure;
            Filters = filters ?? new ClientFilters();
        }

        public Procedure Procedure { get; set; }

        /// <summary>The selection the steps run with, which the selection steps change.</summary>
        public ClientFilters Filters { get; set; }

        /// <summary>The path to the step that runs next: its group, then the step (on top).</summary>
        public Stack<IAction> CallStack { get; } = new Stack<IAction>();

        /// <summary>The selections the steps saved, by name.</summary>
        public Dictionary<string, ClientFilters> SavedSelections { get; } = new Dictionary<string, ClientFilters>();

        /// <summary>How many times each go-to-group step jumped, by its ID.</summary>
        public Dictionary<Guid, int> Iterations { get; } = new Dictionary<Guid, int>();

        /// <summary>The group a step asked to go to; the runner goes there after it.</summary>
        public Guid? JumpTo { get; set; }

        /// <summary>Set when a step or the user stopped the procedure.</summary>
        public bool IsStopped { get; set; }

        /// <summary>Whether the runner pauses before the next step (the debug window's Next).</summary>
        public bool IsStepping { get; set; }

        /// <summary>What the steps did, one line each.</summary>
        public List<string> Log { get; } = new List<string>();

        /// <summary>Moves the call stack to the step after the one on top, or to the first step of the group a step went to.</summary>
        public void Advance()
        {
            var action = (ISimpleAction)CallStack.Pop();
            var group = (ActionsGroup)CallStack.Pop();
            var groups = Procedure.AdvancedObservableDataModel.ObservableDataModel;
            if (JumpTo.HasValue)
            {
                var target = Procedure.GetGroup(JumpTo.Value);
                if (target == null)
                    throw new BoardClientException(Localize.Me("A step goes to a group the procedure does not have."));
                PushFirstFrom(groups.IndexOf(target));
                return;
            }
            var steps = group.AdvancedObservableDataModel.ObservableDataModel;
            int next = steps.IndexOf(action) + 1;
            if (next > 0 && next < steps.Count)
            {
                CallStack.Push(group);
                CallStack.Push(steps[next]);
            }
            else
                PushFirstFrom(groups.IndexOf(group) + 1);
        }

        /// <summary>Puts the first step of the first group from that place on that has steps on the call stack (none: the procedure ends).</summary>
        public void PushFirstFrom(int groupIndex)
        {
            var groups = Procedure.AdvancedObservableDataModel.ObservableDataModel;
            var group = groups.Skip(Math.Max(0, groupIndex)).FirstOrDefault(g => g.AdvancedObservableDataModel.Count > 0);
            if (group == null)
                return;
            CallStack.Push(group);
            CallStack.Push(group.AdvancedObservableDataModel.ObservableDataModel[0]);
        }

        /// <summary>The selection of the database: the procedure's one when it has it, else the context's.</summary>
        public List<UserSelection> SelectionsOf(string databaseName)
        {
            List<UserSelection> selections;
            if (!Filters.Selections.TryGetValue(databaseName, out selections) || selections == null)
                Filters.Selections[databaseName] = selections = new List<UserSelection>();
            return selections;
        }
    }
}
