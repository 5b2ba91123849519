using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BoardBaseClasses;
using BoardSharedStructures.DBManagement;
using BoardUtilities;

namespace BoardSharedStructures
{
    /// <summary>How a cube of the big-data engine keeps its sparse combinations.</summary>
    public enum CubeSparsityLevel
    {
        LOW_SPARSITY,
        MEDIUM_SPARSITY,
        HIGH_SPARSITY,
        ByEntityAndTuple
    }

    /// <summary>How a cube of the big-data engine keeps its versions.</summary>
    public enum CubeVersioningLevel
    {
        LOW_VERSIONING,
        MEDIUM_VERSIONING,
        HIGH_VERSIONING,
        ByDataVersionAndTuple
    }

    /// <summary>Whether the server fills the new versions of a cube from its first version, or leaves them empty.</summary>
    public enum CubeVersionsCreationMode
    {
        Default,
        EMPTY
    }

    /// <summary>The storage modes of a cube (Cube.BigDataMode): 0 is the standard engine (HBMP), not the big-data one.</summary>
    public static class BigDataModeEnum
    {
        public const short NotApplicable = 0;
        public const short HBMP = NotApplicable;
        public const short BigData = 1;
    }

    public partial class Cube : BoardBindableClass
    {
        private static int _lastNewIdx;

        /// <summary>0 for a cube of the standard engine, BigDataModeEnum.BigData for one of the big-data engine.</summary>
        public short BigDataMode { get; set; }
        public CubeSparsityLevel SparsityLevel { get; set; }
        public CubeVersioningLevel VersioningLevel { get; set; }
        /// <summary>A cube the server made for itself (e.g. for a forecast): one version, fixed type and structure.</summary>
        public bool IsRubberCube { get; set; }
        /// <summary>The entity an MXC cube counts the members of.</summary>
        public int MXCEntityIdx { get; set; }
        /// <summary>The file extension of a binary cube's documents.</summary>
        public string BLOBExtension { get; set; }
        public HashSet<VarianceModeEnum> VarianceModeList { get; set; } = new HashSet<VarianceModeEnum>();

        public void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }

        public bool IsMXC() { return DataType == DataTypeEnum.MXC; }
        public bool IsText() { return DataType == DataTypeEnum.Textual; }
        public bool IsDate() { return DataType == DataTypeEnum.Date; }
        public bool IsBinary() { return DataType >= DataTypeEnum.RTF; }

        /// <summary>Keeps only the first version.</summary>
        public void LimitVersionsTo1()
        {
            while (Version.Count > 1)
                Version.RemoveAt(Version.Count - 1);
        }

        /// <summary>Gives the cube an index no cube has: a new cube's (below 1), which the server replaces when it defines it.</summary>
        public void SetNewAvailableIdx()
        {
            Idx = System.Threading.Interlocked.Decrement(ref _lastNewIdx);
        }

        public bool ContainsEntity(int entityIdx)
        {
            return Version.Any(v => v.Dimensions.Any(d => d.EntityIdx == entityIdx)) || Structure.Contains(entityIdx);
        }
    }

    /// <summary>The versions of a cube by their number.</summary>
    [Serializable]
    public class CubeVersionCollection : KeyedCollection<short, CubeVersion>
    {
        protected override short GetKeyForItem(CubeVersion item)
        {
            return item.VersionNumber;
        }
    }

    public partial class CubeVersion
    {
        /// <summary>Whether the version is kept in memory (always, for a big-data cube).</summary>
        public bool InRAM { get; set; }
        /// <summary>Whether the version holds no data; set by the server.</summary>
        public bool IsEmpty { get; set; } = true;

        /// <summary>Two versions are the same when they have the same dimensions, whatever their number.</summary>
        public override bool Equals(object obj)
        {
            var other = obj as CubeVersion;
            return other != null && Dimensions.Count == other.Dimensions.Count && Dimensions.All(other.Dimensions.Contains);
        }

        public override int GetHashCode()
        {
            return Dimensions.Aggregate(0, (h, d) => h ^ d.GetHashCode());
        }
    }

    public partial class Dimension
    {
        public bool IsSparse { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Dimension;
            return other != null && other.EntityIdx == EntityIdx && other.IsSparse == IsSparse;
        }

        public override int GetHashCode()
        {
            return EntityIdx * 2 + (IsSparse ? 1 : 0);
        }
    }

    /// <summary>What the cube takes on the server's disk.</summary>
    [Serializable]
    public class CubeSize
    {
        public long Bytes { get; set; }

        public string FormattedSize
        {
            get { return Bytes < 1024 ? Bytes + " B" : Bytes < 1048576 ? (Bytes / 1024.0).ToString("0.#") + " KB" : (Bytes / 1048576.0).ToString("0.#") + " MB"; }
        }
    }

    /// <summary>The first and the last period a cube holds data for.</summary>
    [Serializable]
    public class CubesLoadedPeriodsType
    {
        public string From { get; set; }
        public string To { get; set; }
    }

    /// <summary>The screen that hands a cube to the cube versions configurator, which saves it through it.</summary>
    public interface ICubeVersionsOwner
    {
        string CurrentDatabase { get; }
        DataDictionary DataDictionary { get; }
        event SimpleEvent WindowsUpdated;
        void AddCube(Cube cube, CubeVersionsCreationMode versionsCreationMode, OperationCallback onAfterUpdate);
        void SaveCube(Cube cube, CubeVersionsCreationMode versionsCreationMode, OperationCallback onAfterUpdate);
    }

    public partial class Entity : BoardBindableClass
    {
        /// <summary>Whether the entity is the most detailed of its tree (nothing aggregates into it).</summary>
        public bool IsRoot
        {
            get { return LessAggregate.Count == 0; }
        }

        public void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }
    }

    public partial class DataDictionary
    {
        /// <summary>The page size the database's cubes are stored with.</summary>
        public PageSize PageSize { get; set; } = PageSize.KB64;

        public IList<Entity> Entities_Flat
        {
            get { return Entities_NormalAll; }
        }

        /// <summary>The most detailed entity of every tree, stand-alone entities included.</summary>
        public ReadOnlyCollection<Entity> Roots_NormalAll
        {
            get { return Entities_NormalAll.Where(e => e.IsRoot).ToList().AsReadOnly(); }
        }

        public bool IsEntityUsedByCubes(int entityIdx)
        {
            return Cubes.Any(c => c.ContainsEntity(entityIdx));
        }

        /// <summary>The most detailed entities beneath the entities of the cube's versions; every root for a cube without versions.</summary>
        public ReadOnlyCollection<Entity> GetCubeRoots(Cube cube)
        {
            var used = cube.Version.SelectMany(v => v.Dimensions.Select(d => d.EntityIdx)).Distinct().Where(Entities.ContainsKey).ToList();
            if (used.Count == 0)
                return Roots_NormalAll;
            return Roots_NormalAll.Where(r => used.Any(u => AggregatesInto(r.Idx, u))).ToList().AsReadOnly();
        }

        /// <summary>The roots with every entity they aggregate into, tree by tree from the root up.</summary>
        public IEnumerable<Entity> GetCubeEntities(IEnumerable<Entity> roots)
        {
            var result = new List<Entity>();
            foreach (var root in roots)
                foreach (var entity in Entities_NormalAll.Where(e => AggregatesInto(root.Idx, e.Idx)).OrderBy(e => e.Level))
                    if (!result.Contains(entity))
                        result.Add(entity);
            return result;
        }

        /// <summary>Orders the entities by their DB Manager group, then by index.</summary>
        public void SortByGroup(List<Entity> entities)
        {
            var groups = EntityGroups.Select(g => g.Description).ToList();
            entities.Sort((a, b) =>
            {
                int ga = groups.IndexOf(a.AssignedGroup ?? ""), gb = groups.IndexOf(b.AssignedGroup ?? "");
                return ga != gb ? ga.CompareTo(gb) : a.Idx.CompareTo(b.Idx);
            });
        }

        /// <summary>The groups the DB Manager lists the entities in.</summary>
        public List<DB_Group> EntityGroups { get; set; } = new List<DB_Group>();

        /// <summary>Marks each entity with the group that lists it.</summary>
        public void AssignEntityGroups()
        {
            foreach (var group in EntityGroups)
                foreach (var idx in group.Items.Where(Entities.ContainsKey))
                    Entities[idx].AssignedGroup = group.Description;
        }

        /// <summary>Marks each cube with the group that lists it and its place there.</summary>
        public void AssignCubesGroups()
        {
            foreach (var group in CubeGroups)
                for (int i = 0; i < group.Items.Count; i++)
                {
                    var cube = GetCube(group.Items[i]);
                    if (cube != null)
                    {
                        cube.AssignedGroup = group.Description;
                        cube.AssignedPosition = i;
                    }
                }
        }
    }

    public partial interface IDialogService
    {
        /// <summary>Shows the versions of the cube for editing; the owner saves it.</summary>
        void ShowCubeVersionsConfigurator(Cube cube, ICubeVersionsOwner owner);
    }

    public partial interface IBoardServerService
    {
        void CubeDefine(string databaseName, Cube cube, CubeVersionsCreationMode versionsCreationMode, List<DB_Group> cubeGroups, bool beamCalling, bool beamAutocomplete);
        void ClearCube(string databaseName, string cubeName, bool useFilters, ClientFilters filters);
        void ClearCubes(string databaseName, bool useFilters, ClientFilters filters, List<string> cubes);
        ServerResponse CubeDefineVariances(string databaseName, Cube cube);
        void ClearVariance(string databaseName, string cubeName, VarianceModeEnum variance);
        object ClearEntity(string databaseName, string profile, string user, int entityIdx);
        GenericSerializableHashtable<int, RowFormat> EntityRowsFormatLoad(string databaseName, int entityIdx, string name);
        void EntityRowsFormatSave(string databaseName, int entityIdx, string name, GenericSerializableHashtable<int, RowFormat> formats, bool isDefault);
        void EntityRowsFormatDelete(string databaseName, int entityIdx, string name);
        /// <summary>Reads the database's structure again when the server's has changed.</summary>
        void CheckIfThereIsANewDataDictionary(string databaseName);
    }

}

namespace BoardUtilities
{
    /// <summary>The size of the pages a database stores its cubes in.</summary>
    public enum PageSize
    {
        KB8,
        KB16,
        KB32,
        KB64,
        KB128
    }

    public static partial class Utils
    {
        /// <summary>Whether the two objects hold the same data (their serialized forms are equal).</summary>
        public static bool CompareObjects(object a, object b)
        {
            if (a == null || b == null)
                return a == b;
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (var sa = new System.IO.MemoryStream())
            using (var sb = new System.IO.MemoryStream())
            {
                formatter.Serialize(sa, a);
                formatter.Serialize(sb, b);
                return sa.ToArray().SequenceEqual(sb.ToArray());
            }
        }
    }

    public static class Checkers
    {
        public static bool CheckNotNull(object value)
        {
            return value != null;
        }

        /// <summary>Throws with the message when the value is null.</summary>
        public static bool CheckNotNull(object value, string message)
        {
            if (value == null)
                throw new ArgumentNullException(message);
            return true;
        }

        /// <summary>Whether the text's length is at least min and, when max is above 0, at most max.</summary>
        public static System.Windows.Controls.ValidationResult StringRangeChecker(string text, int min, int max)
        {
            int length = text == null ? 0 : text.Length;
            if (length < min)
                return new System.Windows.Controls.ValidationResult(false, string.Format("The text must be at least {0} characters long.", min));
            if (max > 0 && length > max)
                return new System.Windows.Controls.ValidationResult(false, string.Format("The text must be at most {0} characters long.", max));
            return System.Windows.Controls.ValidationResult.ValidResult;
        }
    }

    public static class GenericCheckers<T>
    {
        public static bool CheckListIndex(IList<T> list, int index)
        {
            return list != null && index >= 0 && index < list.Count;
        }
    }
}
