using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using BoardSharedStructures.Security;
using BoardUtilities;

namespace BoardSharedStructures
{
    public partial class DataDictionary
    {
        /// <summary>The database's rules, by index.</summary>
        public RulesList RulesList { get; set; } = new RulesList();

        /// <summary>The names of the expressions saved from layouts' blocks.</summary>
        public List<string> Expressions
        {
            get { return Cubes.Where(c => c.IsExpression).Select(c => c.Extended).ToList(); }
        }

        /// <summary>The enabled entities, tree by tree from the most aggregate level down.</summary>
        public ReadOnlyCollection<Entity> Entities_Normal
        {
            get { return GetEntityTreeAsList(e => !e.Enabled).ToList().AsReadOnly(); }
        }

        /// <summary>The enabled entities users may see.</summary>
        public ReadOnlyCollection<Entity> Entities_Normal__UserView
        {
            get { return Entities_Normal.Where(e => e.AllowUserView).ToList().AsReadOnly(); }
        }

        /// <summary>The entities of the time hierarchy.</summary>
        public ReadOnlyCollection<Entity> Entities_TemporalAll
        {
            get { return Entities.Values.Where(e => e.IsTime).OrderBy(e => e.Idx).ToList().AsReadOnly(); }
        }

        /// <summary>The periods of the time hierarchy (year, month...).</summary>
        public ReadOnlyCollection<Entity> Entities_TemporalActive
        {
            get { return Entities_TemporalAll.Where(e => e.IsTemporal).ToList().AsReadOnly(); }
        }

        public ICube GetCubeFromIdx(int idx)
        {
            return GetCube(idx);
        }

        public Cube GetCube(string name)
        {
            return Cubes.FirstOrDefault(c => c.Name == name);
        }

        /// <summary>Whether the members of one entity aggregate into those of the other, directly or through others (an entity into itself too).</summary>
        public bool AggregatesInto(int from, int to)
        {
            var entity = GetEntity(from);
            return from == to || (entity != null && entity.MoreAggregate.Any(parent => AggregatesInto(parent, to)));
        }
    }

    /// <summary>Rule names by index; an unknown index reads as null.</summary>
    [Serializable]
    public class RulesList : GenericSerializableHashtable<int, string>
    {
        public RulesList() { }

        protected RulesList(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public new string this[int idx]
        {
            get { string name; return TryGetValue(idx, out name) ? name : null; }
            set { base[idx] = value; }
        }

        /// <summary>The index of the rule of that name; 0 when there is none.</summary>
        public int GetKey(string name)
        {
            return this.FirstOrDefault(r => r.Value == name).Key;
        }
    }

    public static class EntityListExtensions
    {
        /// <summary>The entities of the time hierarchy that are calendars rather than periods.</summary>
        public static IEnumerable<Entity> CalendarEntities(this IEnumerable<Entity> entities)
        {
            return entities.Where(e => e.IsTime && !e.IsTemporal);
        }
    }

    public partial class Entity : BoardBaseClasses.BoardBindableClass
    {
        public string Name
        {
            get { return CoreEntity.Name; }
        }

        /// <summary>Whether the other entity aggregates directly into this one (e.g. Year of Month).</summary>
        public bool IsAncestor(Entity other)
        {
            return other != null && LessAggregate.Contains(other.Idx);
        }

        /// <summary>The cubes whose structure reaches the entity.</summary>
        public List<Cube> GetRelatedCubes(DataDictionary dataDictionary)
        {
            return dataDictionary.Cubes.Where(c => c.Structure.Any(s => dataDictionary.AggregatesInto(s, Idx))).ToList();
        }
    }

    public interface ICube
    {
        int Idx { get; }
    }

    public partial class Cube : ICube
    {
        public bool Hidden { get; set; }

        public CubeAccessMode CubeAccessMode { get; set; }

        /// <summary>Whether the cube is an expression saved from a layout's block, computed rather than stored.</summary>
        public bool IsExpression { get; set; }

        /// <summary>The group the cube is listed under, and its place there.</summary>
        public string AssignedGroup { get; set; }
        public int AssignedPosition { get; set; }

        public bool HasSameStructure(Cube other)
        {
            return other != null && Structure.OrderBy(e => e).SequenceEqual(other.Structure.OrderBy(e => e));
        }
    }
}

namespace BoardSharedStructures.Security
{
    /// <summary>What a profile lets its users do with a cube.</summary>
    public enum CubeAccessMode
    {
        None,
        AccessDenied,
        Blocked
    }
}

namespace BoardBaseClasses
{
    /// <summary>A data object whose properties can be bound, through property change notification.</summary>
    [Serializable]
    public class BoardBindableClass : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
