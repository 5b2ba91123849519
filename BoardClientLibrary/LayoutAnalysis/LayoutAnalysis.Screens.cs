using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;

namespace LayoutAnalysis
{
    public static partial class LayoutAnalysis
    {
        /// <summary>
        /// The entities the layout can have on its axes: those every cube of its blocks reaches, itself or
        /// through the entities it aggregates into (a data flow cannot aggregate: only those it is stored
        /// by); every entity while it shows no cube.
        /// </summary>
        public static List<int> GetLayoutAxes(DataDictionary dataDictionary, CoreLayout layout, bool isDataFlow)
        {
            var cubes = layout.Blocks.Values.OfType<InfocubeBlock>().Select(b => b.Cube).Where(c => c != null).ToList();
            return dataDictionary.Entities.Keys.Where(e => cubes.All(cube => isDataFlow ? cube.Structure.Contains(e) : cube.Structure.Any(s => dataDictionary.AggregatesInto(s, e)))).OrderBy(e => e).ToList();
        }
    }
}
