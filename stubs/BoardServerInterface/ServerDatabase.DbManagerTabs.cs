// Stand-in for the analytics server (see BoardServerInterface.cs): what the DB Manager's tabs define in a
// database: cube versions (each with its own cells), cube groups, storage settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;

namespace BoardServerInterface
{
    public partial class ServerDatabase
    {
        [XmlElement("CubeGroup")] public List<DB_Group> CubeGroups { get; set; } = new List<DB_Group>();
        [XmlAttribute] public PageSize PageSize { get; set; } = PageSize.KB64;

        /// <summary>Fills in what the DB Manager's tabs keep: the cubes' versions and settings, the groups.</summary>
        private void AddDbManagerTabsStructures(DataDictionary dd)
        {
            dd.PageSize = PageSize;
            dd.DBVersion = Version;
            dd.CubeGroups = CubeGroups.Select(Cloner.Clone).ToList();
            foreach (var c in Cubes)
            {
                var cube = dd.GetCube(c.Idx);
                cube.DataType = c.DataType;
                cube.BigDataMode = c.BigDataMode;
                cube.SparsityLevel = c.SparsityLevel;
                cube.VersioningLevel = c.VersioningLevel;
                cube.MXCEntityIdx = c.MXCEntityIdx;
                cube.BLOBExtension = c.BLOBExtension;
                cube.Hidden = c.Hidden;
                cube.IsRubberCube = c.Rubber;
                cube.VarianceModeList = new HashSet<VarianceModeEnum>(c.Variances.Select(v => v.Mode));
                foreach (var version in c.AllVersions)
                    cube.Version.Add(new CubeVersion
                    {
                        VersionNumber = version.Number,
                        Dimensions = version.EntityList.Select(e => new Dimension { EntityIdx = e, IsSparse = version.SparseList.Contains(e) }).ToList(),
                        ProtocolIdx = version.ProtocolIdx,
                        InRAM = version.InRAM,
                        IsEmpty = version.Cells.Count == 0
                    });
            }
            dd.AssignCubesGroups();
            dd.EntitiesCutOff = EntitiesCutOff;
            dd.EntitiesBooster = EntitiesBooster;
            dd.EntityGroups = EntityGroups.Select(Cloner.Clone).ToList();
            foreach (var e in Entities)
            {
                var entity = dd.GetEntity(e.Idx);
                entity.CoreEntity.CodeWidth = e.CodeWidth;
                entity.CoreEntity.DescWidth = e.DescWidth;
                entity.CoreEntity.AllowUserView = e.AllowUserView;
                entity.CoreEntity.DefaultRowFormatter = e.DefaultRowFormatter;
                entity.IdxOriginal = e.IdxOriginal;
                entity.IdxReplicated = e.IdxReplicated;
            }
            foreach (var format in RowFormats.GroupBy(f => f.Entity))
                dd.EntityRowFormats[format.Key] = format.Select(f => f.Name).ToList();
            dd.AssignEntityGroups();
            foreach (var rule in Rules)
                dd.RulesList[rule.Idx] = rule.Title;
        }

        public ServerCube CubeNamed(string name)
        {
            var cube = Cubes.FirstOrDefault(c => c.Name == name);
            if (cube == null)
                throw new BoardClientException(string.Format("The database '{0}' has no cube '{1}'.", Name, name));
            return cube;
        }

        /// <summary>Recomputes the cells of a version from the first version's, each value added at the members it aggregates into.</summary>
        public void Align(ServerCube cube, ServerCubeVersion version)
        {
            if (version.Number == 1)
                return;
            var structure = cube.StructureList;
            var cells = new Dictionary<string, double>();
            foreach (var cell in cube.Cells)
            {
                var key = cell.KeyList;
                var target = version.EntityList.Select(e => Enumerable.Range(0, structure.Count).Select(i => MapUp(structure[i], key[i], e)).FirstOrDefault(m => m.HasValue)).ToList();
                if (target.Any(m => !m.HasValue))
                    continue;
                var k = string.Join(" ", target.Select(m => m.Value));
                double sum;
                cells.TryGetValue(k, out sum);
                cells[k] = sum + cell.Value;
            }
            version.Cells = cells.Select(c => new ServerCell { Key = c.Key, Value = c.Value }).ToList();
        }

        /// <summary>The active elements of each entity under the filters; null when the filters select nothing on this database.</summary>
        public Dictionary<int, HashSet<int>> ActiveUnder(ClientFilters filters)
        {
            List<UserSelection> selections;
            return filters != null && filters.Selections.TryGetValue(Name, out selections) ? ComputeActive(selections) : null;
        }

        /// <summary>Whether the cell of a version is at active elements (every cell when nothing is selected).</summary>
        public static bool IsActive(ServerCell cell, List<int> entities, Dictionary<int, HashSet<int>> active)
        {
            var key = cell.KeyList;
            return active == null || entities.Select((e, i) => !active.ContainsKey(e) || active[e] == null || active[e].Contains(key[i])).All(x => x);
        }
    }

    public partial class ServerCube
    {
        [XmlAttribute] public DataTypeEnum DataType { get; set; }
        [XmlAttribute] public short BigDataMode { get; set; }
        [XmlAttribute] public CubeSparsityLevel SparsityLevel { get; set; }
        [XmlAttribute] public CubeVersioningLevel VersioningLevel { get; set; }
        [XmlAttribute] public int MXCEntityIdx { get; set; }
        [XmlAttribute] public string BLOBExtension { get; set; }
        [XmlAttribute] public bool Hidden { get; set; }
        [XmlAttribute] public bool Rubber { get; set; }
        /// <summary>The entities of the first version that are sparse, separated by spaces.</summary>
        [XmlAttribute] public string Sparse { get; set; } = "";
        [XmlAttribute] public int ProtocolIdx { get; set; }
        [XmlAttribute] public bool InRAM { get; set; }
        /// <summary>The versions after the first (the first is the cube's structure and cells).</summary>
        [XmlElement("Version")] public List<ServerCubeVersion> Versions { get; set; } = new List<ServerCubeVersion>();
        [XmlElement("Variance")] public List<ServerVariance> Variances { get; set; } = new List<ServerVariance>();

        /// <summary>Every version, the first one made of the cube's structure and cells.</summary>
        [XmlIgnore]
        public IEnumerable<ServerCubeVersion> AllVersions
        {
            get
            {
                yield return new ServerCubeVersion { Number = 1, Entities = Structure, Sparse = Sparse, ProtocolIdx = ProtocolIdx, InRAM = InRAM, Cells = Cells };
                foreach (var version in Versions)
                    yield return version;
            }
        }
    }

    public class ServerCubeVersion
    {
        [XmlAttribute] public short Number { get; set; }
        [XmlAttribute] public string Entities { get; set; }
        [XmlAttribute] public string Sparse { get; set; } = "";
        [XmlAttribute] public int ProtocolIdx { get; set; }
        [XmlAttribute] public bool InRAM { get; set; }
        [XmlElement("Cell")] public List<ServerCell> Cells { get; set; } = new List<ServerCell>();

        [XmlIgnore]
        public List<int> EntityList
        {
            get { return (Entities ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList(); }
        }

        [XmlIgnore]
        public List<int> SparseList
        {
            get { return (Sparse ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList(); }
        }
    }

    /// <summary>The variance of a cube on the previous period, with its values.</summary>
    public class ServerVariance
    {
        [XmlAttribute] public VarianceModeEnum Mode { get; set; }
        [XmlElement("Cell")] public List<ServerCell> Cells { get; set; } = new List<ServerCell>();
    }
}
