// Stand-in for the analytics server (see BoardServerInterface.cs): the relations tab of the DB Manager:
// which entities aggregate into which, the links of their members, scans, fixes and normalization.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>Makes the entities given the ones the entity aggregates into (keeping the links of those it already did).</summary>
        public static ServerResponse RelationDefine(string databaseName, int lessEntityIdx, List<int> moreEntitiesIdx)
        {
            var database = Database(databaseName);
            var entity = database.EntityOf(lessEntityIdx);
            foreach (var more in moreEntitiesIdx.Where(m => database.AggregatesThrough(m, lessEntityIdx)))
                throw new BoardClientException(string.Format("{0} already aggregates into {1}.", database.EntityOf(more).Description, entity.Description));
            database.Relations.RemoveAll(r => r.Less == lessEntityIdx && !moreEntitiesIdx.Contains(r.More));
            foreach (var more in moreEntitiesIdx.Where(m => !database.Relations.Any(r => r.Less == lessEntityIdx && r.More == m)))
                database.Relations.Add(new ServerRelation { Less = lessEntityIdx, More = database.EntityOf(more).Idx, Links = "" });
            return Changed(database, string.Format("Relations of {0} defined.", entity.Description));
        }

        /// <summary>The member of the more entity each member of the less entity aggregates into, at the member's index (0: none).</summary>
        public static int[] RelationElementsGetIdx(string databaseName, int lessEntityIdx, int moreEntityIdx)
        {
            var database = Database(databaseName);
            var links = database.RelationOf(lessEntityIdx, moreEntityIdx).LinkMap;
            var result = new int[database.Elements.Where(e => e.Entity == lessEntityIdx).Select(e => e.Idx).DefaultIfEmpty().Max() + 1];
            foreach (var link in links.Where(l => l.Key < result.Length))
                result[link.Key] = link.Value;
            return result;
        }

        /// <summary>Sets the links of the members given (a less member's index to its more member's, 0 to unlink it).</summary>
        public static bool RelationElementsSetIdx(string databaseName, int lessEntityIdx, int moreEntityIdx, GenericSerializableHashtable<int, int> relations)
        {
            var database = Database(databaseName);
            var relation = database.RelationOf(lessEntityIdx, moreEntityIdx);
            var links = relation.LinkMap;
            foreach (var change in relations)
                if (change.Value == 0)
                    links.Remove(change.Key);
                else
                    links[change.Key] = change.Value;
            relation.LinkMap = links;
            DataDictionaryChanged?.Invoke(databaseName);
            return true;
        }

        /// <summary>The members of the less entity from the start-th (from 1), at most count, with the member each aggregates into; only those without one when asked.</summary>
        public static GenericSerializableHashtable<Element, Element> RelationElementsGetAll(string databaseName, int lessEntityIdx, int moreEntityIdx, int start, int count, bool residual)
        {
            var database = Database(databaseName);
            var links = database.RelationOf(lessEntityIdx, moreEntityIdx).LinkMap;
            var more = database.ElementsOf(moreEntityIdx).ToDictionary(e => e.Idx);
            var result = new GenericSerializableHashtable<Element, Element>();
            foreach (var element in database.ElementsOf(lessEntityIdx).Where(e => !residual || !links.ContainsKey(e.Idx)).Skip(start - 1).Take(count))
                result[element] = links.ContainsKey(element.Idx) && more.ContainsKey(links[element.Idx]) ? more[links[element.Idx]] : null;
            return result;
        }

        /// <summary>The relations (less, more) some member of the less entity has no member of the more one for.</summary>
        public static List<TypedPair<int, int>> RelationsScanBottomUp(string databaseName)
        {
            var database = Database(databaseName);
            return database.Relations.Where(r => database.Elements.Any(e => e.Entity == r.Less && !r.LinkMap.ContainsKey(e.Idx))).Select(r => new TypedPair<int, int>(r.Less, r.More)).ToList();
        }

        /// <summary>The relations (less, more) some member of the more entity has no member of the less one aggregating into.</summary>
        public static List<TypedPair<int, int>> RelationsScanTopDown(string databaseName)
        {
            var database = Database(databaseName);
            return database.Relations.Where(r => database.Elements.Any(e => e.Entity == r.More && !r.LinkMap.ContainsValue(e.Idx))).Select(r => new TypedPair<int, int>(r.Less, r.More)).ToList();
        }

        /// <summary>
        /// For each relation less to more that can also go through an intermediate entity, links the less members from
        /// the path (only those without a link, or all when overwriting). Every entity, or the one given.
        /// </summary>
        public static void RelationsAdjustTopDown(string databaseName, bool overwrite, string profile, string user, int entityIdx)
        {
            var database = Database(databaseName);
            foreach (var relation in database.Relations.Where(r => entityIdx == 0 || r.Less == entityIdx).ToList())
                foreach (var through in database.Relations.Where(r => r.Less == relation.Less && database.Relations.Any(t => t.Less == r.More && t.More == relation.More)).Select(r => r.More).ToList())
                    database.Normalize(relation.Less, relation.More, through, overwrite);
            database.WriteLog("Log", "Relations adjusted top-down.");
            DataDictionaryChanged?.Invoke(databaseName);
        }

        /// <summary>
        /// For each chain less, middle, more, links the middle members without a more member to the one their less members
        /// aggregate into (only when they all agree, or to the most frequent one). Every entity, or the one given.
        /// </summary>
        public static void RelationsAdjustBottomUp(string databaseName, bool requireAgreement, string profile, string user, int entityIdx)
        {
            var database = Database(databaseName);
            foreach (var upper in database.Relations.Where(r => entityIdx == 0 || r.Less == entityIdx).ToList())
                foreach (var direct in database.Relations.Where(r => r.More == upper.More && database.Relations.Any(l => l.Less == r.Less && l.More == upper.Less)).ToList())
                {
                    var lower = database.RelationOf(direct.Less, upper.Less).LinkMap;
                    var targets = direct.LinkMap;
                    var links = upper.LinkMap;
                    foreach (var middle in database.Elements.Where(e => e.Entity == upper.Less && !links.ContainsKey(e.Idx)))
                    {
                        var votes = lower.Where(l => l.Value == middle.Idx && targets.ContainsKey(l.Key)).Select(l => targets[l.Key]).ToList();
                        if (votes.Count > 0 && (!requireAgreement || votes.Distinct().Count() == 1))
                            links[middle.Idx] = votes.GroupBy(v => v).OrderByDescending(g => g.Count()).First().Key;
                    }
                    upper.LinkMap = links;
                }
            database.WriteLog("Log", "Relations adjusted bottom-up.");
            DataDictionaryChanged?.Invoke(databaseName);
        }

        public static List<NormalizationPath> NormalizeLoad(string databaseName)
        {
            return Database(databaseName).NormalizationPaths.Select(Cloner.Clone).ToList();
        }

        public static bool NormalizeSave(string databaseName, List<NormalizationPath> paths)
        {
            Database(databaseName).NormalizationPaths = paths.Select(Cloner.Clone).ToList();
            return true;
        }

        /// <summary>Relinks each less entity's members to the more entity through the implicit entity of the path.</summary>
        public static bool NormalizeExec(string databaseName, List<NormalizationPath> paths)
        {
            var database = Database(databaseName);
            foreach (var path in paths.Where(p => p.CanExec && p.ImplicitIdx > 0))
                database.Normalize(path.LessEntityIdx, path.MoreEntityIdx, path.ImplicitIdx, true);
            database.WriteLog("Log", string.Format("{0} relations normalized.", paths.Count(p => p.CanExec)));
            DataDictionaryChanged?.Invoke(databaseName);
            return true;
        }
    }

    public partial class ServerDatabase
    {
        [XmlElement("NormalizationPath")] public List<NormalizationPath> NormalizationPaths { get; set; } = new List<NormalizationPath>();

        public ServerRelation RelationOf(int less, int more)
        {
            var relation = Relations.FirstOrDefault(r => r.Less == less && r.More == more);
            if (relation == null)
                throw new BoardClientException(string.Format("{0} does not aggregate into {1}.", EntityOf(less).Description, EntityOf(more).Description));
            return relation;
        }

        /// <summary>Whether the entity aggregates into the other, directly or through others.</summary>
        public bool AggregatesThrough(int from, int to)
        {
            return from == to || Relations.Where(r => r.Less == from).Any(r => AggregatesThrough(r.More, to));
        }

        /// <summary>Links the less members to the more members their member of the intermediate entity aggregates into.</summary>
        public void Normalize(int less, int more, int through, bool overwrite)
        {
            var relation = RelationOf(less, more);
            var first = RelationOf(less, through).LinkMap;
            var second = RelationOf(through, more).LinkMap;
            var links = relation.LinkMap;
            foreach (var link in first.Where(l => second.ContainsKey(l.Value) && (overwrite || !links.ContainsKey(l.Key))))
                links[link.Key] = second[link.Value];
            relation.LinkMap = links;
        }
    }
}

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>The rules of a database with their groups.</summary>
        public static RulesXmlList GetRules(string databaseName)
        {
            var database = Database(databaseName);
            return Cloner.Clone(new RulesXmlList { Groups = database.RuleGroups, Records = database.Rules });
        }

        public static void SetRules(RulesXmlList rules, string databaseName)
        {
            var database = Database(databaseName);
            rules = Cloner.Clone(rules);
            database.Rules = rules.Records;
            database.RuleGroups = rules.Groups;
            Changed(database, string.Format("{0} rules saved.", rules.Records.Count));
        }
    }

    public partial class ServerDatabase
    {
        [XmlElement("Rule")] public List<RecordRule> Rules { get; set; } = new List<RecordRule>();
        [XmlElement("RuleGroup")] public List<BoardSharedStructures.DBManagement.DB_Group> RuleGroups { get; set; } = new List<BoardSharedStructures.DBManagement.DB_Group>();
    }
}
