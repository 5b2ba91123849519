/*
 * Runs selections through the server's ExecuteSelection on the Sales database and reads back which
 * elements each entity keeps active. It also covers the client parts of the selection window:
 * element search, hierarchies, removal of dynamic selections, history and the dynamic selection
 * dialog. Run makes the given selections the only Sales selections of fresh filters. Active turns
 * one entity's server filter into its element list, or into null when the entity is unfiltered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BoardClientLibrary.DataStructures;
using BoardSelectionConfigurator;
using BoardSharedStructures;
using BoardUtilities;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>Selections as the selection window runs them on the server.</summary>
    [Collection("Server")]
    public class SelectionTests : AdminSession
    {
        /// <summary>
        /// Entity numbers in the Sales dictionary; entity 5 and the cubes are used by number.
        /// </summary>
        private const int Month = 2, City = 3, Region = 4;

        private static List<int> Active(SelectResponse response, int entity)
        {
            var filter = response.ServerFilters.Selections["Sales"].Single(f => f.EntityIdx == entity);
            // IsEmpty maps to null, which keeps an unfiltered entity apart from one filtered down
            // to an empty list.
            return filter.FilterMode == FiltersTypeEnum.IsEmpty ? null : filter.ElementIdxList.ToList();
        }

        private static SelectResponse Run(params UserSelection[] selections)
        {
            var filters = new ClientFilters();
            filters.Selections["Sales"] = selections.ToList();
            return Server.ExecuteSelection(filters, "Sales");
        }

        private static UserSelection Selection(int entity, UserSelectionMode mode, params int[] elements)
        {
            var selection = new UserSelection(entity, mode);
            selection.ElementsList.AddRange(elements.Select(e => new UserSelectionElement(e)));
            return selection;
        }

        [Fact]
        public void SelectedCitiesRestrictTheirRegionsAndLeaveOtherTreesAlone()
        {
            var response = Run(Selection(City, UserSelectionMode.Include, 1));
            // City 1 lies in Region 1, so Region is narrowed to 1, while Month, in another tree,
            // stays unfiltered. The counts show 1 active city and all 5 months.
            Assert.Equal(new[] { 1 }, Active(response, Region));
            Assert.Null(Active(response, Month));
            Assert.Equal(1, response.ClientFilters.ActiveCountSelection["Sales"][City]);
            Assert.Equal(5, response.ClientFilters.ActiveCountSelection["Sales"][Month]);
        }

        [Fact]
        public void ExcludedRegionLeavesTheCitiesOfTheOthers()
        {
            // AnyButSelected on Region 1 keeps cities 3 and 4, because cities 1 and 2 belong to
            // Region 1.
            var response = Run(Selection(Region, UserSelectionMode.AnyButSelected, 1));
            Assert.Equal(new[] { 3, 4 }, Active(response, City));
        }

        [Fact]
        public void DynamicSelectionTakesTheLastPeriodWithDataAndMovesBack()
        {
            // Based on cube 1 and its last saved period, the selection picks Month 4. The
            // previous-period flag moves it back one, to 3.
            var dynamic = new DynamicUserSelection { EntityIdx = Month, Mode = UserSelectionMode.Dynamic, BasedOnCubeIdx = 1, BasedOnLastPeriodSaved = true };
            Assert.Equal(new[] { 4 }, Active(Run(dynamic), Month));
            dynamic.IsPreviousPeriod = true;
            Assert.Equal(new[] { 3 }, Active(Run(dynamic), Month));
        }

        [Fact]
        public void SearchFindsElementsByCodeOrDescription()
        {
            var dd = Server.AskDataDictionary("Sales");
            // StartsWith with bo finds only Boston, and Description mode with rom finds only Rome.
            Assert.Equal(new[] { "Boston" }, new EntityElementsList(dd.GetEntity(City), "Sales", "bo", SearchOption.StartsWith).Elements.Select(e => e.Description));
            Assert.Equal(new[] { "Rome" }, new EntityElementsList(dd.GetEntity(City), "Sales", "rom", SearchOption.Description).Elements.Select(e => e.Description));
            var active = Run(Selection(Region, UserSelectionMode.Include, 2)).ServerFilters.Selections["Sales"].Single(f => f.EntityIdx == City);
            // Of all the cities, GetActiveElements keeps only the two that Region 2 leaves active.
            Assert.Equal(new[] { "NY", "BO" }, new EntityElementsList(dd.GetEntity(City), "Sales", null, SearchOption.FromAllSearch).GetActiveElements(active).Select(e => e.Code));
        }

        [Fact]
        public void HierarchiesAreBuiltFromTheRelations()
        {
            var dd = Server.AskDataDictionary("Sales");
            // City and Region share a nonzero tree number. Entity 5 has tree 0, and Region sits at
            // level 2.
            Assert.Equal(dd.GetEntity(City).Tree, dd.GetEntity(Region).Tree);
            Assert.NotEqual(0, dd.GetEntity(City).Tree);
            Assert.Equal(0, dd.GetEntity(5).Tree);
            Assert.Equal(2, dd.GetEntity(Region).Level);
            // Entity 5 is reached by cubes 1 and 2, but Region only by cube 1.
            Assert.Equal(new[] { 1, 2 }, LayoutAnalysis.LayoutAnalysis.GetLayoutCubes(dd, new CoreLayout { ByRowIdx = { 5 } }).Select(c => c.Idx));
            Assert.Equal(new[] { 1 }, LayoutAnalysis.LayoutAnalysis.GetLayoutCubes(dd, new CoreLayout { ByRowIdx = { Region } }).Select(c => c.Idx));
        }

        [Fact]
        public void NewSelectionOnAHierarchyDropsItsDynamicSelections()
        {
            var dd = Server.AskDataDictionary("Sales");
            var selections = new List<UserSelection> { new DynamicUserSelection { EntityIdx = 1, Mode = UserSelectionMode.Dynamic }, Selection(City, UserSelectionMode.Include, 1) };
            // A new selection on Month drops the dynamic selection on entity 1, which shares
            // Month's tree, and keeps the City selection.
            ClientFilters.RemoveDynamicSelectionOnSameTree(selections, Month, dd);
            Assert.Equal(new[] { City }, selections.Select(s => s.EntityIdx));
        }

        [Fact]
        public void HistoryMovesBackAndForwardAndDropsWhatWasAhead()
        {
            var history = new SelectionHistory();
            var first = new List<UserSelection>();
            var second = new List<UserSelection> { Selection(City, UserSelectionMode.Include, 1) };
            history.AddSelection(first);
            history.AddSelection(second);
            history.MoveBack();
            // The history returns the same list instance that was added, not a copy.
            Assert.Same(first, history.CurrentSelection);
            Assert.True(history.CanMoveForward);
            // Adding after a move back drops the entries ahead, so moving forward is no longer
            // possible and moving back returns to first.
            history.AddSelection(new List<UserSelection>());
            Assert.False(history.CanMoveForward);
            history.MoveBack();
            Assert.Same(first, history.CurrentSelection);
        }

        [Fact]
        public void DynamicSelectionDialogGivesWhatWasChosen()
        {
            var model = new DynamicSelectionViewModel("Sales", Month, null) { IsDynamicSelectionChecked = true };
            model.IsCurrentDateChecked = false;
            model.IsBasedOnCubeChecked = true;
            // Based-on-cube is invalid until a cube is chosen and the latest period is checked.
            Assert.False(model.IsConfigurationValid);
            model.SelectedBasedOnCube = model.CubesList.First(c => c.Idx == 1);
            model.IsLatestPeriodChecked = true;
            Assert.True(model.IsConfigurationValid);
            var selection = model.GetUserSelection();
            Assert.Equal(1, selection.BasedOnCubeIdx);
            Assert.True(selection.BasedOnLastPeriodSaved);
        }
    }
}
