// Stand-in for the analytics server (see BoardServerInterface.cs): a database of the data file, with
// its entities, elements, relations and cubes, and the selection the server computes over them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardServerInterface
{
    public partial class ServerDatabase
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlElement("Entity")] public List<ServerEntity> Entities { get; set; } = new List<ServerEntity>();
        [XmlElement("Element")] public List<ServerElement> Elements { get; set; } = new List<ServerElement>();
        [XmlElement("Relation")] public List<ServerRelation> Relations { get; set; } = new List<ServerRelation>();
        [XmlElement("Cube")] public List<ServerCube> Cubes { get; set; } = new List<ServerCube>();

        public List<Element> ElementsOf(int entityIdx)
        {
            return Elements.Where(e => e.Entity == entityIdx).OrderBy(e => e.Idx).Select(e => new Element(e.Idx, e.Code, e.Description)).ToList();
        }

        /// <summary>The structure of the database as the client sees it.</summary>
        public DataDictionary BuildDataDictionary()
        {
            var dd = new DataDictionary(Name);
            foreach (var e in Entities)
                dd.Entities[e.Idx] = new Entity
                {
                    CoreEntity = new CoreEntity { Idx = e.Idx, Name = e.Name, Description = e.Description, ItemNumber = Elements.Count(el => el.Entity == e.Idx), MaxItemNumber = e.MaxItemNumber },
                    IsTemporal = e.Temporal,
                    IsTime = e.Temporal,
                    MoreAggregate = Relations.Where(r => r.Less == e.Idx).Select(r => r.More).ToList(),
                    LessAggregate = Relations.Where(r => r.More == e.Idx).Select(r => r.Less).ToList()
                };
            int tree = 0;
            foreach (var entity in dd.Entities.Values.Where(e => !e.IsStandAlone).OrderBy(e => e.Idx))
                if (entity.Tree == 0)
                    MarkTree(dd, entity, ++tree);
            foreach (var entity in dd.Entities.Values)
                entity.Level = LevelOf(dd, entity);
            foreach (var group in dd.Entities.Values.GroupBy(e => e.Level))
            {
                var row = group.OrderBy(e => e.Tree).ThenBy(e => e.Idx).ToList();
                for (int i = 0; i < row.Count; i++)
                    row[i].HPos = row.Count == 1 ? 0.5f : (float)i / (row.Count - 1);
            }
            foreach (var c in Cubes)
                dd.Cubes.Add(new Cube { Idx = c.Idx, AssignedPosition = c.Idx, Name = c.Name, Description = c.Description, Structure = c.StructureList });
            AddLayoutStructures(dd);
            AddDbManagerTabsStructures(dd);
            return dd;
        }

        private static void MarkTree(DataDictionary dd, Entity entity, int tree)
        {
            entity.Tree = tree;
            foreach (var next in entity.MoreAggregate.Concat(entity.LessAggregate).Select(dd.GetEntity).Where(e => e.Tree == 0))
                MarkTree(dd, next, tree);
        }

        private static int LevelOf(DataDictionary dd, Entity entity)
        {
            return entity.LessAggregate.Count == 0 ? 1 : 1 + entity.LessAggregate.Max(idx => LevelOf(dd, dd.GetEntity(idx)));
        }

        /// <summary>
        /// The active elements of each entity under the selections: each selection restricts its entity,
        /// and a restriction reaches the other entities of the hierarchy through the relations (a parent
        /// stays active when one of its children does, a child when its parent does). Null: all active.
        /// </summary>
        public Dictionary<int, HashSet<int>> ComputeActive(IEnumerable<UserSelection> selections)
        {
            var active = Entities.ToDictionary(e => e.Idx, e => (HashSet<int>)null);
            foreach (var selection in selections ?? Enumerable.Empty<UserSelection>())
            {
                var chosen = new HashSet<int>(Selected(selection));
                active[selection.EntityIdx] = active[selection.EntityIdx] == null ? chosen : new HashSet<int>(active[selection.EntityIdx].Intersect(chosen));
            }
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (var relation in Relations)
                {
                    var links = relation.LinkMap;
                    if (active[relation.Less] != null)
                        changed |= Restrict(active, relation.More, active[relation.Less].Where(links.ContainsKey).Select(l => links[l]));
                    if (active[relation.More] != null)
                        changed |= Restrict(active, relation.Less, links.Where(l => active[relation.More].Contains(l.Value)).Select(l => l.Key));
                }
            }
            return active;
        }

        private static bool Restrict(Dictionary<int, HashSet<int>> active, int entity, IEnumerable<int> allowed)
        {
            var next = new HashSet<int>(allowed);
            if (active[entity] != null)
                next.IntersectWith(active[entity]);
            if (active[entity] != null && active[entity].SetEquals(next))
                return false;
            active[entity] = next;
            return true;
        }

        private IEnumerable<int> Selected(UserSelection selection)
        {
            var listed = selection.ElementsList.Select(e => e.ElementIdx);
            switch (selection.Mode)
            {
                case UserSelectionMode.Exclude:
                    return ElementsOf(selection.EntityIdx).Select(e => e.Idx).Except(listed);
                case UserSelectionMode.Dynamic:
                    var dynamic = selection as DynamicUserSelection;
                    return dynamic == null ? listed : DynamicPeriods(dynamic);
                default:
                    return listed;
            }
        }

        /// <summary>The periods of a dynamic selection, computed now.</summary>
        private IEnumerable<int> DynamicPeriods(DynamicUserSelection selection)
        {
            var periods = ElementsOf(selection.EntityIdx).OrderBy(e => e.Code, StringComparer.Ordinal).ToList();
            List<Element> chosen;
            if (selection.BasedOnCubeIdx != 0)
            {
                var withData = new HashSet<int>(ElementsWithData(Cubes.First(c => c.Idx == selection.BasedOnCubeIdx), selection.EntityIdx));
                chosen = periods.Where(p => withData.Contains(p.Idx)).ToList();
                if (selection.BasedOnLastPeriodSaved)
                    chosen = chosen.Skip(Math.Max(0, chosen.Count - 1)).ToList();
            }
            else
            {
                var today = periods.FirstOrDefault(p => new[] { "yyyy-MM-dd", "yyyy-MM", "yyyy" }.Any(f => p.Code == DateTime.Today.ToString(f, CultureInfo.InvariantCulture)));
                chosen = today == null ? new List<Element>()
                    : selection.Moving ? new List<Element> { today }
                    : periods.Where(p => p.Code.Substring(0, 4) == today.Code.Substring(0, 4) && string.CompareOrdinal(p.Code, today.Code) <= 0).ToList();
            }
            int shift = (selection.IsPreviousPeriod ? -1 : 0) + (selection.IsOffset ? selection.OffsetValue : 0);
            return chosen.Select(p => periods.IndexOf(p) + shift).Where(i => i >= 0 && i < periods.Count).Select(i => periods[i].Idx);
        }

        /// <summary>The elements of an entity that a cube holds a non-zero value for, directly or through the relations.</summary>
        public IEnumerable<int> ElementsWithData(ServerCube cube, int entityIdx)
        {
            var structure = cube.StructureList;
            var result = new HashSet<int>();
            foreach (var cell in cube.Cells.Where(c => c.Value != 0))
            {
                var key = cell.KeyList;
                for (int i = 0; i < structure.Count; i++)
                {
                    int? element = MapUp(structure[i], key[i], entityIdx);
                    if (element.HasValue)
                        result.Add(element.Value);
                }
            }
            return result;
        }

        /// <summary>The element of the target entity that an element aggregates into; null when the target is not above it.</summary>
        internal int? MapUp(int entity, int element, int target)
        {
            if (entity == target)
                return element;
            foreach (var relation in Relations.Where(r => r.Less == entity))
            {
                int parent;
                if (relation.LinkMap.TryGetValue(element, out parent))
                {
                    var mapped = MapUp(relation.More, parent, target);
                    if (mapped.HasValue)
                        return mapped;
                }
            }
            return null;
        }
    }

    public partial class ServerEntity
    {
        [XmlAttribute] public int Idx { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Description { get; set; }
        [XmlAttribute] public bool Temporal { get; set; }
        [XmlAttribute] public int MaxItemNumber { get; set; } = 1000;
    }

    public partial class ServerElement
    {
        [XmlAttribute] public int Entity { get; set; }
        [XmlAttribute] public int Idx { get; set; }
        [XmlAttribute] public string Code { get; set; }
        [XmlAttribute] public string Description { get; set; }
    }

    /// <summary>Each element of the Less entity aggregates into one element of the More entity.</summary>
    public partial class ServerRelation
    {
        [XmlAttribute] public int Less { get; set; }
        [XmlAttribute] public int More { get; set; }
        /// <summary>"less:more" pairs of element indexes, separated by spaces.</summary>
        [XmlAttribute] public string Links { get; set; }

        [XmlIgnore]
        public Dictionary<int, int> LinkMap
        {
            get { return Links.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(':')).ToDictionary(p => int.Parse(p[0]), p => int.Parse(p[1])); }
            set { Links = string.Join(" ", value.OrderBy(l => l.Key).Select(l => l.Key + ":" + l.Value)); }
        }
    }

    public partial class ServerCube
    {
        [XmlAttribute] public int Idx { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Description { get; set; }
        /// <summary>The entity indexes the cube is stored by, separated by spaces.</summary>
        [XmlAttribute] public string Structure { get; set; }
        [XmlElement("Cell")] public List<ServerCell> Cells { get; set; } = new List<ServerCell>();

        [XmlIgnore]
        public List<int> StructureList
        {
            get { return Structure.Split(' ').Select(int.Parse).ToList(); }
        }
    }

    public partial class ServerCell
    {
        /// <summary>One element index per entity of the cube's structure, separated by spaces.</summary>
        [XmlAttribute] public string Key { get; set; }
        [XmlAttribute] public double Value { get; set; }

        [XmlIgnore]
        public List<int> KeyList
        {
            get { return Key.Split(' ').Select(int.Parse).ToList(); }
        }
    }
}
