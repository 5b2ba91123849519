// Stand-in for the analytics server (see BoardServerInterface.cs): the entities tab of the DB Manager:
// entities and their groups, members, sparsities, replicas, row templates and extractions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardServerInterface.ServerActions;
using BoardServerInterface.ServerActions.Workspace;
using BoardUtilities;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        private static ServerResponse Changed(ServerDatabase database, string message)
        {
            database.WriteLog("Log", message);
            DataDictionaryChanged?.Invoke(database.Name);
            return new ServerResponse { Message = message, DD = database.BuildDataDictionary() };
        }

        /// <summary>Removes every member of the entity (and of its replica), its links in the relations, and clears the cube versions structured by it.</summary>
        public static ServerResponse ClearEntity(string databaseName, int entityIdx)
        {
            var database = Database(databaseName);
            var entity = database.EntityOf(entityIdx);
            database.ClearEntity(entityIdx);
            if (entity.IdxReplicated > 0)
                database.ClearEntity(entity.IdxReplicated);
            return Changed(database, string.Format("Entity {0} cleared.", entity.Description));
        }

        /// <summary>Clears every entity outside the time hierarchy; the database is then stored with the page size given.</summary>
        public static ServerResponse EntitiesClearAllAction(string databaseName, PageSize pageSize)
        {
            var database = Database(databaseName);
            foreach (var entity in database.Entities.Where(e => !e.Temporal))
                database.ClearEntity(entity.Idx);
            database.PageSize = pageSize;
            return Changed(database, "All entities cleared.");
        }

        /// <summary>Adds, saves or deletes entities (a new one has an index below 1), and keeps the groups and the members' cut-off.</summary>
        public static ServerResponse CommitEntitiesChanges(string databaseName, EntitiesManagementParams parameters)
        {
            var database = Database(databaseName);
            database.EntitiesCutOff = parameters.EntitiesCutOff;
            database.EntitiesBooster = parameters.EntitiesBooster;
            var newIdxs = new Dictionary<int, int>();
            foreach (var change in parameters.EntitiesChanged)
            {
                var core = change.Key;
                var stored = database.Entities.FirstOrDefault(e => e.Idx == core.Idx && core.Idx > 0);
                if (change.Value == DBActionEnum.DeleteFromDB)
                {
                    var cube = database.Cubes.FirstOrDefault(c => c.AllVersions.Any(v => v.EntityList.Contains(core.Idx)));
                    if (cube != null)
                        throw new BoardClientException(string.Format("The entity {0} structures the cube {1} and cannot be deleted.", core.Description, cube.Description));
                    database.ClearEntity(core.Idx);
                    database.Entities.RemoveAll(e => e.Idx == core.Idx);
                    database.Relations.RemoveAll(r => r.Less == core.Idx || r.More == core.Idx);
                    continue;
                }
                if (stored == null)
                {
                    stored = new ServerEntity { Idx = Math.Max(11, database.Entities.Select(e => e.Idx).DefaultIfEmpty().Max() + 1) };
                    database.Entities.Add(stored);
                    newIdxs[core.Idx] = stored.Idx;
                }
                stored.Name = string.IsNullOrEmpty(core.Name) ? new string((core.Description ?? "").Where(char.IsLetterOrDigit).ToArray()) : core.Name;
                stored.Description = core.Description;
                stored.MaxItemNumber = core.MaxItemNumber;
                stored.CodeWidth = core.CodeWidth;
                stored.DescWidth = core.DescWidth;
                stored.AllowUserView = core.AllowUserView;
            }
            if (parameters.GroupList != null)
                database.EntityGroups = parameters.GroupList.Select(g => new DB_Group(g.Description) { Items = g.Items.Select(i => newIdxs.ContainsKey(i) ? newIdxs[i] : i).ToList() }).ToList();
            return Changed(database, string.Format("{0} entities changed.", parameters.EntitiesChanged.Count));
        }

        /// <summary>Adds, edits and removes members of an entity, the same on its replica; a removed member leaves its links and the cells at it.</summary>
        public static ServerResponse CommitElementsChanges(string databaseName, ElementsManagementParams parameters)
        {
            var database = Database(databaseName);
            var entity = database.EntityOf(parameters.EntityIdx);
            foreach (var change in parameters.ElementsChanges)
            {
                database.ChangeElement(entity.Idx, change.First, change.Second);
                if (entity.IdxReplicated > 0)
                    database.ChangeElement(entity.IdxReplicated, change.First, change.Second);
            }
            return Changed(database, string.Format("{0} members of {1} changed.", parameters.ElementsChanges.Count, entity.Description));
        }

        /// <summary>Makes an entity replicating the entity: the same members, kept the same when they change.</summary>
        public static ServerResponse ReplicateEntity(string databaseName, int entityIdx)
        {
            var database = Database(databaseName);
            var entity = database.EntityOf(entityIdx);
            if (entity.IdxReplicated > 0)
                throw new BoardClientException(string.Format("The entity {0} is already replicated.", entity.Description));
            var replica = new ServerEntity { Idx = Math.Max(11, database.Entities.Max(e => e.Idx) + 1), Name = entity.Name + "R", Description = entity.Description + " (replica)", MaxItemNumber = entity.MaxItemNumber, CodeWidth = entity.CodeWidth, DescWidth = entity.DescWidth, IdxOriginal = entity.Idx };
            entity.IdxReplicated = replica.Idx;
            database.Entities.Add(replica);
            database.Elements.AddRange(database.Elements.Where(e => e.Entity == entity.Idx).ToList().Select(e => new ServerElement { Entity = replica.Idx, Idx = e.Idx, Code = e.Code, Description = e.Description }));
            return Changed(database, string.Format("Entity {0} replicated.", entity.Description));
        }

        /// <summary>Raises the maximum item number of every entity by the factor (rounded up).</summary>
        public static ServerResponse MaximizeItemNr(string databaseName, float multiplier)
        {
            var database = Database(databaseName);
            foreach (var entity in database.Entities)
                entity.MaxItemNumber = (int)Math.Ceiling(entity.MaxItemNumber * (double)multiplier);
            return Changed(database, string.Format("Maximum item numbers multiplied by {0}.", multiplier));
        }

        /// <summary>The sets of sparse entities of the cube versions, each with its stored settings or those it starts with.</summary>
        public static List<Sparsity> GetSparsities(string databaseName)
        {
            var database = Database(databaseName);
            return database.Cubes.SelectMany(c => c.AllVersions).Where(v => v.SparseList.Count > 1)
                .Select(v => v.SparseList.OrderBy(i => i).ToList()).GroupBy(s => string.Join(" ", s)).Select(g =>
                {
                    var name = string.Join(" x ", g.First().Select(i => database.EntityOf(i).Description));
                    var stored = database.Sparsities.FirstOrDefault(s => s.Name == name);
                    return stored != null ? Cloner.Clone(stored) : new Sparsity { Name = name, MaxItemNr = (int)Math.Min(int.MaxValue, g.First().Aggregate(1L, (p, i) => Math.Min(int.MaxValue, p * Math.Max(1, database.EntityOf(i).MaxItemNumber)))) };
                }).ToList();
        }

        public static void SaveSparsities(string databaseName, List<SparsityOperation> operations)
        {
            var database = Database(databaseName);
            var sparsities = GetSparsities(databaseName);
            foreach (var operation in operations)
            {
                var sparsity = sparsities.First(s => s.Name == operation.SparsityName);
                sparsity.MaxItemNr = operation.NewMaxItemNumber;
                sparsity.SparsityType = operation.NewSparsityType;
                database.Sparsities.RemoveAll(s => s.Name == sparsity.Name);
                database.Sparsities.Add(sparsity);
            }
            database.WriteLog("Log", string.Format("{0} sparsities changed.", operations.Count));
        }

        /// <summary>Writes the members of the entity (code and description) to a CSV file of the server's Extractions folder.</summary>
        public static string ExtractEntity(string databaseName, int entityIdx, bool withHeader)
        {
            var database = Database(databaseName);
            var entity = database.EntityOf(entityIdx);
            var lines = database.Elements.Where(e => e.Entity == entityIdx).OrderBy(e => e.Idx).Select(e => e.Code + "," + e.Description).ToList();
            if (withHeader)
                lines.Insert(0, entity.Name + "," + entity.Name + " description");
            return WriteExtraction(database, entity.Name, lines);
        }

        /// <summary>Writes each member of the entity with the codes of the members it aggregates into, up its tree.</summary>
        public static string ExtractTree(string databaseName, int entityIdx, bool withHeader)
        {
            var database = Database(databaseName);
            var entity = database.EntityOf(entityIdx);
            var path = new List<int> { entityIdx };
            for (var r = database.Relations.FirstOrDefault(x => x.Less == entityIdx); r != null; r = database.Relations.FirstOrDefault(x => x.Less == r.More && !path.Contains(r.More)))
                path.Add(r.More);
            var codes = path.Select(p => database.Elements.Where(e => e.Entity == p).ToDictionary(e => e.Idx, e => e.Code)).ToList();
            var links = path.Skip(1).Select((p, i) => database.Relations.First(r => r.Less == path[i] && r.More == p).LinkMap).ToList();
            var lines = database.Elements.Where(e => e.Entity == entityIdx).OrderBy(e => e.Idx).Select(e =>
            {
                var row = new List<string> { e.Code };
                int? member = e.Idx;
                for (int i = 0; i < links.Count; i++)
                {
                    int parent;
                    member = member.HasValue && links[i].TryGetValue(member.Value, out parent) ? parent : (int?)null;
                    row.Add(member.HasValue && codes[i + 1].ContainsKey(member.Value) ? codes[i + 1][member.Value] : "");
                }
                return string.Join(",", row);
            }).ToList();
            if (withHeader)
                lines.Insert(0, string.Join(",", path.Select(p => database.EntityOf(p).Name)));
            return WriteExtraction(database, entity.Name + "_tree", lines);
        }

        private static string WriteExtraction(ServerDatabase database, string name, List<string> lines)
        {
            var folder = ServerPath("Extractions");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, database.Name + "_" + name + ".csv");
            File.WriteAllLines(file, lines);
            database.WriteLog("Log", string.Format("{0} rows extracted to {1}.", lines.Count, file));
            return file;
        }

        public static GenericSerializableHashtable<int, RowFormat> EntityRowsFormatLoad(string databaseName, int entityIdx, string name)
        {
            var format = Database(databaseName).RowFormats.FirstOrDefault(f => f.Entity == entityIdx && f.Name == name);
            if (format == null)
                throw new BoardClientException(string.Format("There is no row template '{0}'.", name));
            return Cloner.Clone(format.Formats);
        }

        /// <summary>Stores a row template of the entity (replacing the one of that name), which becomes the entity's default when asked.</summary>
        public static void EntityRowsFormatSave(string databaseName, int entityIdx, string name, GenericSerializableHashtable<int, RowFormat> formats, bool isDefault)
        {
            var database = Database(databaseName);
            database.RowFormats.RemoveAll(f => f.Entity == entityIdx && f.Name == name);
            database.RowFormats.Add(new ServerRowFormat { Entity = entityIdx, Name = name, Formats = Cloner.Clone(formats) });
            if (isDefault)
                database.EntityOf(entityIdx).DefaultRowFormatter = name;
            DataDictionaryChanged?.Invoke(databaseName);
        }

        public static void EntityRowsFormatDelete(string databaseName, int entityIdx, string name)
        {
            var database = Database(databaseName);
            database.RowFormats.RemoveAll(f => f.Entity == entityIdx && f.Name == name);
            var entity = database.EntityOf(entityIdx);
            if (entity.DefaultRowFormatter == name)
                entity.DefaultRowFormatter = null;
            DataDictionaryChanged?.Invoke(databaseName);
        }
    }

    public partial class ServerDatabase
    {
        [XmlElement("EntityGroup")] public List<DB_Group> EntityGroups { get; set; } = new List<DB_Group>();
        [XmlElement("Sparsity")] public List<Sparsity> Sparsities { get; set; } = new List<Sparsity>();
        [XmlAttribute] public int EntitiesCutOff { get; set; }
        [XmlAttribute] public bool EntitiesBooster { get; set; }
        [XmlIgnore] public List<ServerRowFormat> RowFormats { get; set; } = new List<ServerRowFormat>();

        public ServerEntity EntityOf(int idx)
        {
            var entity = Entities.FirstOrDefault(e => e.Idx == idx);
            if (entity == null)
                throw new BoardClientException(string.Format("The database '{0}' has no entity {1}.", Name, idx));
            return entity;
        }

        public void ClearEntity(int entityIdx)
        {
            Elements.RemoveAll(e => e.Entity == entityIdx);
            foreach (var relation in Relations.Where(r => r.Less == entityIdx || r.More == entityIdx))
                relation.Links = "";
            foreach (var cube in Cubes)
                foreach (var version in cube.AllVersions.Where(v => v.EntityList.Contains(entityIdx)))
                    version.Cells.Clear();
            WriteLog("Log", string.Format("Entity {0} cleared.", EntityOf(entityIdx).Description));
        }

        /// <summary>Adds, edits or removes a member (matched by index, on a replica by code).</summary>
        public void ChangeElement(int entityIdx, Element element, DBActionEnum action)
        {
            var members = Elements.Where(e => e.Entity == entityIdx).ToList();
            var stored = members.FirstOrDefault(e => e.Idx == element.Idx && element.Idx > 0) ?? members.FirstOrDefault(e => e.Code == element.Code);
            if (action == DBActionEnum.Add)
            {
                if (members.Any(e => e.Code == element.Code))
                    throw new BoardClientException(string.Format("A member with code '{0}' already exists.", element.Code));
                Elements.Add(new ServerElement { Entity = entityIdx, Idx = members.Select(e => e.Idx).DefaultIfEmpty().Max() + 1, Code = element.Code, Description = element.Description ?? element.Code });
            }
            else if (stored != null && action == DBActionEnum.Edit)
            {
                stored.Code = element.Code;
                stored.Description = element.Description;
            }
            else if (stored != null)
            {
                Elements.Remove(stored);
                foreach (var relation in Relations.Where(r => r.Less == entityIdx || r.More == entityIdx))
                    relation.Links = string.Join(" ", relation.LinkMap.Where(l => (relation.Less == entityIdx ? l.Key : l.Value) != stored.Idx).Select(l => l.Key + ":" + l.Value));
                foreach (var cube in Cubes)
                    foreach (var version in cube.AllVersions)
                    {
                        int position = version.EntityList.IndexOf(entityIdx);
                        if (position >= 0)
                            version.Cells.RemoveAll(c => c.KeyList[position] == stored.Idx);
                    }
            }
        }
    }

    public partial class ServerEntity
    {
        [XmlAttribute] public int CodeWidth { get; set; } = 8;
        [XmlAttribute] public int DescWidth { get; set; } = 30;
        [XmlAttribute] public bool AllowUserView { get; set; } = true;
        [XmlAttribute] public string DefaultRowFormatter { get; set; }
        [XmlAttribute] public int IdxOriginal { get; set; }
        [XmlAttribute] public int IdxReplicated { get; set; }
    }

    /// <summary>A row template of an entity: the formats of its members' rows, by member (-1 for every other).</summary>
    public class ServerRowFormat
    {
        public int Entity { get; set; }
        public string Name { get; set; }
        public GenericSerializableHashtable<int, RowFormat> Formats { get; set; }
    }
}
