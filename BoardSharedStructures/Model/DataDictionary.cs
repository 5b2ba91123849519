using System;
using System.Collections.Generic;
using System.Linq;
using BoardSilverlightSharedStructures;
using BoardUtilities;

namespace BoardSilverlightSharedStructures
{
    /// <summary>An entity as the hierarchy graphs draw it: its place among the entities it aggregates into.</summary>
    public interface IEntity
    {
        int Idx { get; }

        /// <summary>1 for the most detailed entity of its tree, one more for each aggregation above it.</summary>
        int Level { get; }

        bool Enabled { get; }

        string Description { get; }

        /// <summary>Whether the entity is an active period of the time hierarchy.</summary>
        bool IsTemporal { get; }

        /// <summary>Whether the entity belongs to the time hierarchy.</summary>
        bool IsTime { get; }

        bool AllowUserView { get; }

        /// <summary>Where the entity stands across its tree, from 0 to 1, for drawing the hierarchy.</summary>
        float HPos { get; }

        /// <summary>Whether the entity has no relation to another entity.</summary>
        bool IsStandAlone { get; }

        /// <summary>The entities this one aggregates into (e.g. City gives Region).</summary>
        List<IEntity> GetMoreAggregates(IDataDictionary dataDictionary);

        /// <summary>The entities that aggregate into this one (e.g. Region gives City).</summary>
        List<IEntity> GetLessAggregates(IDataDictionary dataDictionary);
    }

    public interface IDataDictionary
    {
        IEntity GetEntityFromIdx(int idx);
    }
}

namespace BoardSharedStructures
{
    /// <summary>The stored part of an entity, as the server keeps it.</summary>
    [Serializable]
    public partial class CoreEntity
    {
        public int Idx { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>How many elements the entity has.</summary>
        public int ItemNumber { get; set; }
        /// <summary>How many elements it can hold.</summary>
        public int MaxItemNumber { get; set; }
        /// <summary>Whether users may see the entity in their selections.</summary>
        public bool AllowUserView { get; set; } = true;
        /// <summary>How the entity's elements are shown.</summary>
        public DisplayEnum Display { get; set; }
        /// <summary>Characters of the code and of the description that lists show.</summary>
        public int CodeWidth { get; set; } = 8;
        public int DescWidth { get; set; } = 30;
    }

    public enum DisplayEnum
    {
        CodeAndDesc,
        OnlyCode,
        CODE_ONLY = OnlyCode,
        OnlyDescription,
        DESC_ONLY = OnlyDescription,
        ByType = OnlyCode,
        ByDesc = OnlyDescription,
        /// <summary>The entity stands for the total of its members (the ALL entry of the lists).</summary>
        Sum
    }

    /// <summary>A dimension of a database (Day, Month, City, Region, Product...), with its place in the hierarchies.</summary>
    [Serializable]
    public partial class Entity : IEntity
    {
        public CoreEntity CoreEntity { get; set; } = new CoreEntity();

        public int Idx
        {
            get { return CoreEntity.Idx; }
            set { CoreEntity.Idx = value; }
        }

        public string Description
        {
            get { return CoreEntity.Description; }
            set { CoreEntity.Description = value; }
        }

        /// <summary>The description with the element count, as lists show an entity; setting it names the entity.</summary>
        public string Extended
        {
            get { return string.Format("{0} ({1})", CoreEntity.Description, CoreEntity.ItemNumber); }
            set { CoreEntity.Description = value; }
        }

        /// <summary>Whether the entity is an active period of the time hierarchy.</summary>
        public bool IsTemporal { get; set; }

        /// <summary>Whether the entity belongs to the time hierarchy.</summary>
        public bool IsTime { get; set; }

        public bool AllowUserView
        {
            get { return CoreEntity.AllowUserView; }
        }

        public float HPos { get; set; }

        public bool Enabled { get; set; } = true;

        /// <summary>Whether the client keeps the entity's elements once read; large entities are searched on the server.</summary>
        public bool Caching { get; set; } = true;

        /// <summary>The hierarchy the entity belongs to; 0 when it has no relation.</summary>
        public int Tree { get; set; }

        public int Level { get; set; } = 1;

        /// <summary>The entities this one aggregates into.</summary>
        public List<int> MoreAggregate { get; set; } = new List<int>();

        /// <summary>The entities that aggregate into this one.</summary>
        public List<int> LessAggregate { get; set; } = new List<int>();

        public bool IsStandAlone
        {
            get { return MoreAggregate.Count == 0 && LessAggregate.Count == 0; }
        }

        public List<IEntity> GetMoreAggregates(IDataDictionary dataDictionary)
        {
            return MoreAggregate.Select(dataDictionary.GetEntityFromIdx).ToList();
        }

        public List<IEntity> GetLessAggregates(IDataDictionary dataDictionary)
        {
            return LessAggregate.Select(dataDictionary.GetEntityFromIdx).ToList();
        }

        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>A member of an entity.</summary>
    [Serializable]
    public partial class Element
    {
        public Element() { }

        public Element(int idx, string code, string description)
        {
            Idx = idx;
            Code = code;
            Description = description;
        }

        public int Idx { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>A measure stored by some entities (its structure), e.g. Revenue by Month, City and Product.</summary>
    [Serializable]
    public partial class Cube
    {
        public int Idx { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>The entities the cube is stored by.</summary>
        public List<int> Structure { get; set; } = new List<int>();

        public string Extended
        {
            get { return Description; }
            set { Description = value; }
        }

        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>The structure of a database: its entities, their hierarchies and its cubes.</summary>
    [Serializable]
    public partial class DataDictionary : IDataDictionary
    {
        public DataDictionary() { }

        public DataDictionary(string databaseName)
        {
            DatabaseName = databaseName;
        }

        public string DatabaseName { get; set; }

        public GenericSerializableHashtable<int, Entity> Entities { get; set; } = new GenericSerializableHashtable<int, Entity>();

        public List<Cube> Cubes { get; set; } = new List<Cube>();

        public Entity GetEntity(int idx)
        {
            Entity entity;
            return Entities.TryGetValue(idx, out entity) ? entity : null;
        }

        public IEntity GetEntityFromIdx(int idx)
        {
            return GetEntity(idx);
        }

        public Cube GetCube(int idx)
        {
            return Cubes.FirstOrDefault(c => c.Idx == idx);
        }

        /// <summary>The entities tree by tree, each from its most aggregate level down, leaving out those the filter excludes.</summary>
        public IEnumerable<Entity> GetEntityTreeAsList(Func<Entity, bool> exclude)
        {
            return Entities.Values.Where(e => !exclude(e)).OrderBy(e => e.Tree == 0).ThenBy(e => e.Tree).ThenByDescending(e => e.Level).ThenBy(e => e.Idx);
        }
    }
}
