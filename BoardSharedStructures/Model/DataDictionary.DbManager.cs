using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures.DBManagement;
using BoardSharedStructures.Grouping;

namespace BoardSharedStructures
{
    public partial class Entity : IIdxItem
    {
        /// <summary>The DB Manager group the entity is listed in, as the readers show it.</summary>
        public string AssignedGroup { get; set; }

        /// <summary>Whether the entity is one of the built-in periods (indexes up to 10), whose elements come from the time range rather than from loads.</summary>
        public bool IsDefaultTemporal
        {
            get { return IsTemporal && Idx <= 10; }
        }
    }

    public partial class Cube : IIdxItem
    {
        /// <summary>The entities of the cube's first version.</summary>
        public List<int> GetCubeEntityFirstVersionIdxs()
        {
            return Structure.ToList();
        }
    }

    public partial class DataDictionary
    {
        private List<DB_Group> _cubeGroups = new List<DB_Group>();

        /// <summary>The groups the DB Manager lists the cubes in; while none is defined, one group holds every cube.</summary>
        public List<DB_Group> CubeGroups
        {
            get
            {
                if (_cubeGroups.Count == 0 && Cubes.Count > 0)
                    _cubeGroups.Add(new DB_Group("Main group") { Items = Cubes.Select(c => c.Idx).ToList() });
                return _cubeGroups;
            }
            set { _cubeGroups = value ?? new List<DB_Group>(); }
        }

        /// <summary>The entities in the order the DB Manager lists them: tree by tree, each from its most aggregate level down.</summary>
        public List<Entity> EntitiesDisplayFlatListForDBManager
        {
            get { return GetEntityTreeAsList(e => false).ToList(); }
        }

        /// <summary>Every entity, by index.</summary>
        public List<Entity> Entities_NormalAll
        {
            get { return Entities.Values.OrderBy(e => e.Idx).ToList(); }
        }
    }

    public static class DbManagerExtensions
    {
        /// <summary>Whether the table has the key (the Hashtable form of ContainsKey).</summary>
        public static bool Contains<TKey, TValue>(this BoardUtilities.GenericSerializableHashtable<TKey, TValue> table, TKey key)
        {
            return table.ContainsKey(key);
        }
    }
}

namespace BoardSharedStructures
{
    /// <summary>What a cube's values are.</summary>
    public enum DataTypeEnum
    {
        Numeric,
        Amount,
        Volume,
        Time,
        Seconds,
        Date
    }

    public partial class Cube
    {
        public DataTypeEnum DataType { get; set; }
    }
}

namespace BoardSharedStructures
{
    /// <summary>A version of a cube: the entities it is stored by, and the data-mart protocol of a relational one.</summary>
    [System.Serializable]
    public partial class CubeVersion
    {
        public short VersionNumber { get; set; }
        public List<Dimension> Dimensions { get; set; } = new List<Dimension>();
        /// <summary>The ROLAP protocol of a version kept in an SQL table; 0 for none.</summary>
        public int ProtocolIdx { get; set; }
    }

    [System.Serializable]
    public partial class Dimension
    {
        public int EntityIdx { get; set; }
    }

    public partial class Cube
    {
        public CubeVersionCollection Version { get; set; } = new CubeVersionCollection();

        /// <summary>A version of the cube; while none is defined, version 1 is the cube's structure.</summary>
        public CubeVersion ExtractVersion(short version)
        {
            return Version.Contains(version) ? Version[version]
                : new CubeVersion { VersionNumber = version, Dimensions = Structure.Select(e => new Dimension { EntityIdx = e }).ToList() };
        }
    }

    /// <summary>What the server gives for a layout it computed.</summary>
    public partial class LayoutResponse
    {
    }
}
