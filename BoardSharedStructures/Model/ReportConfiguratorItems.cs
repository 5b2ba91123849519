using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace BoardSilverlightSharedStructures
{
    /// <summary>Does something to each item of the Layout panel's tree.</summary>
    public interface IReportConfiguratorItemVisitor
    {
        void Visit(ReportConfiguratorItem item);
    }

    /// <summary>An item of the Layout panel (a group, a cube, an entity, a member, a block or a ranking function) that can be dragged onto a layout.</summary>
    public class ReportConfiguratorItem : INotifyPropertyChanged
    {
        private bool _isExpanded;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        public Collection<ReportConfiguratorItem> Children { get; } = new ObservableCollection<ReportConfiguratorItem>();

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExpanded")); }
        }

        /// <summary>Marks the item while two trees are merged.</summary>
        public bool IsVisited { get; set; }

        /// <summary>Groups are not dragged.</summary>
        public bool IsDragDropEnabled { get; set; } = true;

        /// <summary>The drop area the item is dragged from (Guid.Empty for the panels) and the one it was dropped on.</summary>
        public Guid DragSource { get; set; }

        public Guid DragTarget { get; set; }

        /// <summary>Whether the item leaves the area it is dragged from.</summary>
        public bool IsDragMove { get; set; }

        /// <summary>Visits the item, then its children.</summary>
        public void Accept(IReportConfiguratorItemVisitor visitor)
        {
            visitor.Visit(this);
            foreach (var child in Children.ToList())
                child.Accept(visitor);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class CubeReportConfiguratorItem : ReportConfiguratorItem
    {
        public string DbName { get; set; }

        public int Idx { get; set; }
    }

    public class EntityReportConfiguratorItem : ReportConfiguratorItem
    {
        public string DbName { get; set; }

        public int Idx { get; set; }
    }

    /// <summary>A member of an entity: dropped on blocks it drills the layout down to it; on the axes, when enabled, it adds its entity.</summary>
    public class EntityMemberReportConfiguratorItem : ReportConfiguratorItem
    {
        public string DbName { get; set; }

        public int EntityIdx { get; set; }

        public int MemberIdx { get; set; }

        public bool EnabledDropOnEntityTargets { get; set; }
    }

    public class BlockReportConfiguratorItem : ReportConfiguratorItem
    {
        public string DbName { get; set; }

        public Block Block { get; set; }
    }

    public class RankingFunctionReportConfiguratorItem : ReportConfiguratorItem
    {
        public int Function { get; set; }
    }

    /// <summary>The data of a drag of a Layout panel's item.</summary>
    public class ReportConfiguratorDDContainer
    {
        public ReportConfiguratorDDContainer(ReportConfiguratorItem data)
        {
            Data = data;
        }

        public ReportConfiguratorItem Data { get; private set; }
    }

    /// <summary>Builds the Layout panel's tree: cubes and entities by group, and the ranking functions.</summary>
    public static class ReportConfiguratorViewModelUtils
    {
        /// <summary>Whether the text holds the value, compared as asked.</summary>
        public static bool Contains(string text, string value, StringComparison comparison)
        {
            return text != null && text.IndexOf(value, comparison) >= 0;
        }

        /// <summary>
        /// The three groups (cubes, entities, ranking functions), each with its groups and their items. Unless
        /// ignoreFilter, only items whose name contains the filter are kept, and groups left empty go.
        /// </summary>
        public static Collection<ReportConfiguratorItem> GetReportConfigurationItems(string database, IList<ICube> cubes, IList<DB_Group> cubesGroups,
            IDictionary<int, IEntity> entities, IList<DB_Group> entitiesGroups, IEnumerable<Tuple<string, int>> rankingFunctions, bool ignoreFilter, string filter, Func<string, string> localize)
        {
            Func<string, bool> matches = name => ignoreFilter || string.IsNullOrWhiteSpace(filter) || (name ?? string.Empty).IndexOf(filter.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0;
            var cubeItems = cubes.OfType<Cube>().Where(c => !c.Hidden).ToDictionary(c => c.Idx, c => (ReportConfiguratorItem)new CubeReportConfiguratorItem { DbName = database, Idx = c.Idx, Name = localize(c.Description) });
            var entityItems = entities.Values.ToDictionary(e => e.Idx, e => (ReportConfiguratorItem)new EntityReportConfiguratorItem { DbName = database, Idx = e.Idx, Name = localize(e.Description) });
            var rankingGroup = Group(Localize.Me("Ranking"), rankingFunctions.Select(f => (ReportConfiguratorItem)new RankingFunctionReportConfiguratorItem { Function = f.Item2, Name = f.Item1 }), matches);
            var result = new ObservableCollection<ReportConfiguratorItem>
            {
                Group(Localize.Me("Cubes"), Groups(cubesGroups, cubeItems, matches), i => true),
                Group(Localize.Me("Entities"), Groups(entitiesGroups, entityItems, matches), i => true),
                Group(Localize.Me("Functions"), new[] { rankingGroup }.Where(g => g.Children.Count > 0), i => true)
            };
            foreach (var empty in result.Where(g => g.Children.Count == 0).ToList())
                result.Remove(empty);
            return result;
        }

        /// <summary>The items (cubes, entities, ranking functions) whose name contains the filter, without their groups.</summary>
        public static ICollection<ReportConfiguratorItem> GetReportConfigurationItemsWithoutGroups(string database, IList<ICube> cubes, IList<DB_Group> cubesGroups,
            IDictionary<int, IEntity> entities, IList<DB_Group> entitiesGroups, IEnumerable<Tuple<string, int>> rankingFunctions, bool ignoreFilter, string filter, Func<string, string> localize)
        {
            return GetReportConfigurationItems(database, cubes, cubesGroups, entities, entitiesGroups, rankingFunctions, ignoreFilter, filter, localize)
                .SelectMany(top => top.Children).SelectMany(group => group.Children).ToList();
        }

        /// <summary>Each group with its items that are given and match; the items no group lists go in one more group.</summary>
        private static IEnumerable<ReportConfiguratorItem> Groups(IList<DB_Group> groups, Dictionary<int, ReportConfiguratorItem> items, Func<string, bool> matches)
        {
            var listed = new HashSet<int>();
            foreach (var group in groups)
            {
                listed.UnionWith(group.Items);
                yield return Group(group.Description, group.Items.Where(items.ContainsKey).Select(i => items[i]), matches);
            }
            yield return Group(Localize.Me("Others"), items.Where(i => !listed.Contains(i.Key)).Select(i => i.Value), matches);
        }

        private static ReportConfiguratorItem Group(string name, IEnumerable<ReportConfiguratorItem> items, Func<string, bool> matches)
        {
            var group = new ReportConfiguratorItem { Name = name, IsDragDropEnabled = false };
            foreach (var item in items.Where(i => i.Children.Count > 0 || matches(i.Name)))
                if (!(item.GetType() == typeof(ReportConfiguratorItem) && item.Children.Count == 0))
                    group.Children.Add(item);
            return group;
        }
    }

    /// <summary>What the Layout panel and the crawler read of a database's structure.</summary>
    public static class DataDictionaryExtensions
    {
        public static IList<ICube> GetCubes(this IDataDictionary dataDictionary)
        {
            return ((DataDictionary)dataDictionary).Cubes.OrderBy(c => c.AssignedPosition).Cast<ICube>().ToList();
        }

        public static IDictionary<int, IEntity> GetEntities(this IDataDictionary dataDictionary)
        {
            return ((DataDictionary)dataDictionary).Entities.ToDictionary(e => e.Key, e => (IEntity)e.Value);
        }

        public static IList<DB_Group> GetCubesGroups(this IDataDictionary dataDictionary)
        {
            return ((DataDictionary)dataDictionary).CubeGroups;
        }

        /// <summary>The entities by the group the DB Manager lists each in.</summary>
        public static IList<DB_Group> GetEntitiesGroups(this IDataDictionary dataDictionary)
        {
            return ((DataDictionary)dataDictionary).Entities.Values.Where(e => !string.IsNullOrEmpty(e.AssignedGroup)).GroupBy(e => e.AssignedGroup)
                .Select(g => new DB_Group(g.Key) { Items = g.Select(e => e.Idx).ToList() }).ToList();
        }

        public static ICube GetCubeFromIdx(this IDataDictionary dataDictionary, int idx)
        {
            return ((DataDictionary)dataDictionary).GetCube(idx);
        }

        /// <summary>The cubes whose structure reaches the entity.</summary>
        public static List<Cube> GetRelatedCubes(this IEntity entity, IDataDictionary dataDictionary)
        {
            return ((Entity)entity).GetRelatedCubes((DataDictionary)dataDictionary);
        }

        /// <summary>The entities that aggregate directly into this one.</summary>
        public static List<int> GetLessAggregateIdxs(this IEntity entity)
        {
            return ((Entity)entity).LessAggregate.ToList();
        }

        /// <summary>The entities the cube is stored by.</summary>
        public static List<int> GetCubeEntityIdxs(this ICube cube)
        {
            return ((Cube)cube).Structure.ToList();
        }
    }
}
