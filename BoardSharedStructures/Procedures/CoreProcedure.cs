using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BoardUtilities;
using Procedures;

namespace Procedures
{
    /// <summary>Where a procedure is kept: in the capsule, or in a database on the server.</summary>
    public enum ProcedureType
    {
        Capsule,
        Database,
        /// <summary>Either kind (no kind chosen).</summary>
        All,
        CapsuleStoredProcedure = Capsule,
        DatabaseStoredProcedure = Database,
        /// <summary>A procedure of the capsule's objects, which may act on any database.</summary>
        Object = Capsule,
        /// <summary>The DB Manager's federator procedure of a database (its MDX actions).</summary>
        Federator = All + 1
    }

    /// <summary>What happens when the procedure is started while another one of this client runs.</summary>
    public enum ProcedureBehaviours
    {
        /// <summary>It waits for the running one to end.</summary>
        Queue,
        /// <summary>It runs at once, beside the other.</summary>
        Parallel
    }

    /// <summary>How the window that follows a running procedure behaves.</summary>
    public enum ProcedureWindowEnum
    {
        OpenWindow,
        ItemsLoad,
        EndProcedureMustNotClose
    }

    /// <summary>A procedure as its lists name it: its key (Name), the text users see (Description), its kind and database.</summary>
    [Serializable]
    public class CoreProcedure : ICloneable
    {
        public CoreProcedure() { }

        public CoreProcedure(string name, string description, string defaultDatabase, ProcedureType procedureType)
        {
            Name = name;
            Description = description;
            DefaultDatabase = defaultDatabase;
            ProcedureType = procedureType;
        }

        public CoreProcedure(CoreProcedure source) : this(source.Name, source.Description, source.DefaultDatabase, source.ProcedureType) { }

        public string Name { get; set; }

        public string Description { get; set; }

        public string DefaultDatabase { get; set; }

        public ProcedureType ProcedureType { get; set; }

        /// <summary>The same procedure: the same key and kind.</summary>
        public override bool Equals(object obj)
        {
            var other = obj as CoreProcedure;
            return other != null && other.Name == Name && other.ProcedureType == ProcedureType;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ (int)ProcedureType;
        }

        public override string ToString()
        {
            return Description ?? Name;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>The procedure a screen or a data view runs when it opens.</summary>
    [Serializable]
    public class OnOpenCoreProcedure : CoreProcedure
    {
        public OnOpenCoreProcedure() { }

        public OnOpenCoreProcedure(CoreProcedure procedure) : base(procedure) { }

        /// <summary>Whether it runs before the layouts of the screen are drawn (else after).</summary>
        public bool ExecuteBeforeLayouts { get; set; }
    }

    /// <summary>The procedure a screen runs when it closes.</summary>
    [Serializable]
    public class OnCloseCoreProcedure : CoreProcedure
    {
        public OnCloseCoreProcedure() { }

        public OnCloseCoreProcedure(CoreProcedure procedure) : base(procedure) { }

        /// <summary>Whether it runs only when the screen was changed.</summary>
        public bool ExecuteOnlyOnChanged { get; set; }
    }

    /// <summary>The procedure a pager runs when an element is selected on it.</summary>
    [Serializable]
    public class PagerTriggerCoreProcedure : CoreProcedure
    {
        public PagerTriggerCoreProcedure() { }

        public PagerTriggerCoreProcedure(CoreProcedure procedure) : base(procedure) { }

        /// <summary>Whether the layouts are not refreshed after the selection, the procedure refreshing them.</summary>
        public bool DisableLayoutRefresh { get; set; } = true;

        /// <summary>Whether it runs also when the pager's selection is reset.</summary>
        public bool RefreshAlsoOnReset { get; set; } = true;
    }

    /// <summary>A pager of a screen that runs a procedure when an element is selected on it.</summary>
    public interface IPagerWithTrigger
    {
        PagerTriggerCoreProcedure OnSelectCoreProcedure { get; set; }
    }

    /// <summary>A data view of a screen that runs a procedure when it opens.</summary>
    public interface IDataViewWithTrigger
    {
        OnOpenCoreProcedure OnOpenCoreProcedure { get; set; }
    }
}

namespace BoardSharedStructures
{
    public partial class Capsule
    {
        [OptionalField]
        private List<CoreProcedure> _proceduresList = new List<CoreProcedure>();

        [OptionalField]
        private GenericSerializableHashtable<string, string> _procedures = new GenericSerializableHashtable<string, string>();

        /// <summary>The procedures kept in the capsule.</summary>
        public List<CoreProcedure> ProceduresList
        {
            get { return _proceduresList ?? (_proceduresList = new List<CoreProcedure>()); }
        }

        /// <summary>The procedures kept in the capsule, serialized (SerializationHelper.SerializeProcedureToString), by name.</summary>
        public GenericSerializableHashtable<string, string> Procedures
        {
            get { return _procedures ?? (_procedures = new GenericSerializableHashtable<string, string>()); }
        }
    }

    public partial class Screen
    {
        [OptionalField]
        private OnOpenCoreProcedure _onOpenProcedure;

        /// <summary>The procedure the screen runs when it opens; null for none.</summary>
        public OnOpenCoreProcedure OnOpenProcedure
        {
            get { return _onOpenProcedure; }
            set { _onOpenProcedure = value; }
        }
    }
}
