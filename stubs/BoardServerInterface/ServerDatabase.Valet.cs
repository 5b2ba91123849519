// Stand-in for the analytics server (see BoardServerInterface.cs): a load into a database, which adds
// the entities, elements, relations and cubes it names and puts its values into the cubes' cells.
using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities;
using ValetSharedStructures;

namespace BoardServerInterface
{
    public partial class ServerDatabase
    {
        public void Blend(ValetBlendData data)
        {
            foreach (var entity in data.Entities)
                AddElements(entity, data.IsBigData);
            foreach (var relation in data.Relations)
            {
                int less = EntityNamed(relation.Less).Idx, more = EntityNamed(relation.More).Idx;
                var stored = Relations.FirstOrDefault(r => r.Less == less && r.More == more);
                if (stored == null)
                    Relations.Add(stored = new ServerRelation { Less = less, More = more, Links = "" });
                var links = stored.LinkMap;
                var lessCodes = CodesOf(less);
                var moreCodes = CodesOf(more);
                foreach (var link in relation.Links)
                    links[ElementIdx(lessCodes, link.Key)] = ElementIdx(moreCodes, link.Value);
                stored.Links = string.Join(" ", links.OrderBy(l => l.Key).Select(l => l.Key + ":" + l.Value));
            }
            foreach (var cube in data.Cubes)
                AddCells(cube, data.Replace);
        }

        private ServerEntity EntityNamed(string name)
        {
            var entity = Entities.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
            if (entity == null)
                throw new BoardClientException(string.Format("The database '{0}' has no entity '{1}'.", Name, name));
            return entity;
        }

        private void AddElements(ValetBlendEntity source, bool bigData)
        {
            var entity = Entities.FirstOrDefault(e => string.Equals(e.Name, source.Name, StringComparison.OrdinalIgnoreCase));
            if (entity == null)
                Entities.Add(entity = new ServerEntity { Idx = Entities.Select(e => e.Idx).DefaultIfEmpty().Max() + 1, Name = source.Name, Description = source.Name, Temporal = source.IsTemporal });
            var codes = new HashSet<string>(Elements.Where(e => e.Entity == entity.Idx).Select(e => e.Code));
            int next = Elements.Where(e => e.Entity == entity.Idx).Select(e => e.Idx).DefaultIfEmpty().Max() + 1;
            foreach (var element in source.Elements.Where(e => codes.Add(e.Code)))
                Elements.Add(new ServerElement { Entity = entity.Idx, Idx = next++, Code = element.Code, Description = element.Description });
            int count = codes.Count;
            if (bigData || count > entity.MaxItemNumber)
                entity.MaxItemNumber = Math.Max(entity.MaxItemNumber, bigData ? count * 10 : count);
        }

        private Dictionary<string, int> CodesOf(int entity)
        {
            return Elements.Where(e => e.Entity == entity).ToDictionary(e => e.Code, e => e.Idx);
        }

        private static int ElementIdx(Dictionary<string, int> codes, string code)
        {
            int idx;
            if (!codes.TryGetValue(code, out idx))
                throw new BoardClientException(string.Format("No element has the code '{0}'.", code));
            return idx;
        }

        /// <summary>The cells are matched to a cube of the same name, whose entities must be those of the load, in any order.</summary>
        private void AddCells(ValetBlendCube source, bool replace)
        {
            var entities = source.Structure.Select(n => EntityNamed(n).Idx).ToList();
            var cube = Cubes.FirstOrDefault(c => string.Equals(c.Name, source.Name, StringComparison.OrdinalIgnoreCase));
            if (cube == null)
                Cubes.Add(cube = new ServerCube { Idx = Cubes.Select(c => c.Idx).DefaultIfEmpty().Max() + 1, Name = source.Name, Description = source.Name, Structure = string.Join(" ", entities) });
            var order = cube.StructureList.Select(e => entities.IndexOf(e)).ToList();
            if (order.Count != entities.Count || order.Contains(-1))
                throw new BoardClientException(string.Format("The cube '{0}' is stored by other entities.", cube.Name));
            if (replace)
                cube.Cells.Clear();
            var cells = cube.Cells.ToDictionary(c => c.Key);
            var codes = entities.Select(CodesOf).ToList();
            foreach (var value in source.Cells)
            {
                string key = string.Join(" ", order.Select(i => ElementIdx(codes[i], value.First[i])));
                ServerCell cell;
                if (!cells.TryGetValue(key, out cell))
                    cube.Cells.Add(cells[key] = cell = new ServerCell { Key = key });
                cell.Value += value.Second;
            }
        }
    }
}
