using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities;

namespace LayoutAnalysis
{
    /// <summary>What a layout can show, from the structure of its database.</summary>
    public static partial class LayoutAnalysis
    {
        /// <summary>
        /// The cubes a layout can show: those whose structure reaches each entity of the layout's axes,
        /// itself or through the entities it aggregates into.
        /// </summary>
        public static List<Cube> GetLayoutCubes(DataDictionary dataDictionary, CoreLayout layout)
        {
            var axes = layout.ByRowIdx.Concat(layout.ByColIdx).ToList();
            return dataDictionary.Cubes.Where(cube => axes.All(entity => cube.Structure.Any(s => dataDictionary.AggregatesInto(s, entity)))).ToList();
        }

        /// <summary>
        /// How each block of the layout can be executed, by block ID, and the whole layout under Guid.Empty:
        /// green when its cube is stored by every entity of the axes, yellow when the cube must be aggregated
        /// to some of them (a logical view), red when it cannot reach one; other blocks are not rated. The
        /// sizes count the cells of the axes, all of them and those the selection (and the entities the
        /// screen fixes to one member) leaves.
        /// </summary>
        public static Dictionary<Guid, LayoutBlockParams> GetLayoutAnalysisAll(DataDictionary dataDictionary, CoreLayout layout, ClientFilters clientFilters, List<int> fixedEntities)
        {
            var axes = layout.ByRowIdx.Concat(layout.ByColIdx).Select(dataDictionary.GetEntity).Where(e => e != null).ToList();
            long size = axes.Aggregate(1L, (n, e) => n * e.CoreEntity.ItemNumber);
            long selected = axes.Aggregate(1L, (n, e) => n * SelectedCount(clientFilters, layout.DatabaseName, e, fixedEntities));

            var result = new Dictionary<Guid, LayoutBlockParams>();
            foreach (var block in layout.BlocksDisplayTable)
            {
                var cubeBlock = block as InfocubeBlock;
                var analysis = new LayoutBlockParams { LayoutBlockTrafficLight = LayoutAnalysisTrafficLight.NA, Size = -1, SizeSelected = -1, Message = string.Empty };
                if (cubeBlock != null)
                {
                    analysis = new LayoutBlockParams { Size = size, SizeSelected = selected, Histogram = size == 0 ? 0 : (int)(100 * selected / size) };
                    Rate(analysis, dataDictionary, cubeBlock.Cube, axes);
                }
                result[block.ID] = analysis;
            }

            var rated = result.Values.Where(p => p.LayoutBlockTrafficLight != LayoutAnalysisTrafficLight.NA).ToList();
            var worst = rated.OrderByDescending(p => p.LayoutBlockTrafficLight).FirstOrDefault();
            result[Guid.Empty] = new LayoutBlockParams
            {
                LayoutBlockTrafficLight = worst == null ? LayoutAnalysisTrafficLight.NA : worst.LayoutBlockTrafficLight,
                Size = worst == null ? -1 : size * rated.Count,
                SizeSelected = worst == null ? -1 : selected * rated.Count,
                Histogram = worst == null ? 0 : worst.Histogram,
                Message = worst == null ? string.Empty : worst.Message
            };
            return result;
        }

        private static void Rate(LayoutBlockParams analysis, DataDictionary dataDictionary, Cube cube, List<Entity> axes)
        {
            if (cube == null)
            {
                analysis.LayoutBlockTrafficLight = LayoutAnalysisTrafficLight.Red;
                analysis.Message = "The block has no cube.";
                return;
            }
            var unreached = axes.FirstOrDefault(e => !cube.Structure.Any(s => dataDictionary.AggregatesInto(s, e.Idx)));
            var aggregated = axes.FirstOrDefault(e => !cube.Structure.Contains(e.Idx));
            if (unreached != null)
            {
                analysis.LayoutBlockTrafficLight = LayoutAnalysisTrafficLight.Red;
                analysis.Message = string.Format("{0} is not stored by {1}.", cube.Description, unreached.Description);
            }
            else if (aggregated != null)
            {
                analysis.LayoutBlockTrafficLight = LayoutAnalysisTrafficLight.Yellow;
                analysis.Message = string.Format("{0} is aggregated to {1}.", cube.Description, aggregated.Description);
            }
            else
            {
                analysis.LayoutBlockTrafficLight = LayoutAnalysisTrafficLight.Green;
                analysis.Message = string.Empty;
            }
        }

        /// <summary>How many members of the entity the selection leaves; one for an entity the screen fixes.</summary>
        private static long SelectedCount(ClientFilters clientFilters, string databaseName, Entity entity, List<int> fixedEntities)
        {
            if (fixedEntities != null && fixedEntities.Contains(entity.Idx))
                return 1;
            GenericSerializableHashtable<int, int> counts;
            int count;
            if (clientFilters.ActiveCountSelection.TryGetValue(databaseName, out counts) && counts.TryGetValue(entity.Idx, out count))
                return count;
            var selection = clientFilters.GetClientSelection(databaseName, entity.Idx);
            return selection != null && selection.Mode == UserSelectionMode.Include ? selection.ElementsList.Count : entity.CoreEntity.ItemNumber;
        }
    }
}

namespace BoardSharedStructures
{
    /// <summary>How a block (or a whole layout) can be executed, and the size of its query.</summary>
    public class LayoutBlockParams
    {
        public BoardUtilities.LayoutAnalysisTrafficLight LayoutBlockTrafficLight { get; set; }
        /// <summary>Cells of the query; -1 when not rated.</summary>
        public long Size { get; set; }
        /// <summary>Cells the selection leaves; -1 when not rated.</summary>
        public long SizeSelected { get; set; }
        /// <summary>The selected cells in percent of all of them.</summary>
        public int Histogram { get; set; }
        public string Message { get; set; }
    }
}

namespace BoardUtilities
{
    /// <summary>From best to worst; NA: not rated.</summary>
    public enum LayoutAnalysisTrafficLight
    {
        NA,
        Green,
        Yellow,
        Red
    }
}
