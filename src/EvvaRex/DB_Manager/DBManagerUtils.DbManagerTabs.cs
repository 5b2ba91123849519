using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;

namespace EvvaRex.DB_Manager
{
    public static partial class DBManagerUtils
    {
        /// <summary>
        /// The rows of the relations matrix (the time entities, or every other entity, tree by tree from the most
        /// detailed up) and, for each, the entities it aggregates into.
        /// </summary>
        public static Dictionary<Entity, List<Entity>> GetRelations(DataDictionary dd, bool isTemporal, out List<Entity> entities)
        {
            entities = dd.Entities.Values.Where(e => e.IsTime == isTemporal).OrderBy(e => e.Tree == 0).ThenBy(e => e.Tree).ThenBy(e => e.Level).ThenBy(e => e.Idx).ToList();
            return entities.ToDictionary(e => e, e => e.MoreAggregate.Select(dd.GetEntity).Where(m => m != null).ToList());
        }
    }
}
