using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;

namespace LayoutAnalysis
{
    /// <summary>What a layout can show, from the structure of its database.</summary>
    public static class LayoutAnalysis
    {
        /// <summary>
        /// The cubes a layout can show: those whose structure reaches each entity of the layout's axes,
        /// itself or through the entities it aggregates into.
        /// </summary>
        public static List<Cube> GetLayoutCubes(DataDictionary dataDictionary, CoreLayout layout)
        {
            var axes = layout.ByRowIdx.Concat(layout.ByColIdx).ToList();
            return dataDictionary.Cubes.Where(cube => axes.All(entity => cube.Structure.Any(s => Reaches(dataDictionary, s, entity)))).ToList();
        }

        private static bool Reaches(DataDictionary dataDictionary, int from, int to)
        {
            return from == to || dataDictionary.GetEntity(from).MoreAggregate.Any(parent => Reaches(dataDictionary, parent, to));
        }
    }
}
