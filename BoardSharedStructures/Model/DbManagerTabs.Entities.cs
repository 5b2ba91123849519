using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BoardUtilities;

namespace BoardSharedStructures
{
    public partial class CoreEntity
    {
        /// <summary>The row template lists of the entity's members show by default.</summary>
        public string DefaultRowFormatter { get; set; }

        /// <summary>How full the entity is, in percent of its maximum item number.</summary>
        public int Saturation
        {
            get { return MaxItemNumber <= 0 ? 100 : (int)Math.Min(100, ItemNumber * 100L / MaxItemNumber); }
        }
    }

    public partial class Entity
    {
        /// <summary>The entity that replicates this one (0 for none).</summary>
        public int IdxReplicated { get; set; }
        /// <summary>The entity this one replicates (0 when it is not a replica).</summary>
        public int IdxOriginal { get; set; }
        /// <summary>Whether the members' descriptions are kept per language.</summary>
        public bool LangOn { get; set; }

        /// <summary>Whether the members have descriptions (a description width above 0).</summary>
        public bool IsDescriptionEnabled
        {
            get { return CoreEntity.DescWidth > 0; }
        }

        public string DefaultRowFormatter
        {
            get { return CoreEntity.DefaultRowFormatter; }
        }

        public bool HasLessAggregate
        {
            get { return LessAggregate.Count > 0; }
        }
    }

    public partial class DataDictionary
    {
        /// <summary>The member count above which lists read an entity's members from the server rather than keep them.</summary>
        public int EntitiesCutOff { get; set; }
        /// <summary>The version of the database's format (below 740 it has bimonths).</summary>
        public int DBVersion { get; set; }
        /// <summary>Whether the server keeps the entities' members in memory.</summary>
        public bool EntitiesBooster { get; set; }
        /// <summary>The names of each entity's row templates, by entity.</summary>
        public GenericSerializableHashtable<int, List<string>> EntityRowFormats { get; set; } = new GenericSerializableHashtable<int, List<string>>();

        public ReadOnlyCollection<Entity> Entities_NormalNoTemporal
        {
            get { return Entities_NormalAll.Where(e => !e.IsTime).ToList().AsReadOnly(); }
        }

        /// <summary>The most detailed active period (e.g. Day when the database has days).</summary>
        public ReadOnlyCollection<Entity> Roots_TemporalActive
        {
            get { return Entities_TemporalActive.Where(e => !e.LessAggregate.Any(l => GetEntity(l).IsTemporal)).ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<Entity> Roots_NoTemporal
        {
            get { return Roots_NormalAll.Where(e => !e.IsTime).ToList().AsReadOnly(); }
        }

        public Cube GetFirstCubeUsingEntity(int entityIdx)
        {
            return Cubes.FirstOrDefault(c => c.ContainsEntity(entityIdx));
        }
    }
}

namespace BoardSharedStructures.DBManagement
{
    /// <summary>How the server stores the combinations of a sparsity.</summary>
    public enum SparseModeEnum
    {
        Standard,
        Large
    }

    /// <summary>A set of sparse entities cube versions share: the combinations of their members the server stores.</summary>
    [Serializable]
    public class Sparsity
    {
        /// <summary>The entities' names, e.g. "City x Product".</summary>
        public string Name { get; set; }
        public SparseModeEnum SparsityType { get; set; }
        /// <summary>How many combinations it can hold.</summary>
        public int MaxItemNr { get; set; }
    }

    /// <summary>A change to a sparsity to save.</summary>
    [Serializable]
    public class SparsityOperation
    {
        public SparsityOperation(string sparsityName, int newMaxItemNumber, SparseModeEnum newSparsityType)
        {
            SparsityName = sparsityName;
            NewMaxItemNumber = newMaxItemNumber;
            NewSparsityType = newSparsityType;
        }

        public string SparsityName { get; set; }
        public int NewMaxItemNumber { get; set; }
        public SparseModeEnum NewSparsityType { get; set; }
    }
}
