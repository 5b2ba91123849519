// Stand-in for the analytics server (see BoardServerInterface.cs): members made on the fly (ATO) and the member
// relations that put them under their parents.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardServerInterface.ServerActions.Workspace;
using BoardUtilities;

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
    }
}
