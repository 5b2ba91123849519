/*
 * Runs the Valet import wizard end to end against the server that Server.Connect reaches. Each
 * test builds a ValetModel from a CSV, SQL statement, server file or connector query, checks the
 * column analysis, alerts and counts, then blends the data into a database and reads back the
 * stored elements, relations and cube cells. The Analysed helper repeats the order of the wizard
 * steps: write the source, let the database step act on the model, build the model, detect
 * renewals. xUnit makes a new instance per test, so the constructor connects afresh each time and
 * Dispose disconnects. The Server collection keeps these tests from running in parallel over the
 * shared static server and context state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BoardBaseClasses;
using BoardClientLibrary.Valet;
using BoardSharedStructures;
using BoardUtilities;
using ValetSharedStructures;
using ValetSharedStructures.TYPES_VLT;
using ValetUI;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>The Valet wizard through its steps' view models, over sources made here.</summary>
    [Collection("Server")]
    public class ValetTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName already creates an empty file, so Analysed overwrites it and Dispose
        /// removes it.
        /// </summary>
        private readonly string file = Path.GetTempFileName();
        private readonly IServerCallService service = new DefaultValetServerService();

        public ValetTests()
        {
            // Clearing the static server data first means nothing a previous test blended is still
            // there when the connection is made.
            Server.Data = null;
            var host = new HostDescription { Title = "localhost", Host = "localhost", Username = "Admin" };
            host.SetPassword("admin123");
            BoardContext.Current.AvailableDatabases = new System.Collections.ObjectModel.ObservableCollection<string>(Server.Connect(false, host).AvailableDatabases);
            // Service calls made by the view models go through this same instance, so the models
            // the tests build and the service they call share one server.
            ServerCallService.Service = service;
        }

        public void Dispose()
        {
            Server.Disconnect();
            File.Delete(file);
        }

        /// <summary>
        /// Passing an existing model lets a test hold view models bound to it before the analysis
        /// runs. The intermediate file and its delete flag are ignored here because the source is
        /// the local temp file.
        /// </summary>
        private ValetModel Analysed(string csv, ValetModel model = null)
        {
            File.WriteAllText(file, csv);
            model = model ?? new ValetModel();
            model.FileName = file;
            model.IsLocalFile = true;
            // The view model itself is discarded; only what its constructor does to the model is
            // wanted, which is what sets SelectedDatabase to Sales in the first test.
            new DataBaseSelectionViewModel(model);
            string intermediate;
            bool deleteAfter;
            model.BuildModel(service.ProcessDataModelStep(model, AdaptersFactoryForClient.GetAdapter, out intermediate, out deleteAfter));
            // DetectRenew is what fills model.Alerts, so it must follow BuildModel and be run
            // again after any column edit.
            service.DetectRenew(model);
            return model;
        }

        /// <summary>
        /// Single throws unless exactly one database and one cube match, so a duplicated or missing
        /// cube fails the test here.
        /// </summary>
        private static BoardServerInterface.ServerCube Cube(string database, string name)
        {
            return Server.Data.Databases.Single(d => d.Name == database).Cubes.Single(c => c.Name == name);
        }

        /// <summary>
        /// Milan, January, P1 appears twice with 10 and 5, so the blend must sum the rows into one
        /// cell of 15. City name is the description of City.
        /// </summary>
        private const string Revenue = "Month,City,City name,Region,Product,Revenue\n2026-01,MI,Milan,EU,P1,10\n2026-01,MI,Milan,EU,P1,5\n2026-02,NY,New York,NA,P2,7\n2026-02,BO,Boston,NA,P1,3\n2026-02,MI,Milan,EU,P2,4\n";

        [Fact]
        public void LocalFileIsAnalysedAndMergedIntoTheDatabase()
        {
            var model = new ValetModel();
            var source = new SourceSelectionViewModel { Model = model };
            // Before any analysis the source step cannot move on; it can once the model holds
            // columns.
            Assert.False(source.NavigateNextCommand.CanExecute(null));
            Analysed(Revenue, model);
            Assert.True(source.NavigateNextCommand.CanExecute(null));
            Assert.Equal("Sales", model.SelectedDatabase);
            Assert.True(new[] { ColTypeEnum.td, ColTypeEnum.tr, ColTypeEnum.desc, ColTypeEnum.tr, ColTypeEnum.tr, ColTypeEnum.cube }.SequenceEqual(model.Columns.Select(c => c.Type)));
            // The description column does not carry an entity of its own: its ColIdCode points at
            // the City column's ID.
            Assert.Equal("City", model.Columns.Single(c => c.ID == model.Columns[2].ColIdCode).BoardName);
            Assert.Equal("City>Region", string.Join(" ", model.RelationshipPairs.Select(p => p.Child.BoardName + ">" + p.Parent.BoardName)));
            var summary = new SummaryResultViewModel(model);
            // Order is new cubes, merged cubes, new entities, merged entities, new relationships:
            // everything in this file already exists in Sales.
            Assert.Equal(new[] { 0, 1, 0, 3, 0 }, new[] { summary.NewCubesCount, summary.MergedCubesCount, summary.NewEntitiesCount, summary.MergedEntitiesCount, summary.NewRelationshipsCount });
            Assert.Empty(model.Alerts);

            service.Blend(model, false);
            var sales = Server.Data.Databases.Single(d => d.Name == "Sales");
            // The code is 2026-02 from the file, but the stored description is generated as Feb
            // 2026.
            var month = sales.Elements.Single(e => e.Entity == 2 && e.Code == "2026-02");
            Assert.Equal("Feb 2026", month.Description);
            Assert.Equal(2, sales.Relations.Single(r => r.Less == 2).LinkMap[month.Idx]);
            // Boston, P1 is the only February row, with value 3, so its cell keeps 3 on its own.
            Assert.Contains(Cube("Sales", "Revenue").Cells, c => c.Key == month.Idx + " 4 1" && c.Value == 3);
            // 15 is 10 plus 5 from the two duplicate Milan January P1 rows.
            Assert.Contains(Cube("Sales", "Revenue").Cells, c => c.Key == "3 1 1" && c.Value == 15);
            Assert.Equal(6, BoardContext.Current.GetDataDictionary("Sales").GetEntity(2).CoreEntity.ItemNumber);
        }

        [Fact]
        public void AlertsStopTheLoadUntilTheColumnsAreFixed()
        {
            // Because of the value x the Revenue column is not typed as a cube, so nothing would
            // be loaded.
            var model = Analysed("Region,Revenue\nEU,4\nNA,x\n");
            Assert.Contains(model.Alerts, a => a.StartsWith("No column is loaded as a cube"));
            model.Columns[1].Type = ColTypeEnum.cube;
            service.DetectRenew(model);
            // Forcing the type to cube swaps the first alert for one about the non-numeric values.
            Assert.Equal(new[] { "The cube Revenue holds values that are not numbers." }, model.Alerts);
            model = Analysed("Region,Revenue\nEU,4\nNA,5\n");
            // Sales already holds a Revenue cube over other entities, so loading by Region under
            // that name is refused until it is renamed.
            Assert.Equal(new[] { "The cube Revenue is stored in Sales by other entities." }, model.Alerts);
            model.Columns[1].BoardName = "Region revenue";
            service.DetectRenew(model);
            Assert.Empty(model.Alerts);
        }

        [Fact]
        public void SqlStatementLoadsIntoANewDatabaseWithItsPeriods()
        {
            Assert.Equal(new[] { "Sales warehouse" }, service.SqlConnections);
            Assert.Contains("public.orders", service.GetTables("Sales warehouse"));
            // The two zero arguments are passed as they stand.
            service.CreateNewDb("Shop", 0, 0);
            var model = new ValetModel { SelectedDatabase = "Shop", ConnectionString = "Sales warehouse", Statement = "Select * from public.orders" };
            string intermediate;
            bool deleteAfter;
            model.BuildModel(service.ProcessDataModelStep(model, AdaptersFactoryForClient.GetAdapter, out intermediate, out deleteAfter));
            // A SQL source is first written to an intermediate file that the caller must delete.
            Assert.True(deleteAfter);
            File.Delete(intermediate);
            service.DetectRenew(model);
            Assert.Empty(model.Alerts);
            // Only two entities count as new before the blend, yet Day, Month, Quarter and Year
            // exist afterwards.
            Assert.Equal(2, service.ManageNewAndMergedCounts(model, service.GetDataDictionary("Shop")).NewEntitiesCount);
            service.Blend(model, true);

            var dd = service.GetDataDictionary("Shop");
            var customer = dd.Entities.Values.Single(e => e.CoreEntity.Name == "Customer");
            Assert.Equal("Country", dd.GetEntity(customer.MoreAggregate.Single()).CoreEntity.Name);
            Assert.Equal(new[] { "Amount" }, dd.Cubes.Select(c => c.Name));
            Assert.Equal(new[] { "Customer", "Day" }, dd.Cubes[0].Structure.Select(i => dd.GetEntity(i).CoreEntity.Name));
            // up follows an entity's single MoreAggregate link to the name of its parent, so Day
            // rolls up to Month, Month to Quarter and Quarter to Year.
            Func<string, string> up = name => dd.GetEntity(dd.Entities.Values.Single(e => e.CoreEntity.Name == name).MoreAggregate.Single()).CoreEntity.Name;
            Assert.Equal(new[] { "Month", "Quarter", "Year" }, new[] { up("Day"), up("Month"), up("Quarter") });
            Assert.Equal("Acme Corp", Server.Data.Databases.Single(d => d.Name == "Shop").ElementsOf(customer.Idx).Single(e => e.Code == "C1").Description);
        }

        [Fact]
        public void ServerFileAndConnectorQueryAreSources()
        {
            var model = new ValetModel { SelectedDatabase = "Sales", FileName = service.RemoteFiles.Single(), IsRemoteFile = true };
            string intermediate;
            bool deleteAfter;
            model.BuildModel(service.ProcessDataModelStep(model, AdaptersFactoryForClient.GetAdapter, out intermediate, out deleteAfter));
            File.Delete(intermediate);
            Assert.Equal(new[] { "Month", "City", "Region", "Product", "Revenue" }, model.Columns.Select(c => c.SourceName));

            // The file source is cleared before the connector query is set, so the second build
            // reads only the query.
            model.CleanValetSource();
            model.BoardConnectorQuery = Server.BoardConnector_GetQueries("Sales").Single();
            model.BuildModel(service.ProcessDataModelStep(model, AdaptersFactoryForClient.GetAdapter, out intermediate, out deleteAfter));
            File.Delete(intermediate);
            service.DetectRenew(model);
            service.Blend(model, false);
            Assert.Equal(3, Cube("Sales", "Visits").Cells.Count);
        }

        [Fact]
        public void DiscoveryReportTakesTheEntitiesTheLoadMakesOrMerges()
        {
            var model = Analysed(Revenue.Replace("Product", "Channel"));
            var entities = model.GetEntitiesTree(service.GetDataDictionary("Sales")).Select(e => new DataDiscoveryEnt(model) { EntityClass = e, IncludeInReport = DataDiscoveryViewModel.DetermineInclude((EntityTreeItem)e) });
            // The lambda is declared null first so its own body can call it when flattening the
            // child lists; null Children count as empty.
            Func<IEnumerable<DataDiscoveryEnt>, IEnumerable<DataDiscoveryEnt>> all = null;
            all = list => list.SelectMany(e => new[] { e }.Concat(all(e.Children ?? new List<DataDiscoveryEnt>())));
            var included = all(entities).Where(e => e.IncludeInReport).Select(e => e.EntityName).OrderBy(n => n);
            // Renaming Product to Channel turns it into a new entity, and Channel, City and Region
            // are the ones DetermineInclude keeps.
            Assert.Equal(new[] { "Channel", "City", "Region" }, included);
            Assert.Equal(MergeTypeEnum.New, all(entities).First(e => e.EntityName == "Channel").MergeType);
        }

        [Fact]
        public void AnalysisTellsCodesDescriptionsAndDirectParents()
        {
            // The separator here is a semicolon, and the quoted header keeps its own semicolon
            // inside one field.
            var rows = CsvText.Parse("Day;Month;Year;\"Sales; EUR\";Name\nD1;M1;Y1;1.5;Day one\nD2;M1;Y1;2;Day two\nD3;M2;Y1;3;Day three\nD4;M3;Y2;4;Day four\n");
            Assert.Equal("Sales; EUR", rows[0][3]);
            var analysed = ValetModel.Analyse(rows, false);
            Assert.True(new[] { ColTypeEnum.tr, ColTypeEnum.tr, ColTypeEnum.tr, ColTypeEnum.cube, ColTypeEnum.desc }.SequenceEqual(analysed.Columns.Select(c => c.Type)));
            // Only direct parents are listed: Day to Month and Month to Year, with no Day to Year
            // link. Passing true to Analyse yields no relations at all.
            Assert.Equal(new[] { "1>2", "2>3" }, analysed.Relations.Select(r => r.First + ">" + r.Second));
            Assert.Empty(ValetModel.Analyse(rows, true).Relations);
        }

        [Fact]
        public void EditingAColumnCarriesItsDescriptionAlong()
        {
            var model = Analysed(Revenue);
            var city = model.Columns[1];
            var changes = new Dictionary<int, ValetColumn>();
            // The changes dictionary collects edits from several SetCollateral calls and applies
            // them only in ManageCollateralChanges.
            model.SetCollateral(city, model.Columns[2], changes, CollateralActionType.Exclude);
            model.SetCollateral(city, model.Columns[1], changes, CollateralActionType.Remove);
            model.ManageCollateralChanges(changes);
            Assert.False(model.Columns[2].Include);
            // Excluding the description leaves City included even though a Remove for City was
            // queued in the same batch.
            Assert.True(city.Include);
            changes.Clear();
            model.SetCollateral(city, model.Columns[2], changes, CollateralActionType.Remove);
            model.ManageCollateralChanges(changes);
            // Removing the description turns City name into a plain tree column and clears its
            // link to City.
            Assert.Equal(ColTypeEnum.tr, model.Columns[2].Type);
            Assert.Equal(0, model.Columns[2].ColIdCode);
        }

        [Fact]
        public void LoadReplacesOrAddsToTheCells()
        {
            // The blend data names entities and cells by code, without going through a model.
            var data = new ValetBlendData { Replace = true };
            data.Entities.Add(new ValetBlendEntity { Name = "Account", Elements = { new Element(0, "CASH", "Cash") } });
            data.Entities.Add(new ValetBlendEntity { Name = "Year", Elements = { new Element(0, "2026", "2026") } });
            data.Cubes.Add(new ValetBlendCube { Name = "Balance", Structure = { "Account", "Year" }, Cells = { new TypedPair<string[], double>(new[] { "CASH", "2026" }, 7) } });
            Server.ValetBlend("Finance", data);
            // The cell key is made of element indexes, one per structure entity.
            Assert.Equal(new[] { "2 1:7" }, Cube("Finance", "Balance").Cells.Select(c => c.Key + ":" + c.Value));
            data.Replace = false;
            Server.ValetBlend("Finance", data);
            // With Replace off the same cell is added again: 7 plus 7.
            Assert.Equal(14, Cube("Finance", "Balance").Cells.Single().Value);
            data.Cubes[0].Structure.RemoveAt(1);
            // With Year dropped from the cube structure, the blend throws a BoardClientException.
            Assert.Throws<BoardClientException>(() => Server.ValetBlend("Finance", data));
        }

        [Fact]
        public void DiscoverPutsOnlyTheEntitiesLeftInTheReport()
        {
            var model = Analysed(Revenue);
            service.Blend(model, false);
            var dd = service.GetDataDictionary("Sales");
            // ToList makes the view models once; without it the edit below would land on objects
            // that are made again and then discarded.
            var roots = model.GetEntitiesTree(dd).Select(e => new DataDiscoveryEnt(model) { EntityClass = e, IncludeInReport = DataDiscoveryViewModel.DetermineInclude((EntityTreeItem)e) }).ToList();
            roots.SelectMany(e => e.Children ?? new List<DataDiscoveryEnt>()).Single(e => e.EntityName == "City").IncludeInReport = false;
            var entities = model.GetReportEntities(dd.Cubes.Single(c => c.Name == "Revenue"), dd).Select(e => dd.GetEntity(e).CoreEntity.Name);
            // With City unticked, Product is the only entity the report takes for the Revenue
            // cube.
            Assert.Equal(new[] { "Product" }, entities);
        }
    }
}
