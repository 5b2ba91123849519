/*
 * Holds the state of one load through the Valet wizard and derives the load from it. Analyse turns
 * raw rows into typed columns, code/description pairs and relations; BuildModel copies that into
 * Columns, Rows, Preview and the relationships. The user then edits the columns, directly or
 * through SetCollateral and ManageCollateralChanges, and Renew recomputes relationships and
 * alerts. The Get methods read the same Columns, Rows and RelationshipPairs to compare the source
 * with a database's data dictionary and to build the data to load. A column's values sit at index
 * ID - 1 of every row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities;
using GalaSoft.MvvmLight;
using ValetSharedStructures;
using ValetSharedStructures.TYPES_VLT;

namespace BoardClientLibrary.Valet
{
    /// <summary>
    /// What the Valet wizard knows of a load: the source (a local or remote file, a SQL statement or a
    /// connector query), the target database, the columns of the source with what the user made of them,
    /// and what follows from them: cubes, entities, relationships and the alerts that stop the load.
    /// </summary>
    public class ValetModel : ObservableObject
    {
        /// <summary>
        /// The only date layouts accepted, parsed exactly with the invariant culture; a value with
        /// dots as separators matches none of them, so such a column is typed as text.
        /// </summary>
        private static readonly string[] DateFormats = { "yyyy-MM-dd", "yyyy-MM", "yyyy/MM/dd", "dd/MM/yyyy", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss" };

        private string m_FileName, m_Encoding, m_Statement, m_ConnectionString, m_TableName, m_SelectedDatabase;
        private bool m_EncodingDetectedFromFile, m_IsRemoteFile, m_IsLocalFile, m_FlatMode, m_IsBigData;
        private BoardConnectorQuery m_BoardConnectorQuery;

        public string FileName { get { return m_FileName; } set { Set(ref m_FileName, value); } }
        public string Encoding { get { return m_Encoding; } set { Set(ref m_Encoding, value); } }
        public bool EncodingDetectedFromFile { get { return m_EncodingDetectedFromFile; } set { Set(ref m_EncodingDetectedFromFile, value); } }
        public bool IsRemoteFile { get { return m_IsRemoteFile; } set { Set(ref m_IsRemoteFile, value); } }
        public bool IsLocalFile { get { return m_IsLocalFile; } set { Set(ref m_IsLocalFile, value); } }
        public string Statement { get { return m_Statement; } set { Set(ref m_Statement, value); } }
        /// <summary>The name of the SQL connection the statement runs on.</summary>
        public string ConnectionString { get { return m_ConnectionString; } set { Set(ref m_ConnectionString, value); } }
        public string TableName { get { return m_TableName; } set { Set(ref m_TableName, value); } }
        public BoardConnectorQuery BoardConnectorQuery { get { return m_BoardConnectorQuery; } set { Set(ref m_BoardConnectorQuery, value); } }
        public string SelectedDatabase { get { return m_SelectedDatabase; } set { Set(ref m_SelectedDatabase, value); } }
        /// <summary>The entities are loaded without relationships between them.</summary>
        public bool FlatMode { get { return m_FlatMode; } set { Set(ref m_FlatMode, value); } }
        public bool IsBigData { get { return m_IsBigData; } set { Set(ref m_IsBigData, value); } }

        /// <summary>
        /// Cleared and refilled in place by BuildModel; each column's ID is its one-based position
        /// in the source, used as the row index ID - 1.
        /// </summary>
        public ObservableCollection<ValetColumn> Columns { get; } = new ObservableCollection<ValetColumn>();
        /// <summary>The rows of the source, one value per column (in column ID order).</summary>
        public List<string[]> Rows { get; private set; } = new List<string[]>();
        /// <summary>The first rows of the source, by source column name.</summary>
        public DataView Preview { get; private set; }
        /// <summary>
        /// Replaced by a new list on every SetRelationships call, so a reference kept from before
        /// Renew points at the old pairs.
        /// </summary>
        public List<RelationshipPair> RelationshipPairs { get; private set; } = new List<RelationshipPair>();
        /// <summary>The relationships as trees: each parent column with the columns below it.</summary>
        public List<EntityTreeItem> RelationshipsHierarchy { get; private set; } = new List<EntityTreeItem>();
        /// <summary>
        /// Replaced rather than cleared by BuildModel and Renew; an empty list means no alert
        /// blocks the load.
        /// </summary>
        public List<string> Alerts { get; private set; } = new List<string>();
        /// <summary>The entities the discovery report puts on Discover's screens, by name, as the user ticks them there.</summary>
        public Dictionary<string, bool> ReportEntities { get; } = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Filtered from Columns on every read, so each use in a loop scans the columns again.
        /// </summary>
        public List<ValetColumn> Cubes
        {
            get { return Columns.Where(c => c.Include && c.Type == ColTypeEnum.cube).ToList(); }
        }

        public List<ValetColumn> Entities
        {
            get { return Columns.Where(c => c.Include && c.Type == ColTypeEnum.tr).ToList(); }
        }

        /// <summary>
        /// The first included date column; Renew raises an alert when there are more, so the load
        /// uses only this one.
        /// </summary>
        private ValetColumn TimeColumn
        {
            get { return Columns.FirstOrDefault(c => c.Include && c.Type == ColTypeEnum.td); }
        }

        /// <summary>Forgets the source (the encoding stays: it is chosen for the file about to be set).</summary>
        public void CleanValetSource()
        {
            // The chained assignment nulls all four, and each setter raises its own change
            // notification.
            FileName = Statement = ConnectionString = TableName = null;
            BoardConnectorQuery = null;
            IsRemoteFile = IsLocalFile = false;
        }

        /// <summary>Takes the columns, rows and relationships of an analysed source.</summary>
        public void BuildModel(ValetClass detection)
        {
            // Columns is cleared in place so bindings to the collection stay valid, while Rows and
            // Preview are replaced.
            Columns.Clear();
            foreach (var column in detection.Columns)
                Columns.Add(new ValetColumn(column));
            Rows = detection.Rows;
            var preview = new DataTable();
            foreach (var column in detection.Columns)
                preview.Columns.Add(column.Name);
            // The preview holds at most the first 100 rows; each row already has one value per
            // column, matching the table's columns.
            foreach (var row in Rows.Take(100))
                preview.Rows.Add(row.Cast<object>().ToArray());
            Preview = preview.DefaultView;
            SetRelationships(detection.Relations);
            // Alerts from an earlier source are dropped here; new ones come only from Renew.
            Alerts = new List<string>();
            // Preview and Alerts have setters that notify nothing, so their changes are announced
            // here.
            RaisePropertyChanged(() => Preview);
            RaisePropertyChanged(() => Alerts);
        }

        /// <summary>Reads a source's rows (the header first): numbers make cubes, dates the periods, other text entities; a text column in one-to-one match with an earlier, shorter one describes it.</summary>
        public static ValetClass Analyse(List<string[]> table, bool flatMode)
        {
            // An empty table has no header row, so null is returned; a header alone gives columns
            // and no rows.
            if (table.Count == 0)
                return null;
            var result = new ValetClass();
            // Each data row is padded or cut to the header's width: a header of 3 names and a row
            // of 2 values gives the 2 values plus one empty string.
            result.Rows = table.Skip(1).Select(r => Enumerable.Range(0, table[0].Length).Select(i => i < r.Length ? r[i] : "").ToArray()).ToList();
            for (int i = 0; i < table[0].Length; i++)
            {
                // Empty values are ignored for typing, so a column with no non-empty value is
                // neither numeric nor date and becomes text.
                var values = result.Rows.Select(r => r[i]).Where(v => v.Length > 0).ToList();
                var column = new ColumnClass { ID = i + 1, Name = table[0][i] };
                // Numeric is tested first and date only for non-numeric columns, so each column
                // gets exactly one of cube, td or tr.
                column.ColIsNumeric = values.Count > 0 && values.All(v => Number(v).HasValue);
                column.ColIsDate = values.Count > 0 && !column.ColIsNumeric && values.All(v => Date(v).HasValue);
                column.Type = column.ColIsNumeric ? ColTypeEnum.cube : column.ColIsDate ? ColTypeEnum.td : ColTypeEnum.tr;
                result.Columns.Add(column);
            }
            // Pairs each text column (the code) with the first later text column that matches it
            // one-to-one and is longer on average. Codes A1, B2 beside names North, South give 2
            // distinct codes, 2 names and 2 pairs, with average lengths 2 below 5, so the names
            // describe the codes.
            foreach (var code in result.Columns.Where(c => c.Type == ColTypeEnum.tr))
            {
                var desc = result.Columns.FirstOrDefault(c => c.ID > code.ID && c.Type == ColTypeEnum.tr && code.ColIdDesc == 0 && c.ColIdCode == 0
                    && OneToOne(result.Rows, code.ID - 1, c.ID - 1) && AverageLength(result.Rows, c.ID - 1) > AverageLength(result.Rows, code.ID - 1));
                if (desc == null)
                    continue;
                // The Where above is lazy, so a column made a description here is skipped when the
                // loop reaches it as a code.
                desc.Type = ColTypeEnum.desc;
                // Both columns hold the same pair of IDs: with a code of ID 2 and a description of
                // ID 3, both get ColIdCode 2 and ColIdDesc 3.
                code.ColIdCode = desc.ColIdCode = code.ID;
                code.ColIdDesc = desc.ColIdDesc = desc.ID;
            }
            // Only the text columns left after pairing are searched, so descriptions, dates and
            // cubes never form relations; in flat mode Relations is not set here.
            if (!flatMode)
                result.Relations = FindRelations(result.Columns.Where(c => c.Type == ColTypeEnum.tr).Select(c => c.ID).ToList(), result.Rows);
            return result;
        }

        /// <summary>
        /// Float style with the invariant culture takes a dot as the decimal separator and refuses
        /// thousands separators: 1.5 and 1e3 are numbers, 1,5 is not.
        /// </summary>
        public static double? Number(string value)
        {
            double number;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : (double?)null;
        }

        public static DateTime? Date(string value)
        {
            DateTime date;
            return DateTime.TryParseExact(value, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : (DateTime?)null;
        }

        /// <summary>
        /// Two columns match one-to-one when the count of distinct value pairs equals each column's
        /// distinct count: (A,x),(A,x),(B,y) give 2, 2 and 2, but adding (B,z) makes 3 pairs
        /// against 2 codes.
        /// </summary>
        private static bool OneToOne(List<string[]> rows, int a, int b)
        {
            // The unit separator keeps pairs such as "ab"+"c" and "a"+"bc" apart.
            var pairs = rows.Select(r => r[a] + "\u001f" + r[b]).Distinct().Count();
            return pairs == rows.Select(r => r[a]).Distinct().Count() && pairs == rows.Select(r => r[b]).Distinct().Count();
        }

        private static double AverageLength(List<string[]> rows, int column)
        {
            // With no rows the average is 0 instead of an exception, and 0 is never greater than
            // 0, so no description is found.
            return rows.Count == 0 ? 0 : rows.Average(r => r[column].Length);
        }

        /// <summary>
        /// Child and parent column IDs: a column whose every code goes with one code of a column with fewer
        /// codes aggregates into it. A relation that goes through a third column is left out.
        /// </summary>
        public static List<TypedPair<int, int>> FindRelations(List<int> columnIds, List<string[]> rows)
        {
            // Distinct count of a column by ID, recomputed for every pair tested.
            Func<int, int> distinct = id => rows.Select(r => r[id - 1]).Distinct().Count();
            // A child aggregates into a parent with fewer distinct codes when each child code
            // appears with one parent code: City with 4 codes, each in one of 2 countries, gives
            // the pair (City, Country).
            var found = (from child in columnIds
                         from parent in columnIds
                         where child != parent && distinct(parent) < distinct(child)
                            && rows.GroupBy(r => r[child - 1]).All(g => g.Select(r => r[parent - 1]).Distinct().Count() == 1)
                         select new TypedPair<int, int>(child, parent)).ToList();
            // Drops a pair when a chain child to a third column to parent exists: with City to
            // Region, Region to Country and City to Country, the last is removed.
            return found.Where(p => !found.Any(a => a.First == p.First && found.Any(b => b.First == a.Second && b.Second == p.Second))).ToList();
        }

        private void SetRelationships(IEnumerable<TypedPair<int, int>> relations)
        {
            // Pair First is the child ID and Second the parent ID, resolved to the column objects.
            RelationshipPairs = relations.Select(r => new RelationshipPair { Child = Column(r.First), Parent = Column(r.Second) }).ToList();
            var children = new HashSet<ValetColumn>(RelationshipPairs.Select(p => p.Child));
            // Roots are parents that are nobody's child, each listed once; Node builds their
            // subtrees.
            RelationshipsHierarchy = RelationshipPairs.Select(p => p.Parent).Where(p => !children.Contains(p)).Distinct().Select(Node).ToList();
            RaisePropertyChanged(() => RelationshipPairs);
            RaisePropertyChanged(() => RelationshipsHierarchy);
        }

        /// <summary>
        /// Builds a node and, recursively, its children from RelationshipPairs; pairs from
        /// FindRelations need strictly fewer parent codes, so they hold no cycle. Name and Include
        /// are copied now, so later column edits are not reflected in the tree.
        /// </summary>
        private EntityTreeItem Node(ValetColumn column)
        {
            return new EntityTreeItem
            {
                EntityName = column.BoardName,
                Column = column,
                Include = column.Include,
                Children = RelationshipPairs.Where(p => p.Parent == column).Select(p => (IEntityTreeItem)Node(p.Child)).ToList()
            };
        }

        private ValetColumn Column(int id)
        {
            return Columns.FirstOrDefault(c => c.ID == id);
        }

        /// <summary>
        /// Lazy: the rows are read again each time the result is enumerated.
        /// </summary>
        private IEnumerable<string> Values(ValetColumn column)
        {
            return Rows.Select(r => r[column.ID - 1]);
        }

        /// <summary>
        /// Finds the relationships again from the columns as the user left them, and the alerts: what
        /// stops the load into the database (described by its data dictionary, null for an empty one).
        /// </summary>
        public void Renew(DataDictionary dataDictionary)
        {
            // Relations are found among included entities only, so excluding or retyping a column
            // changes them; flat mode empties them.
            SetRelationships(FlatMode ? new List<TypedPair<int, int>>() : FindRelations(Entities.Select(c => c.ID).ToList(), Rows));
            var alerts = new List<string>();
            if (Cubes.Count == 0)
                alerts.Add("No column is loaded as a cube: make a column of numbers a cube.");
            if (Entities.Count == 0)
                alerts.Add("No column is loaded as an entity.");
            // Descriptions skip the name checks; duplicates are found ignoring case, so Sales and
            // SALES on two columns raise the alert.
            var named = Columns.Where(c => c.Include && c.Type != ColTypeEnum.desc).ToList();
            alerts.AddRange(named.Where(c => string.IsNullOrWhiteSpace(c.BoardName)).Select(c => string.Format("The column {0} has no name.", c.SourceName)));
            alerts.AddRange(named.Where(c => !string.IsNullOrWhiteSpace(c.BoardName)).GroupBy(c => c.BoardName, StringComparer.OrdinalIgnoreCase)
                .Where(g => g.Count() > 1).Select(g => string.Format("The name {0} is given to more than one column.", g.Key)));
            // A cube may have empty cells, but an entity needs a code and a date column a parsable
            // date in every row.
            alerts.AddRange(Cubes.Where(c => Values(c).Any(v => v.Length > 0 && !Number(v).HasValue)).Select(c => string.Format("The cube {0} holds values that are not numbers.", c.BoardName)));
            alerts.AddRange(Entities.Where(c => Values(c).Any(v => v.Length == 0)).Select(c => string.Format("The entity {0} has rows with no code.", c.BoardName)));
            var times = Columns.Where(c => c.Include && c.Type == ColTypeEnum.td).ToList();
            alerts.AddRange(times.Where(c => Values(c).Any(v => !Date(v).HasValue)).Select(c => string.Format("The column {0} holds values that are not dates.", c.BoardName)));
            if (times.Count > 1)
                alerts.Add("Only one column can give the periods.");
            // A description alerts unless its ColIdCode names an included entity other than
            // itself, for example once its code column is excluded.
            alerts.AddRange(Columns.Where(c => c.Include && c.Type == ColTypeEnum.desc && !Entities.Any(e => e.ID == c.ColIdCode && e.ID != c.ID))
                .Select(c => string.Format("The description {0} describes no entity.", c.BoardName)));
            // The database comparison runs only when no other alert exists, as CubeStructure
            // depends on the entities, relationships and date column checked above.
            if (dataDictionary != null && alerts.Count == 0)
            {
                var structure = new HashSet<string>(CubeStructure(dataDictionary), StringComparer.OrdinalIgnoreCase);
                foreach (var cube in Cubes)
                {
                    var stored = dataDictionary.Cubes.FirstOrDefault(c => string.Equals(c.Name, cube.BoardName, StringComparison.OrdinalIgnoreCase));
                    // An existing cube must be stored by the same set of entity names, compared
                    // ignoring case and order; every cube of the load shares one structure.
                    if (stored != null && !structure.SetEquals(stored.Structure.Select(i => dataDictionary.GetEntity(i).CoreEntity.Name)))
                        alerts.Add(string.Format("The cube {0} is stored in {1} by other entities.", cube.BoardName, dataDictionary.DatabaseName));
                }
            }
            Alerts = alerts;
            RaisePropertyChanged(() => Alerts);
        }

        /// <summary>The entities the cubes are stored by: those no other entity aggregates into, and the period of the dates.</summary>
        private List<string> CubeStructure(DataDictionary dataDictionary)
        {
            // The structure keeps the leaf entities: included ones that are parent in no pair.
            var parents = new HashSet<ValetColumn>(RelationshipPairs.Select(p => p.Parent));
            var names = Entities.Where(c => !parents.Contains(c)).Select(c => c.BoardName).ToList();
            if (TimeColumn != null)
                names.Add(TimeLevels(dataDictionary)[0]);
            return names;
        }

        /// <summary>The time entities the dates load into: Day (Month when every date is a first of the month) and the coarser ones the database has, Year always.</summary>
        private List<string> TimeLevels(DataDictionary dataDictionary)
        {
            // Unparsable dates are dropped; with none left, All is true on the empty list and
            // Month is chosen.
            var dates = Values(TimeColumn).Select(Date).Where(d => d.HasValue).ToList();
            var first = dates.All(d => d.Value.Day == 1) ? "Month" : "Day";
            var known = dataDictionary == null ? new List<string>() : dataDictionary.Entities.Values.Where(e => e.IsTemporal).Select(e => e.CoreEntity.Name).ToList();
            // Levels are taken in TimePeriods.Levels order from the finest one, keeping it, Year
            // and the temporal entities the database has, matched ignoring case.
            return TimePeriods.Levels.SkipWhile(l => l != first).Where(l => l == first || l == "Year" || known.Contains(l, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>What the load adds to the database: entities with the codes of the rows (and their descriptions), relations, the periods of the dates, and the cubes' values summed by entity codes.</summary>
        public ValetBlendData GetBlendData(DataDictionary dataDictionary, bool replace)
        {
            // levels stays null without a date column, and the cube grouping below then adds no
            // time code.
            var data = new ValetBlendData { Replace = replace, IsBigData = IsBigData };
            List<string> levels = null;
            if (TimeColumn != null)
            {
                levels = TimeLevels(dataDictionary);
                TimePeriods.AddPeriods(data, levels, Values(TimeColumn).Select(Date).Where(d => d.HasValue).Select(d => d.Value));
            }
            foreach (var entity in Entities)
            {
                // The description is the included desc column whose ColIdCode points at this
                // entity.
                var desc = Columns.FirstOrDefault(c => c.Include && c.Type == ColTypeEnum.desc && c.ColIdCode == entity.ID);
                // One element per distinct code; its description comes from the first row with
                // that code, or is the code itself.
                var elements = Rows.GroupBy(r => r[entity.ID - 1]).Select(g => new Element(0, g.Key, desc == null ? g.Key : g.First()[desc.ID - 1]));
                data.Entities.Add(new ValetBlendEntity { Name = entity.BoardName, Elements = elements.ToList() });
            }
            foreach (var pair in RelationshipPairs)
            {
                var relation = new ValetBlendRelation { Less = pair.Child.BoardName, More = pair.Parent.BoardName };
                // Each row maps the child code to its parent code, later rows overwriting earlier
                // ones for the same child.
                foreach (var row in Rows)
                    relation.Links[row[pair.Child.ID - 1]] = row[pair.Parent.ID - 1];
                data.Relations.Add(relation);
            }
            var parents = new HashSet<ValetColumn>(RelationshipPairs.Select(p => p.Parent));
            // The keys are the same leaf entities, in the same order, that CubeStructure lists, so
            // each cell key lines up with Structure with the time code last.
            var keys = Entities.Where(c => !parents.Contains(c)).ToList();
            foreach (var cube in Cubes)
            {
                var blend = new ValetBlendCube { Name = cube.BoardName, Structure = CubeStructure(dataDictionary) };
                // Rows with an empty cube value are skipped, the rest grouped by joined key and
                // summed: two rows for the same city and month holding 3 and 4 give one cell of 7.
                var cells = Rows.Where(r => r[cube.ID - 1].Length > 0)
                    .GroupBy(r => string.Join("\u001f", keys.Select(k => r[k.ID - 1]).Concat(levels == null ? new string[0] : new[] { TimePeriods.Code(levels[0], Date(r[TimeColumn.ID - 1]).Value) })));
                blend.Cells = cells.Select(g => new TypedPair<string[], double>(g.Key.Split('\u001f'), g.Sum(r => Number(r[cube.ID - 1]).Value))).ToList();
                data.Cubes.Add(blend);
            }
            return data;
        }

        private MergeTypeEnum MergeOf(string name, IEnumerable<string> stored)
        {
            return stored.Contains(name, StringComparer.OrdinalIgnoreCase) ? MergeTypeEnum.Merged : MergeTypeEnum.New;
        }

        private static IEnumerable<string> CubeNames(DataDictionary dataDictionary)
        {
            // A null dictionary stands for an empty database, so every name counts as new.
            return dataDictionary == null ? new string[0] : dataDictionary.Cubes.Select(c => c.Name);
        }

        private static IEnumerable<string> EntityNames(DataDictionary dataDictionary)
        {
            return dataDictionary == null ? new string[0] : dataDictionary.Entities.Values.Select(e => e.CoreEntity.Name);
        }

        /// <summary>Every cube column of the source (excluded ones too), then the cubes only the database has.</summary>
        public List<CubeClass> GetCubeList(DataDictionary dataDictionary)
        {
            // Every source cube column, excluded ones too, marked New or Merged by name ignoring
            // case.
            var list = Columns.Where(c => c.Type == ColTypeEnum.cube).Select(c => new CubeClass { Name = c.BoardName, Column = c, Include = c.Include, MergeType = MergeOf(c.BoardName, CubeNames(dataDictionary)) }).ToList();
            // Then the database cubes with no source cube of that name, with MergeType None and a
            // null Column.
            list.AddRange(CubeNames(dataDictionary).Where(n => !list.Any(c => string.Equals(c.Name, n, StringComparison.OrdinalIgnoreCase))).Select(n => new CubeClass { Name = n, MergeType = MergeTypeEnum.None }));
            return list;
        }

        public List<CubeClass> GetNewAndMergedCubes(DataDictionary dataDictionary)
        {
            // The null Column drops database-only cubes, and the Include test drops excluded
            // source cubes.
            return GetCubeList(dataDictionary).Where(c => c.Column != null && c.Include).ToList();
        }

        /// <summary>The entities of the cube that Discover puts on its screen: all but those the user took out of the discovery report.</summary>
        public List<int> GetReportEntities(Cube cube, DataDictionary dataDictionary)
        {
            bool include;
            // An entity absent from ReportEntities stays; one present stays only when marked true,
            // the name matched ignoring case.
            return cube.GetCubeEntityIdxs().Where(e => !ReportEntities.TryGetValue(dataDictionary.GetEntity(e).CoreEntity.Name, out include) || include).ToList();
        }

        public List<EntityTreeItem> GetNewAndMergedEntities(DataDictionary dataDictionary)
        {
            // Only included entities, unlike GetCubeList; each node keeps the default Include of
            // true.
            return Entities.Select(c => new EntityTreeItem { EntityName = c.BoardName, Column = c, MergeType = MergeOf(c.BoardName, EntityNames(dataDictionary)) }).ToList();
        }

        /// <summary>The entities of the database and of the source together, each tree from its most aggregate entity down.</summary>
        public List<IEntityTreeItem> GetEntitiesTree(DataDictionary dataDictionary)
        {
            // Keyed by name ignoring case, so a source column named like a database entity
            // replaces its node and is marked Merged.
            var nodes = new Dictionary<string, EntityTreeItem>(StringComparer.OrdinalIgnoreCase);
            var links = new List<KeyValuePair<string, string>>();
            if (dataDictionary != null)
                foreach (var entity in dataDictionary.Entities.Values.OrderBy(e => e.Idx))
                {
                    nodes[entity.CoreEntity.Name] = new EntityTreeItem { EntityName = entity.CoreEntity.Name, MergeType = MergeTypeEnum.None };
                    // Each link goes from an entity (Key) to one in its LessAggregate list
                    // (Value), the same parent-to-child direction as the source pairs below.
                    links.AddRange(entity.LessAggregate.Select(i => new KeyValuePair<string, string>(entity.CoreEntity.Name, dataDictionary.GetEntity(i).CoreEntity.Name)));
                }
            // Every text column is added, excluded ones too, with its Include flag.
            foreach (var column in Columns.Where(c => c.Type == ColTypeEnum.tr))
                nodes[column.BoardName] = new EntityTreeItem { EntityName = column.BoardName, Column = column, Include = column.Include, MergeType = nodes.ContainsKey(column.BoardName) ? MergeTypeEnum.Merged : MergeTypeEnum.New };
            links.AddRange(RelationshipPairs.Select(p => new KeyValuePair<string, string>(p.Parent.BoardName, p.Child.BoardName)));
            // Links with a missing end are skipped, and the Contains test keeps a child from being
            // added twice by links differing only in case.
            foreach (var link in links.Distinct())
                if (nodes.ContainsKey(link.Key) && nodes.ContainsKey(link.Value) && !nodes[link.Key].Children.Contains(nodes[link.Value]))
                    nodes[link.Key].Children.Add(nodes[link.Value]);
            // A name at the child end of any link is not a root, even when that link was skipped
            // above.
            var below = new HashSet<string>(links.Select(l => l.Value), StringComparer.OrdinalIgnoreCase);
            return nodes.Values.Where(n => !below.Contains(n.EntityName)).Cast<IEntityTreeItem>().ToList();
        }

        /// <summary>Records in changes (a working copy per column ID) what editing the column does to another one.</summary>
        public void SetCollateral(ValetColumn column, ValetColumn other, Dictionary<int, ValetColumn> changes, CollateralActionType action)
        {
            // Nothing is recorded for a missing column, an ID at or below 0, or the edited column
            // itself.
            if (other == null || other.ID <= 0 || column == null || other.ID == column.ID)
                return;
            ValetColumn copy;
            // The first action on a column copies it; later actions on that ID change the same
            // copy, so they add up before ManageCollateralChanges applies them.
            if (!changes.TryGetValue(other.ID, out copy))
                changes[other.ID] = copy = other.Copy();
            switch (action)
            {
                case CollateralActionType.Exclude:
                    copy.Include = false;
                    break;
                case CollateralActionType.ModCode:
                    copy.ColIdCode = copy.ColIdDesc = 0;
                    break;
                case CollateralActionType.Add:
                    // The other column becomes a Map whose code is itself and whose description is
                    // the edited column.
                    copy.Type = ColTypeEnum.Map;
                    copy.ColIdCode = copy.ID;
                    copy.ColIdDesc = column.ID;
                    break;
                case CollateralActionType.Remove:
                    copy.Type = ColTypeEnum.tr;
                    copy.ColIdCode = copy.ColIdDesc = 0;
                    break;
            }
        }

        public void ManageCollateralChanges(Dictionary<int, ValetColumn> changes)
        {
            // Only Include, Type and the two links are written back; names and match percentage
            // stay as the columns hold them.
            foreach (var change in changes.Values)
            {
                var column = Column(change.ID);
                column.Include = change.Include;
                column.Type = change.Type;
                column.ColIdCode = change.ColIdCode;
                column.ColIdDesc = change.ColIdDesc;
            }
        }
    }
}
