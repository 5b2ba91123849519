using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using BoardUtilities;

namespace BoardSharedStructures
{
    public partial class CoreLayout
    {
        /// <summary>Raised when a block was added or taken out with notification, so the layout's viewers show it again.</summary>
        [field: NonSerialized]
        public event EventHandler BlocksChanged;

        /// <summary>The entities of both axes, rows first.</summary>
        public List<int> Entities
        {
            get { return ByRowIdx.Concat(ByColIdx).ToList(); }
        }

        /// <summary>Whether the rows are followed by their total.</summary>
        public bool DownTotal { get; set; }

        public CodeDesc RowShowCodeDesc { get; set; }

        public CodeDesc ColShowCodeDesc { get; set; }

        /// <summary>The selection the layout runs with instead of the screen's; null for the screen's.</summary>
        public List<UserSelection> Selections { get; set; }

        public void AddBlock(Block block)
        {
            AddBlockNoNotify(block);
            BlocksChanged?.Invoke(this, EventArgs.Empty);
        }

        public void AddBlockNoNotify(Block block)
        {
            Blocks[block.ID] = block;
        }

        /// <summary>Moves the block from its place to another; the blocks between shift by one.</summary>
        public void MoveBlock(Block block, int from, int to)
        {
            foreach (var other in Blocks.Values.Where(b => b != block))
            {
                if (from < to && other.Position > from && other.Position <= to)
                    other.Position--;
                else if (from > to && other.Position >= to && other.Position < from)
                    other.Position++;
            }
            block.Position = to;
        }

        /// <summary>Takes out the block at that place; the blocks after it move up one place.</summary>
        public void RemoveBlock(int position, bool notify)
        {
            var block = Blocks.Values.FirstOrDefault(b => b.Position == position);
            if (block == null)
                return;
            RemoveBlock(block.ID);
            if (notify)
                BlocksChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The column of the result that holds the block's (first) values.</summary>
        public int GetColumnPositionInResult(Guid blockId, LayoutResponse response)
        {
            return response.Columns.FindIndex(c => c == blockId) + 2;
        }
    }

    public abstract partial class Layout
    {
        /// <summary>Sets the layout right before it runs: blocks numbered from 0 in their order, no entity on both axes.</summary>
        public void CheckLayoutOnOK()
        {
            var blocks = CoreLayout.BlocksDisplayTable;
            for (int i = 0; i < blocks.Count; i++)
                blocks[i].Position = i;
            CoreLayout.ByColIdx.RemoveAll(CoreLayout.ByRowIdx.Contains);
        }
    }

    /// <summary>The layout of a chart: a data view whose chosen blocks are plotted.</summary>
    [Serializable]
    public class NewChartLayout : Layout
    {
        public NewChartLayout() { }

        public NewChartLayout(string databaseName)
        {
            CoreLayout.DatabaseName = databaseName;
        }

        public override bool IsChartLayout { get { return true; } }

        /// <summary>The blocks the chart plots; while none is chosen it plots them all.</summary>
        public List<Guid> ValueBlocksIds { get; set; } = new List<Guid>();

        public void AddValueBlock(Block block)
        {
            if (!ValueBlocksIds.Contains(block.ID))
                ValueBlocksIds.Add(block.ID);
            NotifyPropertyChanged("ValueBlocksIds");
        }

        public void RemoveValueBlock(Block block)
        {
            ValueBlocksIds.Remove(block.ID);
            NotifyPropertyChanged("ValueBlocksIds");
        }
    }

    /// <summary>The layout of a control that shows one value: the total of its value block.</summary>
    [Serializable]
    public class ValueControlLayout : Layout
    {
        private Guid _valueCubeId;

        public ValueControlLayout() { }

        public ValueControlLayout(string databaseName)
        {
            CoreLayout.DatabaseName = databaseName;
        }

        public override bool IsValueControlLayout { get { return true; } }

        /// <summary>The block whose value shows: the one chosen, else the first.</summary>
        public Guid ValueCubeId
        {
            get
            {
                var first = CoreLayout.BlocksDisplayTable.FirstOrDefault();
                return CoreLayout.Blocks.ContainsKey(_valueCubeId) || first == null ? _valueCubeId : first.ID;
            }
            set { _valueCubeId = value; }
        }
    }

    /// <summary>The layout of a sparkline: the values of its value block along its rows.</summary>
    [Serializable]
    public class SparklineLayout : ValueControlLayout
    {
        public SparklineLayout() { }

        public SparklineLayout(string databaseName) : base(databaseName) { }

        /// <summary>Whether its rows may be other than periods.</summary>
        public bool SkipRowIsTemporalCheck { get; set; }
    }

    /// <summary>
    /// What the server gives for a layout it ran: a grid whose first row holds the headings, the second the
    /// totals, and the others one row each (the member codes in column 0, their descriptions in column 1),
    /// the block values from column 2.
    /// </summary>
    public partial class LayoutResponse
    {
        public object[,] Values { get; set; }

        /// <summary>The block of each value column (column 2 onwards).</summary>
        public List<Guid> Columns { get; set; } = new List<Guid>();
    }

    /// <summary>The colours an alert gives a value.</summary>
    public class ColorCoding
    {
        public Brush TextColor { get; set; }

        public Brush BackColor { get; set; }
    }

    public static partial class LayoutUtilities
    {
        public static void AddEntityByRow(int entityIdx, CoreLayout layout, DataDictionary dataDictionary)
        {
            var entity = dataDictionary.GetEntity(entityIdx);
            if (entity != null)
                AddEntityByRow(entity, layout);
        }

        public static void AddEntityByCol(int entityIdx, CoreLayout layout, DataDictionary dataDictionary)
        {
            var entity = dataDictionary.GetEntity(entityIdx);
            if (entity != null)
                AddEntityByCol(entity, layout);
        }

        public static List<Entity> GetRowEntities(CoreLayout layout)
        {
            return EntitiesOf(layout, layout.ByRowIdx);
        }

        public static List<Entity> GetColEntities(CoreLayout layout)
        {
            return EntitiesOf(layout, layout.ByColIdx);
        }

        private static List<Entity> EntitiesOf(CoreLayout layout, List<int> idxs)
        {
            var dictionary = ServiceLocator.DataDictionaryService.GetDataDictionary(layout.DatabaseName);
            return idxs.Select(dictionary.GetEntity).Where(e => e != null).ToList();
        }

        /// <summary>Data entry stays only on cube blocks; with all, on none.</summary>
        public static void DisableDataEntryIfNeeded(IEnumerable<Block> blocks, bool all)
        {
            foreach (var block in blocks.Where(b => all || !(b is InfocubeBlock)))
                block.AllowChanges = false;
        }

        /// <summary>The total of the layout's value block, as the control shows it; empty when there is none.</summary>
        public static string GetValueToDisplay(ValueControlLayout layout, LayoutResponse response, ValueToDisplayEnum which)
        {
            var value = TotalOf(layout, response);
            return value.HasValue ? value.Value.ToString("#,##0.##", CultureInfo.CurrentCulture) : string.Empty;
        }

        /// <summary>The colour band of the value block's alerts the total falls in; null without a total.</summary>
        public static ColorCoding DetermineColorCoding(ValueControlLayout layout, LayoutResponse response)
        {
            var value = TotalOf(layout, response);
            var block = layout.CoreLayout.GetBlockByID(layout.ValueCubeId);
            if (!value.HasValue || block == null || block.FirstAlert == null)
                return null;
            var band = block.FirstAlert;
            while (band.ValueWrapper != null && band.ValueWrapper.BrushWrapper != null
                && (value.Value > band.ValueWrapper.Value || (band.ValueWrapper.UseEqualsOnNext && value.Value == band.ValueWrapper.Value)))
                band = band.ValueWrapper.BrushWrapper;
            return new ColorCoding { TextColor = band.Brush, BackColor = band.Brush };
        }

        private static double? TotalOf(ValueControlLayout layout, LayoutResponse response)
        {
            if (response == null || response.Values == null || !response.Columns.Contains(layout.ValueCubeId))
                return null;
            return response.Values[1, layout.CoreLayout.GetColumnPositionInResult(layout.ValueCubeId, response)] as double?;
        }
    }

    /// <summary>Which value a value control shows.</summary>
    public enum ValueToDisplayEnum
    {
        InitialValue
    }

    /// <summary>The functions a ranking block computes over the first data block of its layout.</summary>
    public enum RankingFunctionsEnum
    {
        [Description("Rank")] Rank,
        [Description("Percent of total")] PercentOfTotal,
        [Description("Cumulative percent")] CumulativePercent
    }

    public partial class Block
    {
        [NonSerialized]
        private bool _isExpanded;

        /// <summary>The number the block's values are multiplied by.</summary>
        public double Factor { get; set; } = 1;

        public bool HideZeros { get; set; }

        /// <summary>Whether the block's options are open in the layout's list.</summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; NotifyPropertyChanged("IsExpanded"); }
        }

        public Block Clone()
        {
            return Cloner.Clone(this);
        }
    }

    public partial class InfocubeBlock
    {
        public InfocubeBlock() : base((string)null) { }

        public int CubeIdx
        {
            get { return _cubeIdx; }
        }
    }

    public partial class AlgorithmBlock
    {
        public AlgorithmBlock() : base((string)null) { }
    }

    public partial class RankingBlock
    {
        public RankingBlock() : base((string)null) { }

        public RankingFunctionsEnum RankingFunction { get; set; }

        public override string Label
        {
            get { return string.IsNullOrEmpty(Heading) ? RankingFunction.GetDescription() : base.Label; }
        }
    }

    public partial class EntityBlock
    {
        public EntityBlock() : base((string)null) { }

        /// <summary>The entity whose member each row belongs to the block shows.</summary>
        public int EntityIdx { get; set; }

        public override string Label
        {
            get
            {
                var entity = string.IsNullOrEmpty(Heading) && Dictionary != null ? Dictionary.GetEntity(EntityIdx) : null;
                return entity != null ? entity.Description : base.Label;
            }
        }
    }
}

namespace BoardUtilities
{
    public static class HtmlUtils
    {
        /// <summary>Whether the brush is light enough for dark text on it (no brush counts as white).</summary>
        public static bool IsBright(System.Windows.Media.Brush brush)
        {
            var solid = brush as System.Windows.Media.SolidColorBrush;
            if (solid == null)
                return true;
            var c = solid.Color;
            return c.A < 128 || (c.R * 299 + c.G * 587 + c.B * 114) / 1000 >= 128;
        }
    }

    public static class NumberParsing
    {
        /// <summary>Reads a number written in the current culture or invariantly; false (and 0) when it is none.</summary>
        public static bool BoardTryParseNumber(this string text, ref double value)
        {
            if (double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out value) || double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                return true;
            value = 0;
            return false;
        }
    }
}

namespace BoardSharedStructures
{
    public static class DictionaryExtensions
    {
        /// <summary>Whether the dictionary has the key (the Hashtable form of ContainsKey).</summary>
        public static bool Contains<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.ContainsKey(key);
        }
    }
}
