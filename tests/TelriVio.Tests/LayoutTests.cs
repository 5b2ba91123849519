/*
 * Tests layouts and blocks through the layout model with no UI: analysis traffic lights, block
 * order and letters, changing a block's kind, bindable blocks, alert bands, algorithm blocks saved
 * as expressions, row formats, axis entities and suggested values. xUnit builds a new instance for
 * each test, so the constructor clears BoardContext.Current's cache, makes it ServiceLocator's
 * dictionary service and reads the Sales dictionary again every time. Layout places blocks in a
 * CoreLayout in argument order, and CubeBlock makes an InfocubeBlock over a Sales cube; most tests
 * combine the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using BoardUtilities;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>Layouts and blocks through the model the layout designer and the block window edit.</summary>
    [Collection("Server")]
    public class LayoutTests : AdminSession
    {
        /// <summary>
        /// Month, City, Region and Product are entity indexes, and Revenue and Units cube indexes,
        /// as their uses in GetEntity and GetCube show.
        /// </summary>
        private const int Month = 2, City = 3, Region = 4, Product = 5, Revenue = 1, Units = 2;
        private readonly DataDictionary _dd;

        public LayoutTests()
        {
            BoardContext.Current.ClearCache();
            ServiceLocator.DataDictionaryService = BoardContext.Current;
            _dd = BoardContext.Current.GetDataDictionary("Sales");
        }

        /// <summary>
        /// Each block's Position is its argument index and it is keyed in Blocks by ID, so a block
        /// passed twice keeps one entry with the later position.
        /// </summary>
        private CoreLayout Layout(params Block[] blocks)
        {
            var layout = new CoreLayout { DatabaseName = "Sales" };
            for (int i = 0; i < blocks.Length; i++)
            {
                blocks[i].Position = i;
                layout.Blocks[blocks[i].ID] = blocks[i];
            }
            return layout;
        }

        private InfocubeBlock CubeBlock(int cube)
        {
            return new InfocubeBlock("Sales", false) { Cube = _dd.GetCube(cube) };
        }

        [Fact]
        public void AnalysisRatesEachBlockAndTheLayoutByItsWorstBlock()
        {
            var revenue = CubeBlock(Revenue);
            var units = CubeBlock(Units);
            // Wraps a placeholder and so has no cube; its analysis comes back as NA.
            var ratio = new AlgorithmBlock(new PlaceholderBlock("Sales")) { Algorithm = "a/b" };
            var layout = Layout(revenue, units, ratio);
            layout.ByRowIdx.Add(Region);
            layout.ByColIdx.Add(Month);
            var filters = new ClientFilters();
            // With Region on rows, Month on columns and one Region element selected, revenue sizes
            // 10 with 5 selected and rates Yellow, units rates Red, and the whole-layout entry
            // under Guid.Empty takes the worst light, Red, with size 20.
            filters.Selections["Sales"] = new List<UserSelection> { new UserSelection(Region, UserSelectionMode.Include) { ElementsList = { new UserSelectionElement(1) } } };

            var analysis = LayoutAnalysis.LayoutAnalysis.GetLayoutAnalysisAll(_dd, layout, filters, new List<int>());
            Assert.Equal(LayoutAnalysisTrafficLight.Yellow, analysis[revenue.ID].LayoutBlockTrafficLight);
            Assert.Equal(LayoutAnalysisTrafficLight.Red, analysis[units.ID].LayoutBlockTrafficLight);
            Assert.Equal(LayoutAnalysisTrafficLight.NA, analysis[ratio.ID].LayoutBlockTrafficLight);
            Assert.Equal(LayoutAnalysisTrafficLight.Red, analysis[Guid.Empty].LayoutBlockTrafficLight);
            Assert.Equal(10, analysis[revenue.ID].Size);
            Assert.Equal(5, analysis[revenue.ID].SizeSelected);
            Assert.Equal(20, analysis[Guid.Empty].Size);

            // With City on rows, no selections and Month in the last argument, revenue turns Green
            // with 4 selected.
            layout.ByRowIdx[0] = City;
            analysis = LayoutAnalysis.LayoutAnalysis.GetLayoutAnalysisAll(_dd, layout, new ClientFilters(), new List<int> { Month });
            Assert.Equal(LayoutAnalysisTrafficLight.Green, analysis[revenue.ID].LayoutBlockTrafficLight);
            Assert.Equal(4, analysis[revenue.ID].SizeSelected);
        }

        [Fact]
        public void BlocksMoveAndGoWithTheirLetters()
        {
            var a = CubeBlock(Revenue);
            var b = CubeBlock(Units);
            var c = CubeBlock(Revenue);
            var layout = Layout(a, b, c);
            // Moving b by -1 swaps it with the block above and returns the displaced a; at the top
            // a further move returns null.
            Assert.Same(a, layout.MoveBlock(b.ID, -1));
            Assert.Equal(new[] { b, a, c }, layout.BlocksDisplayTable);
            Assert.Null(layout.MoveBlock(b.ID, -1));
            // Letters follow display order, so after a is removed b and c read "a" and "b";
            // LetterOf(26), one past "z", gives "aa".
            layout.RemoveBlock(a.ID);
            Assert.Equal(new[] { "a", "b" }, layout.BlocksDisplayTable.Select(x => x.Letter));
            Assert.Equal("aa", Block.LetterOf(26));
        }

        [Fact]
        public void BlockKeepsItsSettingsWhenItsKindChanges()
        {
            var block = CubeBlock(Revenue);
            block.Heading = "Sales";
            block.ReferA = _dd.GetEntity(City);
            block.ReferElemAIdx = 2;
            // Adding Product twice keeps one entry, as TotalByListString reads just "Product".
            block.AddTotalBy(_dd.GetEntity(Product));
            block.AddTotalBy(_dd.GetEntity(Product));
            // The new algorithm block copies the cube block's ID, refer entity, refer element and
            // totals.
            var algorithm = new AlgorithmBlock(block);
            Assert.True(algorithm.IsAlgorithmBlock);
            Assert.Equal(block.ID, algorithm.ID);
            Assert.Same(_dd.GetEntity(City), algorithm.ReferA);
            Assert.Equal(2, algorithm.ReferElemAIdx);
            Assert.Equal("Product", algorithm.TotalByListString);
            // Clearing ReferA also resets ReferElemAIdx to -1.
            algorithm.ReferA = null;
            Assert.False(algorithm.ReferAIsSet);
            Assert.Equal(-1, algorithm.ReferElemAIdx);
        }

        [Fact]
        public void BlocksToBindStartWithNoneAndLeaveTheBlockOut()
        {
            var a = CubeBlock(Revenue);
            var b = CubeBlock(Units);
            var layout = Layout(a, b);
            // The bindable list starts with a Guid.Empty entry, for binding to no block, then
            // holds the other blocks and leaves a out.
            var bindable = layout.GetBlocksToBind(a.ID);
            Assert.Equal(new[] { Guid.Empty, b.ID }, bindable.Select(x => x.ID));
            // Point-and-click items start with the same empty entry, disabled, then every block
            // including a.
            var clickItems = PointAndClickItem.GetItemsFromLayout(layout);
            Assert.Equal(new[] { Guid.Empty, a.ID, b.ID }, clickItems.Select(i => i.Configuration.BlockId));
            Assert.Equal(PointAndClickMode.Disabled, clickItems[0].Configuration.Mode);
        }

        [Fact]
        public void AlertBandsAreInsertedAndRemovedWithTheirThresholds()
        {
            var block = CubeBlock(Revenue);
            // Alert bands form a chain that alternates brush and value wrappers, starting from
            // FirstAlert.
            var first = block.FirstAlert;
            // Appends a value and brush pair after first; second then has its ValueWrapper cleared
            // so it ends the chain.
            AlertUtils.AddNewWrapper(first);
            var second = first.ValueWrapper.BrushWrapper;
            second.ValueWrapper = null;
            first.ValueWrapper.Value = 100;
            // With first's threshold at 100, the new brush and value go after that threshold, so
            // 100 stays on first's value wrapper and second moves two links down, still last.
            AlertUtils.AddNewWrapper(first);
            Assert.Equal(100, first.ValueWrapper.Value);
            Assert.Same(second, first.ValueWrapper.BrushWrapper.ValueWrapper.BrushWrapper);
            Assert.Same(second, AlertUtils.GetLastBrushWrapper(first));
            // Removing second also drops the value wrapper before it, so the inserted brush ends
            // the chain; removing first and then the new FirstAlert still leaves a FirstAlert in
            // place.
            AlertUtils.RemoveWrapper(block, second);
            Assert.Null(first.ValueWrapper.BrushWrapper.ValueWrapper);
            AlertUtils.RemoveWrapper(block, first);
            AlertUtils.RemoveWrapper(block, block.FirstAlert);
            Assert.NotNull(block.FirstAlert);
        }

        [Fact]
        public void AlgorithmBlockIsSavedAsOneExpressionAndTheEnterpriseCheckFailsWithoutALicence()
        {
            // The block window's Save Expression command (WPF, not run here) is enabled only while this check passes.
            BoardContext.Current.ClientLicense = null;
            // LicenseUtils reads the licence through this delegate, so with the client licence
            // null the Enterprise check fails.
            LicenseUtils.CurrentLicense = () => BoardContext.Current.ClientLicense;
            Assert.False(LicenseUtils.IsAtLeast(LicenseType.Enterprise));

            var block = new AlgorithmBlock(CubeBlock(Revenue)) { Heading = "Margin", Algorithm = "a*0.2" };
            var layout = Layout(block);
            layout.ByRowIdx.Add(City);
            // Saving twice still leaves one expression cube headed Margin, at index 11, whose
            // structure is the layout's row entity City.
            Server.SaveExpression(layout, block.ID);
            Server.SaveExpression(layout, block.ID);
            var expression = Server.AskDataDictionary("Sales").Cubes.Single(c => c.IsExpression && c.Extended == "Margin");
            Assert.Equal(11, expression.Idx);
            Assert.Equal(new[] { City }, expression.Structure);
        }

        [Fact]
        public void DeletedExpressionsLeaveTheDatabase()
        {
            // Sales starts with one expression, Average price. SaveExpressions keeps only the
            // named expressions, so Average price goes, Share stays and Sales ends with 3 cubes.
            Assert.Equal(new[] { "Average price" }, _dd.Expressions);
            var block = new AlgorithmBlock(CubeBlock(Revenue)) { Heading = "Share" };
            Server.SaveExpression(Layout(block), block.ID);
            Server.SaveExpressions("Sales", new List<string> { "Share" });
            var dd = Server.AskDataDictionary("Sales");
            Assert.Equal(new[] { "Share" }, dd.Expressions);
            Assert.Equal(3, dd.Cubes.Count);
        }

        [Fact]
        public void ClearedCellFormatLeavesAnEmptyRowFormat()
        {
            var format = new RowFormat();
            Assert.True(format.IsEmpty());
            // GetBasedOnType hands back the grand-total format itself, so the summary set through
            // it shows in GrandTotalFormat; setting a new CellFormat there empties the row format
            // again.
            format.GetBasedOnType(LTVGenum.GRANDT).SummaryFunction = TotalModeEnum.AggregateAll.GetDescription();
            Assert.Equal("Aggregate all", format.GrandTotalFormat.SummaryFunction);
            Assert.False(format.IsEmpty());
            format.SetBasedOnType(LTVGenum.GRANDT, new CellFormat());
            Assert.True(format.IsEmpty());
        }

        [Fact]
        public void EntityDroppedOnAnAxisLeavesTheOther()
        {
            var layout = new CoreLayout { DatabaseName = "Sales" };
            // Adding City to columns takes it off rows, and adding it a second time doesn't
            // duplicate it.
            LayoutUtilities.AddEntityByRow(_dd.GetEntity(City), layout);
            LayoutUtilities.AddEntityByCol(_dd.GetEntity(Month), layout);
            LayoutUtilities.AddEntityByCol(_dd.GetEntity(City), layout);
            LayoutUtilities.AddEntityByCol(_dd.GetEntity(City), layout);
            Assert.Empty(layout.ByRowIdx);
            Assert.Equal(new[] { Month, City }, layout.ByColIdx);
            layout.RemoveEntityByCol(Month);
            Assert.Equal(new[] { City }, layout.ByColIdx);
        }

        [Fact]
        public void SuggestedValuesTakeTheKindTheirSettingsGive()
        {
            var values = new SuggestedValues();
            // An entry in List gives List even when it is an empty string, and an EntityIdx then
            // takes precedence and gives Entity.
            Assert.Equal(SuggestedValuesType.None, values.GetSuggestedValuesType());
            values.List.Add("");
            Assert.Equal(SuggestedValuesType.List, values.GetSuggestedValuesType());
            values.EntityIdx = City;
            Assert.Equal(SuggestedValuesType.Entity, values.GetSuggestedValuesType());
            // Region relates only to the Revenue cube and counts as an ancestor of City.
            Assert.Equal(new[] { Revenue }, _dd.GetEntity(Region).GetRelatedCubes(_dd).Select(c => c.Idx));
            Assert.True(_dd.GetEntity(Region).IsAncestor(_dd.GetEntity(City)));
        }
    }
}
