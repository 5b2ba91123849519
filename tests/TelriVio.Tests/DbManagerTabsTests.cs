/*
 * Tests of the DB Manager's features, each driven through the server facade and, where a tab has
 * one, its client data source or view model: verify and optimize, restore, cube versions and
 * alignment, clearing, maximum-item checks, new and replicated entities, member code clashes,
 * sparsities, relations and normalization, the rules list, time ranges, forecasting, clustering,
 * the federator, data mart tables and cube extraction. Every test shares the static Server state
 * through the "Server" collection. The expected values depend on the sample Sales and Finance
 * databases that the session provides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities;
using EvvaRex.DB_Manager;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>The DB Manager's tabs through their data sources, view models and the server.</summary>
    [Collection("Server")]
    public class DbManagerTabsTests : AdminSession
    {
        /// <summary>
        /// Reads the server-side database directly rather than its data dictionary. First throws if
        /// no database has that name.
        /// </summary>
        private static BoardServerInterface.ServerDatabase Db(string name = "Sales")
        {
            return Server.Data.Databases.First(d => d.Name == name);
        }

        [Fact]
        public void OptimizeDropsCellsOfMissingMembersAndLogsIt()
        {
            // The new cell sits at member 9 of the first dimension, which the verify step reports.
            // Called with false, DBVerify only reports; called with true, it removes such cells
            // and logs the removal.
            Db().Cubes[0].Cells.Add(new BoardServerInterface.ServerCell { Key = "9 1 1", Value = 5 });
            Assert.Contains("1 cells of the cube Revenue are at members", Server.DBVerify("Sales", false));
            Server.DBVerify("Sales", true);
            Assert.DoesNotContain(Db().Cubes[0].Cells, c => c.Key == "9 1 1");
            Assert.Contains("cells of the cube Revenue removed", Server.GetLog("Sales", false)["Log"]);
            Assert.Equal("No problems found.", Server.DBVerify("Sales", false));
        }

        [Fact]
        public void RestorePutsBackTheBackup()
        {
            // Finance is the only database with a backup, and after the restore its first cube
            // holds one cell.
            Assert.Equal(new List<string> { "Finance" }, Server.GetAvailableDatabasesToRestore());
            Server.RestoreDatabase("Finance");
            Assert.Single(Db("Finance").Cubes[0].Cells);
        }

        [Fact]
        public void VersionsGridAddsAndDropsAVersionByItsCells()
        {
            var dd = Server.AskDataDictionary("Sales");
            var cube = dd.GetCube(1);
            var rows = new System.Collections.ObjectModel.ObservableCollection<Entity>(dd.GetCubeEntities(dd.GetCubeRoots(cube)));
            // Rows are the entities of the cube's roots. Column 1 edits version 2, as the check on
            // Version[2] shows, and column 0 shows version 1.
            var grid = new global::EvvaRex.DB_Manager.CubeVersionControl.CubeVersionsDataSource(rows, cube, 255);
            int year = rows.IndexOf(dd.GetEntity(1)), region = rows.IndexOf(dd.GetEntity(4));
            // Normal and Sparsity both add the row's entity to version 2, giving dimensions 1 and
            // 4. Setting both back to None removes the version entirely.
            grid.SetData(year, 1, new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.Normal));
            grid.SetData(region, 1, new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.Sparsity));
            Assert.Equal(new[] { 1, 4 }, cube.Version[2].Dimensions.Select(d => d.EntityIdx));
            Assert.Equal(CellVersionTypeEnum.Sparsity, grid.GetData(region, 1).Data);
            Assert.Equal(CellVersionTypeEnum.Normal, grid.GetData(rows.IndexOf(dd.GetEntity(2)), 0).Data);
            grid.SetData(year, 1, new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.None));
            grid.SetData(region, 1, new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.None));
            Assert.False(cube.Version.Contains(2));
        }

        [Fact]
        public void NewVersionIsAlignedAndVerifiedAgainstTheFirst()
        {
            var cube = Server.AskDataDictionary("Sales").GetCube(1);
            cube.Version.Add(new CubeVersion { VersionNumber = 2, Dimensions = { new Dimension { EntityIdx = 1 }, new Dimension { EntityIdx = 4 } } });
            // CubeDefine creates version 2 by year and region. DBManagement_CubeVerify then
            // returns one checksum per version, and the two match while the versions are aligned.
            Server.CubeDefine("Sales", cube, CubeVersionsCreationMode.Default, null, false, false);
            var checksums = Server.DBManagement_CubeVerify("Sales", cube);
            Assert.Equal(3250, checksums[1]);
            Assert.Equal(checksums[1], checksums[2]);
            // This server version has two-part keys, matching the two dimensions of version 2.
            Assert.Equal(1500, Db().Cubes[0].Versions[0].Cells.Single(c => c.Key == "1 1").Value);
            // The extra cell goes only into the cube's own cells, so the two checksums differ
            // until CubeAlign rebuilds the version: 3250 + 50 = 3300.
            Db().Cubes[0].Cells.Add(new BoardServerInterface.ServerCell { Key = "5 1 1", Value = 50 });
            Assert.NotEqual(Server.DBManagement_CubeVerify("Sales", cube)[1], Server.DBManagement_CubeVerify("Sales", cube)[2]);
            Server.CubeAlign("Sales", cube.Idx, 0);
            Assert.Equal(3300, Server.DBManagement_CubeVerify("Sales", cube)[2]);
        }

        [Fact]
        public void ClearingACubeOnASelectionKeepsTheOtherCells()
        {
            var filters = new ClientFilters();
            var europe = new UserSelection { EntityIdx = 4 };
            europe.ElementsList.Add(new UserSelectionElement { ElementIdx = 1 });
            // The selection holds member 1 of entity 4, so clearing removes only the Revenue cells
            // under it and leaves the two listed keys.
            filters.Selections["Sales"] = new List<UserSelection> { europe };
            Server.ClearCube("Sales", "Revenue", true, filters);
            Assert.Equal(new[] { "3 3 1", "4 4 1" }, Db().Cubes[0].Cells.Select(c => c.Key));
        }

        [Fact]
        public void MaxItemCheckNamesEntitiesOfStandardCubesWithoutMaximum()
        {
            var dd = Server.AskDataDictionary("Sales");
            // A maximum of 0 on Product gets it named in the message. Once both cubes are BigData,
            // the check has nothing to report and returns null.
            dd.GetEntity(5).CoreEntity.MaxItemNumber = 0;
            Assert.Contains("Product", DBManagerUtils.CheckMaxItemConsistency(dd, dd.Entities_Flat));
            dd.GetCube(1).BigDataMode = BigDataModeEnum.BigData;
            dd.GetCube(2).BigDataMode = BigDataModeEnum.BigData;
            Assert.Null(DBManagerUtils.CheckMaxItemConsistency(dd, dd.Entities_Flat));
        }

        [Fact]
        public void NewEntityGetsItsGroupAndMembersWhichItsReplicaShares()
        {
            // Idx 0 marks the entity as new. The group's Items {0, 5} show 0 replaced by the index
            // the commit assigns.
            var core = new CoreEntity { Idx = 0, Description = "Channel", MaxItemNumber = 50, CodeWidth = 4, DescWidth = 20 };
            var changes = new BoardServerInterface.ServerActions.EntitiesManagementParams { GroupList = new List<BoardSharedStructures.DBManagement.DB_Group> { new BoardSharedStructures.DBManagement.DB_Group("Sales") { Items = { 0, 5 } } } };
            changes.EntitiesChanged[core] = DBActionEnum.Add;
            var dd = Server.CommitEntitiesChanges("Sales", changes).DD;
            var channel = dd.Entities.Values.Single(e => e.Description == "Channel");
            Assert.Equal(new[] { channel.Idx, 5 }, dd.EntityGroups[0].Items);
            Assert.Equal("Sales", channel.AssignedGroup);
            // The replica shares the original's members, so the member added to Channel gives the
            // replica an ItemNumber of 1, and IdxOriginal points back to Channel.
            Server.ReplicateEntity("Sales", channel.Idx);
            var members = new BoardServerInterface.ServerActions.Workspace.ElementsManagementParams { EntityIdx = channel.Idx, ElementsChanges = new List<TypedPair<Element, DBActionEnum>> { new TypedPair<Element, DBActionEnum>(new Element(0, "WEB", "Web shop"), DBActionEnum.Add) } };
            dd = Server.CommitElementsChanges("Sales", members).DD;
            var replica = dd.GetEntity(dd.GetEntity(channel.Idx).IdxReplicated);
            Assert.Equal(1, replica.CoreEntity.ItemNumber);
            Assert.Equal(channel.Idx, replica.IdxOriginal);
        }

        [Fact]
        public void MemberCodeClashesWithPendingAddsButNotWithPendingRemovals()
        {
            var entity = Server.AskDataDictionary("Sales").GetEntity(5);
            var bikes = new Element(1, "P1", "Bikes");
            var pending = new System.Collections.ObjectModel.ObservableCollection<BoardServerInterface.ServerActions.Workspace.Operation> { new BoardServerInterface.ServerActions.Workspace.AddElementOperation(new Element(0, "P9", "Scooters")) };
            // P9 clashes with the pending add. Bikes checked against itself is no clash, and a
            // code held only by a pending removal is not one either.
            Assert.True(BoardClientLibrary.CheckElement.CodeExists(new Element(0, "P9", null), entity, "Sales", "P9", new List<Element> { bikes }, pending));
            Assert.False(BoardClientLibrary.CheckElement.CodeExists(bikes, entity, "Sales", "P1", new List<Element> { bikes }, pending));
            pending.Add(new BoardServerInterface.ServerActions.Workspace.RemoveElementOperation(new Element(0, "P8", "Old")));
            Assert.False(BoardClientLibrary.CheckElement.CodeExists(new Element(0, "P8", null), entity, "Sales", "P8", new List<Element>(), pending));
        }

        [Fact]
        public void SparseEntitiesOfAVersionMakeASparsityWithItsCapacity()
        {
            // Sparse lists entity indexes, which become a sparsity named from their descriptions
            // joined by " x ". Its capacity reads 1000000 before SaveSparsities changes it to
            // 5000.
            Db().Cubes[0].Sparse = "3 5";
            var sparsity = Server.GetSparsities("Sales").Single();
            Assert.Equal("City x Product", sparsity.Name);
            Assert.Equal(1000000, sparsity.MaxItemNr);
            Server.SaveSparsities("Sales", new List<BoardSharedStructures.DBManagement.SparsityOperation> { new BoardSharedStructures.DBManagement.SparsityOperation(sparsity.Name, 5000, BoardSharedStructures.DBManagement.SparseModeEnum.Large) });
            Assert.Equal(5000, Server.GetSparsities("Sales").Single().MaxItemNr);
        }

        [Fact]
        public void RelationsMatrixListsEachEntityWithTheEntitiesItAggregatesInto()
        {
            var dd = Server.AskDataDictionary("Sales");
            // With false the rows are City, Region and Product, and with true the list holds Month
            // and Year. The single column holds each row's aggregating entity, and Region has
            // none, so its cell is null.
            var matrix = new RelationsDataSource(dd, false);
            Assert.Equal(new[] { "City", "Region", "Product" }, Enumerable.Range(0, matrix.RowsCount).Select(r => matrix.GetRowHeader(r).Description));
            Assert.Equal(1, matrix.ColumnsCount);
            Assert.Equal("Region", matrix.GetData(0, 0).Description);
            Assert.Null(matrix.GetData(1, 0));
            Assert.Equal(new[] { "Month", "Year" }, new RelationsDataSource(dd, true).Entities.Select(e => e.Description));
        }

        [Fact]
        public void NormalizingLinksMembersThroughTheIntermediateEntity()
        {
            Server.RelationDefine("Sales", 4, new List<int> { 5 });
            Server.RelationDefine("Sales", 3, new List<int> { 4, 5 });
            // Product already aggregates into Region, so making Product aggregate into City would
            // close a loop, and the server refuses it.
            Assert.Throws<BoardClientException>(() => Server.RelationDefine("Sales", 5, new List<int> { 3 }));
            Server.RelationElementsSetIdx("Sales", 4, 5, new GenericSerializableHashtable<int, int> { { 1, 1 }, { 2, 2 } });
            // City's direct link to Product is also reachable through Region, so the bottom-up
            // scan lists it, and normalizing through entity 4 removes it.
            Assert.Contains(Server.RelationsScanBottomUp("Sales"), p => p.First == 3 && p.Second == 5);
            Server.NormalizeExec("Sales", new List<NormalizationPath> { new NormalizationPath(3, 5, 4, true) });
            // Each position is a City member index and holds that member's Product index, reached
            // through its Region; position 0 holds 0.
            Assert.Equal(new[] { 0, 1, 1, 2, 2 }, Server.RelationElementsGetIdx("Sales", 3, 5));
            Assert.DoesNotContain(Server.RelationsScanBottomUp("Sales"), p => p.First == 3 && p.Second == 5);
        }

        [Fact]
        public void RuleListShowsEveryMemberWithItsFormula()
        {
            var product = Server.AskDataDictionary("Sales").GetEntity(5);
            // The list has one entry for each of Product's three members, and only member 2
            // carries a formula. Descriptions take the form "[code] - description".
            var rules = new VirtualizedRulesList(product, "Sales", new List<RuleElementType> { new RuleElementType { ElementIdx = 2, Formula = "P1*0.1" } });
            Assert.Equal(3, rules.Count);
            Assert.Equal(new[] { "", "P1*0.1", "" }, rules.Select(r => r.Formula));
            Assert.Equal("[P2] - Helmets", rules[1].Description);
            Assert.Equal(2, rules[1].RuleElementType.ElementIdx);
        }

        [Fact]
        public void NewDatabaseGetsItsTimeRangeWhichOnlyGrows()
        {
            var range = new BoardSharedStructures.DBManagement.DBManager_TimeProperties { YearFrom = 2025, YearTo = 2026, ActiveQuarter = true };
            Server.CreateNewTimeRange(range, "Plan");
            var read = Server.GetTimeRange("Plan");
            Assert.Equal(range, read);
            Assert.Equal(2025, read.GetAvailableYearsFrom(false).First());
            // With true, the list of years starts before YearFrom.
            Assert.Equal(1990, read.GetAvailableYearsFrom(true).First());
            // Widening YearTo and merging keeps the other settings, and ActiveQuarter adds Quarter
            // to the entities created.
            read.UpdateRange(2025, 2027);
            Server.MergeTimeRange(read, "Plan");
            Assert.Equal(2027, Server.GetTimeRange("Plan").YearTo);
            Assert.Equal(new[] { "Month", "Quarter", "Year" }, Server.AskDataDictionary("Plan").Entities.Values.Select(e => e.Description).OrderBy(d => d));
            read.ClearRange();
            // A cleared range, once merged, reads back with a YearFrom of 0.
            Server.MergeTimeRange(read, "Plan");
            Assert.Equal(0, Server.GetTimeRange("Plan").YearFrom);
        }

        [Fact]
        public void ForecastContinuesEachSeriesTrendIntoTheCube()
        {
            var model = BeamScenarioModel.Create();
            model.DisplayName = "Units";
            model.TargetCubeIdx = 2;
            model.TemporalEntityIdx = 2;
            model.AutoComplete = true;
            // Called with false, it learns and writes into cube 2 along entity 2. The second call,
            // with true and AutoComplete off, returns a text that contains "model applied".
            Server.BeamForecast(model, false, "Sales");
            var cells = Db().Cubes[1].Cells.ToDictionary(c => c.Key, c => c.Value);
            Assert.Equal(4, cells["4 1"], 6);
            Assert.Equal(2.5, cells["5 1"], 6);
            Assert.StartsWith("1 series learned from 2025-11 to 2026-01", Server.LoadBeamScenarioResults("Sales", model.Name));
            model.AutoComplete = false;
            Assert.Contains("model applied", Server.BeamForecast(model, true, "Sales"));
        }

        [Fact]
        public void ClusteringGroupsMembersByTheirAttributeValues()
        {
            ServiceLocator.DataDictionaryService = BoardBaseClasses.BoardContext.Current;
            // A layout with one infocube block on cube 1 that feeds the clustering as an attribute
            // block.
            var layout = new CoreLayout { DatabaseName = "Sales" };
            var block = new InfocubeBlock("Sales", false);
            layout.Blocks.Add(block.ID, block);
            block.Cube = Server.AskDataDictionary("Sales").GetCube(1);
            var model = BeamClusteringModel.Create();
            model.CoreLayout = layout;
            model.SourceEntityIdx = 3;
            model.TargetEntityIdx = 4;
            model.NumberOfClusters = 2;
            model.Blocks = new[] { new BeamBlock { BlockId = block.ID, BlockType = BeamBlockType.Attribute } };
            Server.BeamCluster(model, "Sales");
            // City members are assigned to one of 2 Region members; each position is a City member
            // index and holds its new Region member.
            Assert.Equal(new[] { 0, 2, 1, 2, 2 }, Server.RelationElementsGetIdx("Sales", 3, 4));
            Assert.StartsWith("Cluster 1: 1 members", Server.LoadBeamClusteringResults("Sales", model.Name));
        }

        [Fact]
        public void FederatorReadsTheSourceCubeIntoEntitiesAndACube()
        {
            // The dimension names come back in the order month, city, product.
            var dimensions = Server.DataReader_GetMdxDimensions("Sales", "Sales warehouse", "public.sales");
            Assert.Equal(new[] { "month", "city", "product" }, dimensions.Keys);
            // The federator procedure as the tab keeps it (read back), run as a procedure: its MDX step runs the server's federator.
            var action = new Procedures.Action.MdxAction { DatabaseName = "Sales", ConnectionName = "Sales warehouse", CubeName = "public.sales", IncludedEntities = dimensions.Keys.ToDictionary(k => k, k => new List<string>()) };
            var group = new Procedures.Action.ActionsGroup("Federator") { Actions = new List<Procedures.Action.ISimpleAction> { action } };
            BoardSharedStructures.ServiceLocator.ProcedureSerializer = new Procedures.ProcedureSerializer();
            var procedure = new Procedures.Procedure { Description = "Federator", ProcedureType = Procedures.ProcedureType.Federator, Groups = new List<Procedures.Action.ActionsGroup> { group } };
            // The procedure goes through serialization and back before running, so the run also
            // covers that round trip. Its log has exactly one line.
            var report = Procedures.ClientProcedureRunner.RunSteps(BoardUtilities.SerializationHelper.DeserializeProcedureFromString(BoardUtilities.SerializationHelper.SerializeProcedureToString(procedure)), new BoardSharedStructures.ClientFilters()).Log.Single();
            Assert.Contains("3 rows read, 3 cells loaded into amount", report);
            var amount = Db().Cubes.Single(c => c.Name == "amount");
            // The new cube "amount" is built over entities 2, 3 and 5.
            Assert.Equal("2 3 5", amount.Structure);
            Assert.Equal(40, amount.Cells.Single(c => c.Key == "5 1 3").Value);
            Assert.Contains(report, Server.GetLog("Sales", false)["Federator"]);
        }

        /// <summary>Version 2 of Revenue by year and region, as the versions grid defines it.</summary>
        private static Cube RevenueByYearAndRegion()
        {
            // Adds version 2 by year and region to Revenue. The data mart and extract tests below
            // build on it.
            var cube = Server.AskDataDictionary("Sales").GetCube(1);
            cube.Version.Add(new CubeVersion { VersionNumber = 2, Dimensions = { new Dimension { EntityIdx = 1 }, new Dimension { EntityIdx = 4 } } });
            Server.CubeDefine("Sales", cube, CubeVersionsCreationMode.Default, null, false, false);
            return cube;
        }

        [Fact]
        public void DataMartTableOfAVersionHasTheColumnsOfItsEntities()
        {
            var cube = RevenueByYearAndRegion();
            // The SQL reader of the version's data mart maps these fields by position onto the table's columns.
            var fields = Server.DataReader_CreateSqlTable("Sales", "Sales warehouse", cube, 2, false, false, false, true, null);
            Server.DataReader_RemoveSqlTable("Sales", "Sales warehouse", "public.Revenue_v2");
            // The first field starts with "|", so it is kept whole. Every other field is cut to
            // the text before its first "|".
            Assert.Equal(new[] { "||public.Revenue_v2", "Year", "Region", "Revenue" }, fields.Select(f => f.Split('|')[0].Length == 0 ? f : f.Split('|')[0]));
        }

        [Theory]
        [InlineData(2, "2025,EU,1500|2026,EU,150|2026,NA,1600")]
        [InlineData(0, "2025-11,MI,P1,1200|2025-12,MI,P2,300|2026-01,NY,P1,900|2026-11,BO,P1,700|2026-11,RM,P3,150")]
        public void ExtractOfAVersionWritesTheVersionsCellsAndNoVersionTheCubes(short version, string expected)
        {
            var cube = RevenueByYearAndRegion();
            // The temp file is deleted after it is read, and the lines are sorted because their
            // order is not checked.
            var file = System.IO.Path.GetTempFileName();
            var extract = new Procedures.Action.ExtractCubeAction { DatabaseName = "Sales", Cube = new Procedures.Interfaces.CubeParameter(cube), Version = version, OutputFile = file };
            var procedure = new Procedures.Procedure { Description = "Extract", ProcedureType = Procedures.ProcedureType.Database, Groups = new List<Procedures.Action.ActionsGroup> { new Procedures.Action.ActionsGroup("Extract") { Actions = new List<Procedures.Action.ISimpleAction> { extract } } } };
            Procedures.ClientProcedureRunner.RunSteps(procedure, new BoardSharedStructures.ClientFilters());
            var lines = System.IO.File.ReadAllLines(file);
            System.IO.File.Delete(file);
            Assert.Equal(expected, string.Join("|", lines.OrderBy(l => l)));
        }
    }
}
