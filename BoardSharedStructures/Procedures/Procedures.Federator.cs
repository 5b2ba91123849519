using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BoardSharedStructures;
using BoardSharedStructures.Grouping;
using BoardUtilities;

namespace Procedures
{
    /// <summary>The kinds of procedure.</summary>
    public enum ProcedureType
    {
        Standard,
        Federator
    }

    /// <summary>A procedure: its groups of actions, run in order on its database.</summary>
    [Serializable]
    public partial class Procedure : Group<Action.ActionsGroup>
    {
        public string Name { get; set; }
        public string DefaultDatabase { get; set; }
        public ProcedureType ProcedureType { get; set; }
    }

    /// <summary>Runs procedures from the client: each action on the server, in order.</summary>
}

namespace Procedures.Action
{
    /// <summary>An action of a procedure, run on a database.</summary>
    public interface ISimpleAction : IItem
    {
        string DatabaseName { get; set; }
    }

    [Serializable]
    public partial class ActionsGroup : Group<ISimpleAction>
    {
        public IList ObservableCollection
        {
            get { return AdvancedObservableDataModel.ObservableCollection; }
        }
    }

    /// <summary>
    /// Reads an OLAP cube of a connection into the database: the dimensions included become entities (with the levels
    /// chosen), its measures cubes; the forced base entities structure the cubes, the forced measures are read too.
    /// </summary>
    [Serializable]
    public partial class MdxAction : ISimpleAction, INotifyPropertyChanged
    {
        public string DatabaseName { get; set; }
        public string ConnectionName { get; set; }
        public string CubeName { get; set; }
        /// <summary>Whether the connection is to SAP Business Warehouse (else to MS Analysis Services).</summary>
        public bool IsBW { get; set; }
        /// <summary>The dimensions included, each with the hierarchies (levels) chosen.</summary>
        public Dictionary<string, List<string>> IncludedEntities { get; set; } = new Dictionary<string, List<string>>();
        public List<StringWrapper> ForcedBaseEntities { get; set; } = new List<StringWrapper>();
        public List<StringWrapper> ForcedMeasures { get; set; } = new List<StringWrapper>();

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyForcedBaseEntities()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ForcedBaseEntities"));
        }
    }
}

namespace BoardUtilities
{
    public static partial class SerializationHelper
    {
        public static string SerializeProcedureToString(Procedures.Procedure procedure)
        {
            return SerializeToString(procedure);
        }

        public static Procedures.Procedure DeserializeProcedureFromString(string text)
        {
            using (var stream = new System.IO.MemoryStream(Convert.FromBase64String(text)))
                return (Procedures.Procedure)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stream);
        }
    }
}
