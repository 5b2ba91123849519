// Stand-in for the analytics server (see BoardServerInterface.cs): members made on the fly (ATO) and the member
// changes of the DB Manager's element list, with the relations that put members under their parents.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardServerInterface.ServerActions.Workspace;
using BoardUtilities;

namespace BoardServerInterface.ServerActions.Workspace
{
    /// <summary>Member changes of an entity, applied in order.</summary>
    public class ElementsManagementParams
    {
        public int EntityIdx { get; set; }
        public List<TypedPair<Element, DBActionEnum>> ElementsChanges { get; set; }
    }
}

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>
        /// Inserts a member (its code numbered by the server when it is incremental), or changes the one of that index,
        /// and puts it under its parents (inserting the new ones first). Gives its index.
        /// </summary>
        public static int InsertNewElement(string databaseName, ATONewElement element)
        {
            var database = Database(databaseName);
            var members = database.Elements.Where(e => e.Entity == element.EntityIdx).ToList();
            var stored = members.FirstOrDefault(e => element.ThisElement.Idx != 0 && e.Idx == element.ThisElement.Idx);
            if (stored == null)
            {
                string code = element.ThisElement.Code;
                if (element.AutoIncremental)
                {
                    int number;
                    var numbers = members.Select(e => int.TryParse(e.Code, out number) ? number : 0);
                    code = (numbers.DefaultIfEmpty(0).Max() + 1).ToString(CultureInfo.InvariantCulture).PadLeft(Math.Max(1, (code ?? "").Length), '0');
                }
                if (members.Any(e => e.Code == code))
                    throw new BoardClientException(string.Format("An element with code '{0}' already exists.", code));
                database.Elements.Add(stored = new ServerElement { Entity = element.EntityIdx, Idx = members.Select(e => e.Idx).DefaultIfEmpty(0).Max() + 1, Code = code });
            }
            stored.Description = element.ThisElement.Description ?? stored.Description ?? stored.Code;
            foreach (var parent in element.MoreAggElements.Where(p => p.ThisElement != null))
            {
                int parentIdx = parent.ThisElement.Idx != 0 && database.Elements.Any(e => e.Entity == parent.EntityIdx && e.Idx == parent.ThisElement.Idx)
                    ? parent.ThisElement.Idx : InsertNewElement(databaseName, parent);
                var relation = database.Relations.FirstOrDefault(r => r.Less == element.EntityIdx && r.More == parent.EntityIdx);
                if (relation == null)
                    database.Relations.Add(relation = new ServerRelation { Less = element.EntityIdx, More = parent.EntityIdx, Links = "" });
                var links = relation.LinkMap;
                links[stored.Idx] = parentIdx;
                relation.Links = string.Join(" ", links.OrderBy(l => l.Key).Select(l => l.Key + ":" + l.Value));
            }
            DataDictionaryChanged?.Invoke(databaseName);
            return stored.Idx;
        }

        /// <summary>The parents of a member, by the parent entity.</summary>
        public static GenericSerializableHashtable<int, int> RelationsMoreAggregateGetIdxs(string databaseName, int entityIdx, int elementIdx)
        {
            var parents = new GenericSerializableHashtable<int, int>();
            int parent;
            foreach (var relation in Database(databaseName).Relations.Where(r => r.Less == entityIdx))
                if (relation.LinkMap.TryGetValue(elementIdx, out parent))
                    parents[relation.More] = parent;
            return parents;
        }

        /// <summary>Adds, changes or deletes members (a deleted member is taken out of the relations and the cubes' cells).</summary>
        public static void CommitElementsChanges(string databaseName, ElementsManagementParams parameters)
        {
            var database = Database(databaseName);
            foreach (var change in parameters.ElementsChanges)
            {
                var element = change.First;
                if (change.Second == DBActionEnum.Add)
                    InsertNewElement(databaseName, new ATONewElement { DbName = databaseName, EntityIdx = parameters.EntityIdx, ThisElement = new Element(0, element.Code, element.Description) });
                else if (change.Second == DBActionEnum.Edit)
                {
                    var stored = database.Elements.Single(e => e.Entity == parameters.EntityIdx && e.Idx == element.Idx);
                    stored.Code = element.Code;
                    stored.Description = element.Description;
                }
                else if (change.Second == DBActionEnum.Delete)
                {
                    database.Elements.RemoveAll(e => e.Entity == parameters.EntityIdx && e.Idx == element.Idx);
                    foreach (var relation in database.Relations.Where(r => r.Less == parameters.EntityIdx || r.More == parameters.EntityIdx))
                        relation.Links = string.Join(" ", relation.LinkMap.Where(l => relation.Less == parameters.EntityIdx ? l.Key != element.Idx : l.Value != element.Idx).Select(l => l.Key + ":" + l.Value));
                    foreach (var cube in database.Cubes)
                    {
                        int position = cube.StructureList.IndexOf(parameters.EntityIdx);
                        if (position >= 0)
                            cube.Cells.RemoveAll(c => c.KeyList[position] == element.Idx);
                    }
                }
            }
            DataDictionaryChanged?.Invoke(databaseName);
        }

        /// <summary>Writes the members of an entity (code and description) to "&lt;entity&gt;.txt" in the server's Extract folder; replaces the file when asked.</summary>
        public static void ExtractEntity(string databaseName, int entityIdx, bool replace)
        {
            var database = Database(databaseName);
            WriteExtract(database, entityIdx, replace, database.ElementsOf(entityIdx).Select(e => e.Code + "\t" + e.Description));
        }

        /// <summary>Writes each member with the codes of its parents, up the tree, to "&lt;entity&gt; tree.txt" in the Extract folder.</summary>
        public static void ExtractTree(string databaseName, int entityIdx, bool replace)
        {
            var database = Database(databaseName);
            Func<int, int, IEnumerable<string>> up = null;
            up = (entity, idx) => database.Relations.Where(r => r.Less == entity && r.LinkMap.ContainsKey(idx))
                .SelectMany(r => new[] { database.Elements.Single(e => e.Entity == r.More && e.Idx == r.LinkMap[idx]).Code }.Concat(up(r.More, r.LinkMap[idx])));
            WriteExtract(database, entityIdx, replace, database.ElementsOf(entityIdx).Select(e => string.Join("\t", new[] { e.Code }.Concat(up(entityIdx, e.Idx)))), " tree");
        }

        private static void WriteExtract(ServerDatabase database, int entityIdx, bool replace, IEnumerable<string> lines, string suffix = "")
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Extract", database.Name);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, database.Entities.Single(e => e.Idx == entityIdx).Name + suffix + ".txt");
            if (File.Exists(path) && !replace)
                throw new BoardClientException(string.Format("The file {0} exists already.", path));
            File.WriteAllLines(path, lines);
        }
    }
}
