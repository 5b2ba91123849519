// Members of the database model that the procedure steps read (cube versions, trees, the ALL entity).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BoardSharedStructures
{
    public partial class CubeVersion
    {
        /// <summary>The size of the version, as the server measures it (log of its cells).</summary>
        public int SizeLog { get; set; }
    }

    /// <summary>The order an entity lists its members in.</summary>
    public enum SortByEnum
    {
        SortByNumberAsc
    }

    public partial class Entity
    {
        public Entity() { }

        /// <summary>An entity made by the client (e.g. the ALL entry of the tree lists), with the settings the server gives an entity.</summary>
        public Entity(int idx, string description, int itemNumber, int maxItemNumber, int tree, int level, SortByEnum sortBy, DisplayEnum display,
            bool isTemporal, bool allowUserView, bool enabled, bool caching, int codeWidth, int descWidth, int moreAggregate, int lessAggregate,
            float hPos, int reserved1, int reserved2, bool isTime, string name, bool reserved3, bool reserved4, string assignedGroup)
        {
            CoreEntity = new CoreEntity { Idx = idx, Name = string.IsNullOrEmpty(name) ? description : name, Description = description, ItemNumber = itemNumber, MaxItemNumber = maxItemNumber, AllowUserView = allowUserView, Display = display };
            if (codeWidth > 0) CoreEntity.CodeWidth = codeWidth;
            if (descWidth > 0) CoreEntity.DescWidth = descWidth;
            Tree = tree;
            Level = level;
            SortBy = sortBy;
            IsTemporal = isTemporal;
            IsTime = isTime;
            Enabled = enabled;
            Caching = caching;
            HPos = hPos;
            if (moreAggregate > 0) MoreAggregate.Add(moreAggregate);
            if (lessAggregate > 0) LessAggregate.Add(lessAggregate);
            AssignedGroup = assignedGroup;
        }

        public SortByEnum SortBy { get; set; }
    }

    public partial class DataDictionary
    {
        /// <summary>The bottom entity of each hierarchy, which stands for the hierarchy in the DB Manager's lists.</summary>
        public List<Entity> TreesForDBManager
        {
            get { return Entities.Values.Where(e => e.Tree > 0 && e.LessAggregate.Count == 0).OrderBy(e => e.Tree).ToList(); }
        }

        /// <summary>The cubes with more than one version.</summary>
        public List<Cube> CubesWithVariations
        {
            get { return Cubes.Where(c => c.Version.Count > 1).ToList(); }
        }

        /// <summary>Each version of the cube as CubeDimensionsToString shows it; the first version when none is defined.</summary>
        public List<string> CubeVersionsToString(Cube cube)
        {
            var versions = cube.Version.Count > 0 ? cube.Version.ToList() : new List<CubeVersion> { cube.ExtractVersion(1) };
            return versions.Select(CubeDimensionsToString).ToList();
        }

        /// <summary>"2: Month, City": the version's number and the entities it is stored by.</summary>
        public string CubeDimensionsToString(CubeVersion version)
        {
            return version.VersionNumber + ": " + string.Join(", ", version.Dimensions.Select(d => GetEntity(d.EntityIdx)).Where(e => e != null).Select(e => e.Description));
        }

        public CubeVersion CubeVersionFromString(Cube cube, string text)
        {
            var versions = cube.Version.Count > 0 ? cube.Version.ToList() : new List<CubeVersion> { cube.ExtractVersion(1) };
            return versions.FirstOrDefault(v => CubeDimensionsToString(v) == text);
        }
    }
}
