// Stand-in for the analytics server (see BoardServerInterface.cs): the crawler's search, the drill-down it
// offers, and layouts run over the cells of the database's cubes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>The databases the crawler searches: those of the connection.</summary>
        public static List<string> CrawlerGetDbList()
        {
            var user = CurrentUser;
            return Data.Databases.Select(d => d.Name).ToList();
        }

        /// <summary>The cubes, entities and members of the database, and the screens on it of the capsules the server keeps, whose names contain the text.</summary>
        public static Dictionary<CrawlerSourceEnum, List<TypedPair<Guid, CrawlerResult>>> CrawlerFind(string databaseName, string text)
        {
            var database = Database(databaseName);
            Func<string, bool> matches = s => s != null && s.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
            Func<CrawlerResult, TypedPair<Guid, CrawlerResult>> pair = r => new TypedPair<Guid, CrawlerResult>(Guid.NewGuid(), r);
            var result = new Dictionary<CrawlerSourceEnum, List<TypedPair<Guid, CrawlerResult>>>();
            result[CrawlerSourceEnum.Cubes] = database.Cubes.Where(c => matches(c.Name) || matches(c.Description))
                .Select(c => pair(new CrawlerCubeResult { DBName = databaseName, CubeIdx = c.Idx, Name = c.Description })).ToList();
            result[CrawlerSourceEnum.Entities] = database.Entities.Where(e => matches(e.Name) || matches(e.Description))
                .Select(e => pair(new CrawlerEntityResult { DBName = databaseName, EntityIdx = e.Idx, Name = e.Description })).ToList();
            result[CrawlerSourceEnum.Members] = database.Elements.Where(e => matches(e.Code) || matches(e.Description))
                .Select(e => pair(new CrawlerMemberResult { DBName = databaseName, EntityIdx = e.Entity, MemberIdx = e.Idx, Name = e.Description ?? e.Code })).ToList();
            result[CrawlerSourceEnum.Screens] = CapsuleFiles(Data.CapsuleRoot, "").SelectMany(file => ScreensFound(file.Key, file.Value, databaseName, matches)).Select(pair).ToList();
            return result;
        }

        private static IEnumerable<KeyValuePair<string, ServerCapsuleFile>> CapsuleFiles(ServerCapsuleFolder folder, string path)
        {
            string prefix = path == "" ? "" : path + "\\";
            return folder.Capsules.Select(c => new KeyValuePair<string, ServerCapsuleFile>(prefix + c.Name, c))
                .Concat(folder.Folders.SelectMany(f => CapsuleFiles(f, prefix + f.Name)));
        }

        private static IEnumerable<CrawlerResult> ScreensFound(string path, ServerCapsuleFile file, string databaseName, Func<string, bool> matches)
        {
            var capsule = Capsule.FromXml(file.Content);
            foreach (var screen in capsule.ScreenList.Keys.Select(k => capsule.Screens[k]).Where(s => s.DefaultDatabase == databaseName))
            {
                bool byName = matches(screen.ScreenName);
                if (byName || matches(screen.Description))
                    yield return new CrawlerScreenResult
                    {
                        DBName = databaseName, Name = screen.ScreenName, ScreenID = screen.Guid, ScreenTitle = screen.ScreenName, CapsuleFullPath = path,
                        CpsxName = System.IO.Path.GetFileNameWithoutExtension(file.Name), ScreenHasAnnotation = !string.IsNullOrEmpty(screen.Description),
                        ScreenInfoSource = byName ? ScreenInfoSourceEnum.ScreenName : ScreenInfoSourceEnum.Description
                    };
            }
        }

        /// <summary>The selection of the member alone.</summary>
        public static ClientFilters CrawlerGetSelect(string databaseName, int entityIdx, int memberIdx)
        {
            Database(databaseName);
            var filters = new ClientFilters();
            filters.Selections[databaseName] = new List<UserSelection> { new UserSelection(entityIdx, UserSelectionMode.Include) { ElementsList = { new UserSelectionElement(memberIdx) } } };
            return filters;
        }

        /// <summary>The layout that drills an entity down: by row the entities just below it (itself when none is), a block for each cube that reaches them.</summary>
        public static CoreLayout CrawlerGetLayout(string databaseName, int entityIdx)
        {
            var dictionary = AskDataDictionary(databaseName);
            var entity = dictionary.GetEntity(entityIdx);
            var layout = new CoreLayout { DatabaseName = databaseName, Title = entity.Description };
            layout.ByRowIdx.AddRange(entity.LessAggregate.Count > 0 ? entity.LessAggregate : new List<int> { entityIdx });
            foreach (var cube in dictionary.Cubes.Where(c => !c.IsExpression && layout.ByRowIdx.All(e => c.Structure.Any(s => dictionary.AggregatesInto(s, e)))))
                layout.AddBlockNoNotify(new InfocubeBlock { Cube = cube, DatabaseName = databaseName, Position = layout.Blocks.Count, TotalMode = TotalModeEnum.AggregateAll, RowTotal = true });
            return layout;
        }

        /// <summary>
        /// Runs a layout: the cube cells the selection leaves (the layout's own selection, else the filters', with
        /// the filters' pages replacing the selection on their entities), summed by the members of its axes; rows and
        /// columns are the members the cells reach (every active member when the layout shows no cube; one column
        /// for each block when the layout has no column entity). Algorithm blocks compute over the blocks' letters, ranking
        /// blocks over the first cube block, entity blocks show the member each row belongs to.
        /// </summary>
        public static LayoutResponse ExecuteLayout(CoreLayout layout, ClientFilters filters)
        {
            var database = Database(layout.DatabaseName);
            List<UserSelection> selections = layout.Selections;
            if (selections == null && filters != null)
                filters.Selections.TryGetValue(layout.DatabaseName, out selections);
            List<UserSelection> pages = null;
            if (filters != null)
                filters.Pages.TryGetValue(layout.DatabaseName, out pages);
            pages = pages ?? new List<UserSelection>();
            var all = (selections ?? new List<UserSelection>()).Where(s => pages.All(p => p.EntityIdx != s.EntityIdx)).Concat(pages).ToList();
            if (_user.UserSelections.ContainsKey(layout.DatabaseName))
                all.AddRange(_user.UserSelections[layout.DatabaseName]);
            var active = database.ComputeActive(all);
            var blocks = layout.BlocksDisplayTable;
            var cubeSums = blocks.OfType<InfocubeBlock>().ToDictionary(b => b.ID, b => database.Sum(database.Cubes.FirstOrDefault(c => c.Idx == b.CubeIdx), layout.ByRowIdx, layout.ByColIdx, active));
            var rows = Keys(database, layout.ByRowIdx, cubeSums.Values.SelectMany(s => s.Keys.Select(k => k.Item1)), cubeSums.Count > 0, active);
            var cols = Keys(database, layout.ByColIdx, cubeSums.Values.SelectMany(s => s.Keys.Select(k => k.Item2)), cubeSums.Count > 0 && layout.ByColIdx.Count > 0, active);

            var response = new LayoutResponse();
            var values = new object[rows.Count + 2, cols.Count * blocks.Count + 2];
            values[0, 1] = string.Join(" / ", layout.ByRowIdx.Select(e => database.Entities.First(x => x.Idx == e).Description));
            values[1, 1] = "Total";
            for (int i = 0; i < rows.Count; i++)
            {
                values[i + 2, 0] = string.Join(" ", rows[i].Select((m, k) => database.Element(layout.ByRowIdx[k], m).Code));
                values[i + 2, 1] = string.Join(" / ", rows[i].Select((m, k) => database.Element(layout.ByRowIdx[k], m).Description));
            }
            int column = 2;
            foreach (var col in cols)
            {
                string colName = string.Join(" / ", col.Select((m, k) => database.Element(layout.ByColIdx[k], m).Description));
                var blockValues = new Dictionary<Block, double?[]>();
                foreach (var block in blocks)
                {
                    var cells = new double?[rows.Count + 1];
                    for (int i = 0; i <= rows.Count; i++)
                        cells[i] = Compute(block, i < rows.Count ? rows[i] : null, col, rows, cubeSums, blockValues, i);
                    blockValues[block] = cells;
                    response.Columns.Add(block.ID);
                    values[0, column] = (colName.Length > 0 ? colName + " " : "") + block.Label;
                    values[1, column] = block is EntityBlock ? null : cells[rows.Count];
                    for (int i = 0; i < rows.Count; i++)
                        values[i + 2, column] = block is EntityBlock ? (object)database.EntityBlockText((EntityBlock)block, layout.ByRowIdx, rows[i]) : cells[i];
                    column++;
                }
            }
            response.Values = values;
            return response;
        }

        /// <summary>The value of a block on a row (null for the total row), from the blocks before it on the same column.</summary>
        private static double? Compute(Block block, int[] row, int[] col, List<int[]> rows, Dictionary<Guid, Dictionary<Tuple<string, string>, double>> cubeSums, Dictionary<Block, double?[]> before, int index)
        {
            if (block is InfocubeBlock)
            {
                var sums = cubeSums[block.ID];
                string colKey = string.Join(" ", col);
                double sum = 0;
                foreach (var cell in sums.Where(s => s.Key.Item2 == colKey && (row == null || s.Key.Item1 == string.Join(" ", row))))
                    sum += cell.Value;
                return sum * block.Factor;
            }
            if (block is AlgorithmBlock)
                return Evaluate(((AlgorithmBlock)block).Algorithm, before.ToDictionary(b => b.Key.Letter, b => b.Value[index]));
            var ranking = block as RankingBlock;
            var first = before.FirstOrDefault(b => b.Key is InfocubeBlock).Value;
            if (ranking == null || first == null || row == null)
                return null;
            double value = first[index] ?? 0, total = first[rows.Count] ?? 0;
            var others = first.Take(rows.Count).Select(v => v ?? 0).ToList();
            switch (ranking.RankingFunction)
            {
                case RankingFunctionsEnum.Rank: return others.Count(v => v > value) + 1;
                case RankingFunctionsEnum.PercentOfTotal: return total == 0 ? (double?)null : 100 * value / total;
                default: return total == 0 ? (double?)null : 100 * others.Where(v => v >= value).Sum() / total;
            }
        }

        /// <summary>An algorithm such as "a/b*100" over the values of the blocks by letter; null when it cannot be computed.</summary>
        private static double? Evaluate(string algorithm, Dictionary<string, double?> letters)
        {
            if (string.IsNullOrWhiteSpace(algorithm))
                return null;
            bool missing = false;
            string expression = Regex.Replace(algorithm.ToLowerInvariant(), "[a-z]+", m =>
            {
                double? v;
                if (!letters.TryGetValue(m.Value, out v) || !v.HasValue)
                    missing = true;
                return (v ?? 0).ToString(CultureInfo.InvariantCulture);
            });
            if (missing)
                return null;
            try
            {
                var result = Convert.ToDouble(new DataTable().Compute(expression, null), CultureInfo.InvariantCulture);
                return double.IsNaN(result) || double.IsInfinity(result) ? (double?)null : result;
            }
            catch (Exception ex) when (ex is EvaluateException || ex is SyntaxErrorException || ex is InvalidCastException || ex is OverflowException || ex is DivideByZeroException)
            {
                return null;
            }
        }

        /// <summary>The members of the axis on each row: those the cells reach, or every combination of active members when there are no cubes.</summary>
        private static List<int[]> Keys(ServerDatabase database, List<int> axis, IEnumerable<string> reached, bool fromCells, Dictionary<int, HashSet<int>> active)
        {
            if (fromCells)
                return reached.Distinct().Select(k => k.Length == 0 ? new int[0] : k.Split(' ').Select(int.Parse).ToArray())
                    .OrderBy(k => string.Join(" ", k.Select((m, i) => database.Element(axis[i], m).Code)), StringComparer.Ordinal).ToList();
            IEnumerable<int[]> keys = new[] { new int[0] };
            foreach (var entity in axis)
                keys = keys.SelectMany(k => database.ElementsOf(entity).Where(e => active[entity] == null || active[entity].Contains(e.Idx)).Select(e => k.Concat(new[] { e.Idx }).ToArray()));
            return keys.ToList();
        }

    }

    public partial class ServerDatabase
    {
        public ServerElement Element(int entityIdx, int elementIdx)
        {
            return Elements.First(e => e.Entity == entityIdx && e.Idx == elementIdx);
        }

        /// <summary>
        /// The cube's active cells summed by the members of the row and column entities they aggregate into,
        /// keyed by those members ("idx idx" of the rows, of the columns); none when the cube does not reach an axis.
        /// </summary>
        public Dictionary<Tuple<string, string>, double> Sum(ServerCube cube, List<int> rows, List<int> cols, Dictionary<int, HashSet<int>> active)
        {
            var sums = new Dictionary<Tuple<string, string>, double>();
            if (cube == null)
                return sums;
            var structure = cube.StructureList;
            foreach (var cell in cube.Cells)
            {
                var key = cell.KeyList;
                if (Enumerable.Range(0, structure.Count).Any(i => active[structure[i]] != null && !active[structure[i]].Contains(key[i])))
                    continue;
                var rowKey = rows.Select(e => Reach(structure, key, e)).ToList();
                var colKey = cols.Select(e => Reach(structure, key, e)).ToList();
                if (rowKey.Concat(colKey).Any(m => !m.HasValue) || rows.Select((e, i) => active[e] != null && !active[e].Contains(rowKey[i].Value)).Concat(cols.Select((e, i) => active[e] != null && !active[e].Contains(colKey[i].Value))).Any(x => x))
                    continue;
                var k = Tuple.Create(string.Join(" ", rowKey), string.Join(" ", colKey));
                double sum;
                sums.TryGetValue(k, out sum);
                sums[k] = sum + cell.Value;
            }
            return sums;
        }

        private int? Reach(List<int> structure, List<int> key, int entity)
        {
            for (int i = 0; i < structure.Count; i++)
            {
                var member = MapUp(structure[i], key[i], entity);
                if (member.HasValue)
                    return member;
            }
            return null;
        }

        /// <summary>The description of the member of the block's entity the row's members aggregate into.</summary>
        public string EntityBlockText(EntityBlock block, List<int> rows, int[] row)
        {
            var member = Enumerable.Range(0, rows.Count).Select(i => MapUp(rows[i], row[i], block.EntityIdx)).FirstOrDefault(m => m.HasValue);
            return member.HasValue ? Element(block.EntityIdx, member.Value).Description : null;
        }
    }
}
