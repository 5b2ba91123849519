/*
 * Exercises screens, capsules, layouts, the crawler search and the layout panel against a server
 * session shared through the Server collection. All of it runs on one Sales data dictionary loaded
 * in the constructor. The constructor first clears the client context cache and copies the
 * connection's database list. It then points the service locator at that context and at a new
 * server service, so each test reads a fresh dictionary and reaches the server through the same
 * locator. Tests build capsules, layouts and filters in memory, run them through the server
 * interface or the locator's service, and check the grids, search hits and dictionaries that come
 * back against the fixed Sales data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BoardBaseClasses;
using BoardCapsuleManager;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using GalaSoft.MvvmLight.Messaging;
using TelriVio.Crawler;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>The screens and the sliding panel through what lies beneath their windows.</summary>
    [Collection("Server")]
    public class ScreensTests : AdminSession
    {
        /// <summary>
        /// Entity numbers (Year to Product) and cube numbers (Revenue, Units) of the Sales
        /// database. Entities and cubes are numbered separately, so Year and Revenue are both 1.
        /// </summary>
        private const int Year = 1, Month = 2, City = 3, Region = 4, Product = 5, Revenue = 1, Units = 2;
        /// <summary>
        /// Sales dictionary read after the cache is cleared; CubeBlock and the layout helpers
        /// resolve cubes and entities through it.
        /// </summary>
        private readonly DataDictionary _dd;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ScreensTests()
        {
            // Clearing first makes GetDataDictionary below load the dictionary again instead of
            // returning one that an earlier test cached or changed.
            BoardContext.Current.ClearCache();
            BoardContext.Current.AvailableDatabases = new ObservableCollection<string>(Server.Connection.AvailableDatabases);
            // Code under test reaches the dictionary and the server through ServiceLocator, so
            // both must be set before any test body runs. The tile, screen and row-format tests
            // call this server service.
            ServiceLocator.DataDictionaryService = BoardContext.Current;
            ServiceLocator.BoardServerService = new BoardServerService();
            _dd = BoardContext.Current.GetDataDictionary("Sales");
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// Closes the session held by AdminSession, then removes the temporary folder with its
        /// contents.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Position is the block's order among the layout's columns. In the returned grids,
        /// position 0 lands in column 2, right after the row label in column 1.
        /// </summary>
        private InfocubeBlock CubeBlock(int cube, int position)
        {
            return new InfocubeBlock { Cube = _dd.GetCube(cube), DatabaseName = "Sales", Position = position };
        }

        [Fact]
        public void DescribedScreenIsKeptWithItsCapsuleAndTheCrawlerFindsItByItsDescription()
        {
            var capsule = new Capsule();
            var screen = CapsuleManager.AddScreen(capsule, Guid.NewGuid(), "Overview", "Sales", Guid.Empty);
            screen.Description = "Revenue by region";
            // The remote save must succeed before the reopen and the crawler search below can see
            // the description.
            Assert.True(CapsuleManager.SaveCapsuleAs(capsule, "Sales\\Board.cpsx", LocationEnum.Remote));

            // Reopening from the server, instead of reading the in-memory capsule, shows that the
            // description was written with the capsule.
            Assert.Equal("Revenue by region", CapsuleManager.OpenCapsule("Sales\\Board.cpsx", LocationEnum.Remote).Screens[screen.Guid].Description);
            // Hits come grouped by source: the screen is found through its description and the
            // Region entity by its name. Single enforces exactly one hit per source, and each
            // hit's Second holds the result object.
            var found = Server.CrawlerFind("Sales", "region");
            var byScreen = (CrawlerScreenResult)found[CrawlerSourceEnum.Screens].Single().Second;
            // Capsule name is the file name without its folder and extension, while the full path
            // keeps the Sales folder.
            Assert.Equal(new object[] { screen.Guid, "Board", "Sales\\Board.cpsx", ScreenInfoSourceEnum.Description, true },
                new object[] { byScreen.ScreenID, byScreen.CpsxName, byScreen.CapsuleFullPath, byScreen.ScreenInfoSource, byScreen.ScreenHasAnnotation });
            Assert.Equal(Region, ((CrawlerEntityResult)found[CrawlerSourceEnum.Entities].Single().Second).EntityIdx);
            // The search is scoped to a database: the same word under Finance finds no screen.
            Assert.Empty(Server.CrawlerFind("Finance", "region")[CrawlerSourceEnum.Screens]);
        }

        /// <summary>Runs the work at once, on the caller's thread.</summary>
        private class InlineWorker : IBackgroundWorkerService
        {
            /// <summary>
            /// Runs work and then completed synchronously. failed is never called, so an exception
            /// thrown by work reaches the test directly.
            /// </summary>
            public void Execute<TInput, TOutput>(TInput argument, Func<TInput, TOutput> work, Action<TOutput> completed, Action<Exception> failed)
            {
                completed(work(argument));
            }

            public void Sleep(int milliseconds)
            {
                System.Threading.Thread.Sleep(milliseconds);
            }
        }

        [Fact]
        public void CrawlerSearchOfTheDatabaseSendsWhatItFound()
        {
            // With the inline worker, the search started by setting Database finishes before the
            // setter returns, so results is already filled when it is read below.
            ServiceLocator.BackgroundWorkerService = new InlineWorker();
            // Filter bo matches only Boston among the members, as the Single below requires.
            var crawler = new CrawlerViewModel { ItemsFilter = "bo" };
            List<ICrawlerResult> results = null;
            // This test is the recipient, so the Unregister below removes only this handler.
            Messenger.Default.Register<CrawlerResultsMessage>(this, m => results = m.Results);
            crawler.Database = "Sales";
            // Not crawler.Cleanup(): without a dispatcher, MvvmLight cleans its lists on another thread while
            // Unregister reads them, and fails now and then.
            Messenger.Default.Unregister<CrawlerResultsMessage>(this);

            // Boston is member 4 of City. The hit carries a non-empty ID and converts into a
            // configurator item that keeps the entity and member numbers.
            var member = results.OfType<CrawlerMemberResult>().Single();
            Assert.Equal(new object[] { "Sales", City, 4, "Boston" }, new object[] { member.DBName, member.EntityIdx, member.MemberIdx, member.Name });
            Assert.NotEqual(Guid.Empty, member.ID);
            var dragged = (EntityMemberReportConfiguratorItem)member.ToReportConfigurationItem();
            Assert.Equal(new[] { City, 4 }, new[] { dragged.EntityIdx, dragged.MemberIdx });
        }

        [Fact]
        public void MemberFoundIsPlacedInItsHierarchiesAndDrilledDownFromItsEntity()
        {
            // Month member 3 rolls up to member 2 of Year, and Year is the only more aggregate
            // entity returned. City member 2 rolls up to Region member 1.
            var january = Server.RelationsMoreAggregateGetIdxs("Sales", Month, 3);
            Assert.Equal(new[] { Year }, january.Keys);
            Assert.Equal(2, january[Year]);
            Assert.Equal(1, Server.RelationsMoreAggregateGetIdxs("Sales", City, 2)[Region]);

            // Drilling from Region puts City on the rows, with Revenue as the only cube block.
            // Units is left out because it does not reach Region, as the axes test shows.
            var drill = Server.CrawlerGetLayout("Sales", Region);
            Assert.Equal(new[] { City }, drill.ByRowIdx);
            Assert.Equal(new[] { Revenue }, drill.BlocksDisplayTable.OfType<InfocubeBlock>().Select(b => b.CubeIdx));
            // Selecting from a crawler hit gives one Include selection under Sales that holds just
            // the found member.
            var select = Server.CrawlerGetSelect("Sales", Region, 1).Selections["Sales"].Single();
            Assert.Equal(new[] { Region, 1 }, new[] { select.EntityIdx, select.ElementsList.Single().ElementIdx });
        }

        [Fact]
        public void EntitiesAddedByRowAndByColumnMoveBetweenTheAxes()
        {
            var layout = new CoreLayout { DatabaseName = "Sales" };
            // City goes on the rows first and then moves to the columns when it is added by
            // column, which leaves the rows empty.
            LayoutUtilities.AddEntityByRow(City, layout, _dd);
            LayoutUtilities.AddEntityByCol(Year, layout, _dd);
            LayoutUtilities.AddEntityByCol(City, layout, _dd);
            // Entity 99 is not among the dictionary's five entities and changes nothing.
            LayoutUtilities.AddEntityByRow(99, layout, _dd);

            Assert.Empty(layout.ByRowIdx);
            Assert.Equal(new[] { "Year", "City" }, LayoutUtilities.GetColEntities(layout).Select(e => e.Description));
            // Entities lists each axis entity once, in the order the entities reached the columns.
            Assert.Equal(new[] { Year, City }, layout.Entities);
        }

        [Fact]
        public void LayoutCanHaveOnItsAxesOnlyWhatItsCubesReach()
        {
            var layout = new CoreLayout { DatabaseName = "Sales" };
            // With no cubes, all five entities are allowed. A Units block narrows the axes to the
            // entities that Units reaches.
            Assert.Equal(new[] { Year, Month, City, Region, Product }, LayoutAnalysis.LayoutAnalysis.GetLayoutAxes(_dd, layout, false));
            layout.AddBlockNoNotify(CubeBlock(Units, 0));
            Assert.Equal(new[] { Year, Month, Product }, LayoutAnalysis.LayoutAnalysis.GetLayoutAxes(_dd, layout, false));
            // Passing true also removes Year, the parent of Month, while Product stays.
            Assert.Equal(new[] { Month, Product }, LayoutAnalysis.LayoutAnalysis.GetLayoutAxes(_dd, layout, true));
        }

        [Fact]
        public void LayoutPanelGroupsTheDatabaseAndSearchesItsItems()
        {
            // A single function named Rank, with value 0, feeds the Functions branch.
            var functions = new[] { Tuple.Create("Rank", 0) };
            // With grouping on, the tree has Cubes, Entities and Functions branches. Under the
            // filter re, the cube group still lists all three cubes.
            var tree = ReportConfiguratorViewModelUtils.GetReportConfigurationItems("Sales", _dd.GetCubes(), _dd.GetCubesGroups(), _dd.GetEntities(), _dd.GetEntitiesGroups(), functions, true, "re", s => s);
            Assert.Equal(new[] { "Cubes", "Entities", "Functions" }, tree.Select(t => t.Name));
            Assert.Equal(new[] { "Revenue", "Units", "Average price" }, tree[0].Children.Single().Children.Select(c => c.Name));
            // The entity group's node cannot be dragged onto a layout.
            Assert.False(tree[1].Children.Single().IsDragDropEnabled);

            // Without groups, the filter re matches names: only Revenue and Region remain, and the
            // Region item carries the entity number.
            var found = ReportConfiguratorViewModelUtils.GetReportConfigurationItemsWithoutGroups("Sales", _dd.GetCubes(), _dd.GetCubesGroups(), _dd.GetEntities(), _dd.GetEntitiesGroups(), functions, false, "re", s => s);
            Assert.Equal(new[] { "Revenue", "Region" }, found.Select(f => f.Name));
            Assert.Equal(Region, ((EntityReportConfiguratorItem)found.Last()).Idx);
        }

        [Fact]
        public void LayoutExecutedOverTheStandInSumsTheCellsByItsAxesUnderTheSelection()
        {
            var layout = new CoreLayout { DatabaseName = "Sales", ByRowIdx = { Region } };
            layout.AddBlockNoNotify(CubeBlock(Revenue, 0));
            layout.AddBlockNoNotify(new AlgorithmBlock { Algorithm = "a/10", DatabaseName = "Sales", Position = 1 });
            layout.AddBlockNoNotify(new RankingBlock { RankingFunction = RankingFunctionsEnum.PercentOfTotal, DatabaseName = "Sales", Position = 2 });

            // Grid layout: row 1 holds the totals and rows 2 onward the regions. Column 1 holds
            // the row label, and the blocks follow in position order from column 2.
            var values = Server.ExecuteLayout(layout, new ClientFilters()).Values;
            // Europe's revenue is 1650 out of a total of 3250. a/10 gives 165, and percent of
            // total is 1650/3250*100, which equals 1650/32.5.
            Assert.Equal(new object[] { "Europe", 1650.0, 165.0, 1650 / 32.5 }, Enumerable.Range(1, 4).Select(c => values[2, c]));
            Assert.Equal(new object[] { "North America", 1600.0, 160.0 }, Enumerable.Range(1, 3).Select(c => values[3, c]));
            // The algorithm also applies to the total row (3250/10 = 325), while percent of total
            // is null there.
            Assert.Equal(new object[] { 3250.0, 325.0, null }, Enumerable.Range(2, 3).Select(c => values[1, c]));

            var filters = new ClientFilters();
            // With Year member 2 selected, Europe keeps 150 of its 1650, and North America keeps
            // all of its 1600.
            filters.Selections["Sales"] = new List<UserSelection> { new UserSelection(Year, UserSelectionMode.Include) { ElementsList = { new UserSelectionElement(2) } } };
            var selected = Server.ExecuteLayout(layout, filters).Values;
            Assert.Equal(new object[] { "Europe", 150.0, "North America", 1600.0 }, new[] { selected[2, 1], selected[2, 2], selected[3, 1], selected[3, 2] });
        }

        [Fact]
        public void TileShowsTheTotalOfItsValueBlock()
        {
            // The tile's value block is the first block added, and its ID is reported as
            // ValueCubeId.
            var label = new ValueControlLayout("Sales");
            var block = CubeBlock(Units, 0);
            label.CoreLayout.AddBlockNoNotify(block);

            var response = ServiceLocator.BoardServerService.ExecuteLayout(label.CoreLayout, new ClientFilters(), null, Guid.Empty, "Tile");
            Assert.Equal(block.ID, label.ValueCubeId);
            // The Units total of 21 is formatted with a thousands separator and up to two decimals
            // in the current culture. A tile with no value block shows an empty string.
            Assert.Equal((21.0).ToString("#,##0.##"), LayoutUtilities.GetValueToDisplay(label, response, ValueToDisplayEnum.InitialValue));
            Assert.Equal(string.Empty, LayoutUtilities.GetValueToDisplay(new ValueControlLayout("Sales"), response, ValueToDisplayEnum.InitialValue));
        }

        [Fact]
        public void CartKeepsAMiniScreenSelectionWithItsPagesAsSelections()
        {
            var screenFilters = new ClientFilters();
            screenFilters.Selections["Sales"] = new List<UserSelection> { new UserSelection(City, UserSelectionMode.Include) { ElementsList = { new UserSelectionElement(1) } } };
            screenFilters.Pages["Sales"] = new List<UserSelection> { new UserSelection(Year, UserSelectionMode.Include) { ElementsList = { new UserSelectionElement(2) } } };

            // Copies the screen's selections through SelectionsData and then empties the pages of
            // the copy before the conversion.
            var kept = new ClientFilters { SelectionsData = screenFilters.SelectionsData };
            kept.Pages.Clear();
            // Conversion adds the screen's Year page as a selection after the City selection and
            // leaves no pages.
            kept = screenFilters.ConvertPagesIntoSelects(kept);
            Assert.Equal(new[] { City, Year }, kept.Selections["Sales"].Select(s => s.EntityIdx));
            Assert.Empty(kept.Pages);
            // My Desktop 2 is the highest numbered name with the prefix, so 3 comes next. My
            // Desktops, the other name and null do not count.
            Assert.Equal("My Desktop 3", NextCounterOfWords.GetNextCount(new List<string> { "My Desktops", "My Desktop 2", "Sales - 1", null }, "My Desktop "));
        }

        [Fact]
        public void SelectionMergedReplacesTheOneOnItsEntityOrJoinsIt()
        {
            var filters = new ClientFilters();
            // Merging with false adds a City selection. Merging with true on the same entity then
            // joins the element lists: 1 and 1,3 give 1,3 with no duplicate.
            ClientFilters.MergeFilters(filters, new UserSelection(City, UserSelectionMode.Include) { ElementsList = { new UserSelectionElement(1) } }, "Sales", false);
            ClientFilters.MergeFilters(filters, new UserSelection(City, UserSelectionMode.Include) { ElementsList = { new UserSelectionElement(1), new UserSelectionElement(3) } }, "Sales", true);
            Assert.Equal(new[] { 1, 3 }, filters.Selections["Sales"].Single().ElementsList.Select(e => e.ElementIdx));

            // Merging with false replaces the City selection with the crawler's single member 4.
            ClientFilters.MergeFilters(filters, Server.CrawlerGetSelect("Sales", City, 4), "Sales", false);
            Assert.Equal(new[] { 4 }, filters.Selections["Sales"].Single().ElementsList.Select(e => e.ElementIdx));
        }

        [Fact]
        public void RoomDeletedLeavesTheBlackBoardAndItsSiteMap()
        {
            var blackBoard = new Capsule();
            var room = CapsuleManager.AddScreen(blackBoard, Guid.NewGuid(), "My Desktop 1", "Sales", Guid.Empty);
            var group = new SiteMapFolder("Rooms");
            group.AddContainer(new SiteMapNode(room.Guid.ToString()));
            blackBoard.SiteMapDefinition.Root.AddContainer(group);

            // Deleting the room removes it from the screens dictionary and the screen list, and
            // removes its node from the site map folder that referenced it.
            CapsuleManager.DeleteScreen(blackBoard, room.Guid, ScreenType.MainBlackBoard);
            Assert.Empty(blackBoard.Screens);
            Assert.Empty(blackBoard.ScreenList);
            Assert.Empty(group.Folders);
        }

        /// <summary>
        /// Wraps one Include selection of a single member into the list form the filters store.
        /// </summary>
        private static List<UserSelection> Include(int entity, int member)
        {
            return new List<UserSelection> { new UserSelection(entity, UserSelectionMode.Include) { ElementsList = { new UserSelectionElement(member) } } };
        }

        [Fact]
        public void SelectionMadeOnAScreenRestrictsTheLayoutsRunOnIt()
        {
            var screen = CapsuleManager.AddScreen(new Capsule(), Guid.NewGuid(), "Overview", "Sales", Guid.Empty);
            var layout = new CoreLayout { DatabaseName = "Sales", ByRowIdx = { Region } };
            layout.AddBlockNoNotify(CubeBlock(Revenue, 0));

            // Select Elements on the screen: the elements offered are those the screen's selection leaves.
            screen.Filters.Selections["Sales"] = Include(Region, 1);
            // With Region 1 selected, the cities offered are 1 and 2, which are the cities under
            // Region 1.
            var offered = Server.ExecuteSelection(screen.Filters, "Sales").ServerFilters.Selections["Sales"].Single(f => f.EntityIdx == City);
            Assert.Equal(new[] { 1, 2 }, offered.ElementIdxList);
            screen.Filters.Selections["Sales"] = Include(City, 2);
            // City 2 alone leaves only Europe, at 150. The grid therefore has three rows: the one
            // before the totals, the total row and Europe.
            var values = ServiceLocator.BoardServerService.ExecuteLayout(layout, screen.Filters, null, screen.Guid, "DataViewControl").Values;
            Assert.Equal(new object[] { "Europe", 150.0 }, new[] { values[2, 1], values[2, 2] });
            Assert.Equal(3, values.GetLength(0));
        }

        [Fact]
        public void PageOfTheScreenRestrictsItsLayoutsAndAnEmptyResultKeepsItsColumns()
        {
            var screen = CapsuleManager.AddScreen(new Capsule(), Guid.NewGuid(), "Overview", "Sales", Guid.Empty);
            var layout = new CoreLayout { DatabaseName = "Sales", ByRowIdx = { Region } };
            var block = CubeBlock(Revenue, 0);
            layout.AddBlockNoNotify(block);
            screen.Filters.Selections["Sales"] = Include(Year, 1);

            // The pager's page replaces the selection on its entity.
            screen.Filters.Pages["Sales"] = Include(Year, 2);
            var paged = ServiceLocator.BoardServerService.ExecuteLayout(layout, screen.Filters, null, screen.Guid, "DataViewControl").Values;
            Assert.Equal(new object[] { 1750.0, "Europe", 150.0 }, new[] { paged[1, 2], paged[2, 1], paged[2, 2] });

            screen.Filters.Selections["Sales"] = Include(Year, 2);
            screen.Filters.Pages["Sales"] = Include(City, 1);
            // City 1 has no Year 2 revenue, so no region row remains. The grid is still 2 by 3
            // with the block column listed, and the total is 0.
            var response = ServiceLocator.BoardServerService.ExecuteLayout(layout, screen.Filters, null, screen.Guid, "DataViewControl");
            Assert.Equal(new[] { block.ID }, response.Columns);
            Assert.Equal(new[] { 2, 3 }, new[] { response.Values.GetLength(0), response.Values.GetLength(1) });
            Assert.Equal(0.0, response.Values[1, 2]);
        }

        [Fact]
        public void RowFormatsOfAnEntityAreKeptByTheServerWithTheirDefault()
        {
            // Empty templates: a RowFormat itself (its brushes) cannot be serialized where no window library is.
            ServiceLocator.BoardServerService.EntityRowsFormatSave("Sales", City, "Totals", new GenericSerializableHashtable<int, RowFormat>(), true);
            ServiceLocator.BoardServerService.EntityRowsFormatSave("Sales", City, "Plain", new GenericSerializableHashtable<int, RowFormat>(), false);

            // Clearing the cache makes the dictionary read again, so the format names and the
            // default come from the server.
            BoardContext.Current.ClearCache();
            var dd = BoardContext.Current.GetDataDictionary("Sales");
            // Names are kept in save order, and the format saved with true becomes the entity's
            // default.
            Assert.Equal(new[] { "Totals", "Plain" }, dd.EntityRowFormats[City]);
            Assert.Equal("Totals", dd.GetEntity(City).DefaultRowFormatter);
            // An empty template loads back as an empty table.
            Assert.Empty(ServiceLocator.BoardServerService.EntityRowsFormatLoad("Sales", City, "Plain"));

            // Deleting the default format clears the entity's default, and loading a deleted
            // format throws a client exception.
            ServiceLocator.BoardServerService.EntityRowsFormatDelete("Sales", City, "Totals");
            BoardContext.Current.ClearCache();
            Assert.Null(BoardContext.Current.GetDataDictionary("Sales").GetEntity(City).DefaultRowFormatter);
            Assert.Throws<BoardClientException>(() => ServiceLocator.BoardServerService.EntityRowsFormatLoad("Sales", City, "Totals"));
        }
    }
}
