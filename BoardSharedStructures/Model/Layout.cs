using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace BoardSharedStructures
{
    /// <summary>A layout as an object of a screen shows it: its core (axes and blocks) and its kind.</summary>
    [Serializable]
    public abstract partial class Layout : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public CoreLayout CoreLayout { get; set; } = new CoreLayout();

        // Each kind of layout answers true to the question that names it.
        public virtual bool IsDataViewLayout { get { return false; } }
        public virtual bool IsDataFlowLayout { get { return false; } }
        public virtual bool IsCockpitLayout { get { return false; } }
        public virtual bool IsChartLayout { get { return false; } }
        public virtual bool IsValueControlLayout { get { return false; } }
        public virtual bool IsBubbleChartLayout { get { return false; } }
        public virtual bool IsExcelLayout { get { return false; } }

        /// <summary>Tells the layout's viewers that what it can show (its traffic light) may have changed.</summary>
        public void NotifyStoplightChanged()
        {
            NotifyPropertyChanged("Stoplight");
        }
    }

    /// <summary>The layout of a data view: a grid of the blocks by the entities of its axes.</summary>
    [Serializable]
    public class DataViewLayout : Layout
    {
        public DataViewLayout() { }

        public DataViewLayout(string databaseName)
        {
            CoreLayout.DatabaseName = databaseName;
        }

        public override bool IsDataViewLayout { get { return true; } }
    }

    public partial class CoreLayout
    {
        public string Title { get; set; }

        public SortedList<Guid, Block> Blocks { get; set; } = new SortedList<Guid, Block>();

        /// <summary>The blocks in the order the layout shows them.</summary>
        public List<Block> BlocksDisplayTable
        {
            get { return Blocks.Values.OrderBy(b => b.Position).ToList(); }
        }

        public Block GetBlockByID(Guid id)
        {
            Block block;
            return Blocks.TryGetValue(id, out block) ? block : null;
        }

        /// <summary>The blocks another block may take alerts, tooltips or locks from: "None" first, then the others.</summary>
        public List<Block> GetBlocksToBind(Guid blockId)
        {
            var blocks = new List<Block> { new PlaceholderBlock(DatabaseName) { ID = Guid.Empty, Heading = Localize.Me("None") } };
            blocks.AddRange(BlocksDisplayTable.Where(b => b.ID != blockId));
            return blocks;
        }

        /// <summary>Takes the block out; the blocks after it move up one place.</summary>
        public void RemoveBlock(Guid blockId)
        {
            var block = GetBlockByID(blockId);
            if (block == null)
                return;
            Blocks.Remove(blockId);
            foreach (var next in Blocks.Values.Where(b => b.Position > block.Position))
                next.Position--;
        }

        /// <summary>Swaps the block with its neighbour before (-1) or after (+1); the block that moved in its place, or null at either end.</summary>
        public Block MoveBlock(Guid blockId, int direction)
        {
            var block = GetBlockByID(blockId);
            var other = block == null ? null : Blocks.Values.FirstOrDefault(b => b.Position == block.Position + direction);
            if (other == null)
                return null;
            other.Position = block.Position;
            block.Position += direction;
            return other;
        }

        public void RemoveEntityByRow(int entityIdx)
        {
            ByRowIdx.Remove(entityIdx);
        }

        public void RemoveEntityByCol(int entityIdx)
        {
            ByColIdx.Remove(entityIdx);
        }
    }

    public static partial class LayoutUtilities
    {
        /// <summary>Puts the entity last on the row axis, taking it off the column axis.</summary>
        public static void AddEntityByRow(Entity entity, CoreLayout layout)
        {
            layout.ByColIdx.Remove(entity.Idx);
            if (!layout.ByRowIdx.Contains(entity.Idx))
                layout.ByRowIdx.Add(entity.Idx);
        }

        /// <summary>Puts the entity last on the column axis, taking it off the row axis.</summary>
        public static void AddEntityByCol(Entity entity, CoreLayout layout)
        {
            layout.ByRowIdx.Remove(entity.Idx);
            if (!layout.ByColIdx.Contains(entity.Idx))
                layout.ByColIdx.Add(entity.Idx);
        }
    }

    public class PointAndClickConfiguration
    {
        public PointAndClickMode Mode { get; set; }
        public Guid BlockId { get; set; }
    }

    /// <summary>A choice of what a click on a block's cell does.</summary>
    public class PointAndClickItem
    {
        public PointAndClickConfiguration Configuration { get; set; }
        public string Group { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }

        /// <summary>"None", then showing the formulas of each block of the layout.</summary>
        public static List<PointAndClickItem> GetItemsFromLayout(CoreLayout layout)
        {
            var items = new List<PointAndClickItem>
            {
                new PointAndClickItem { Configuration = new PointAndClickConfiguration(), Group = Localize.Me("General"), Description = Localize.Me("None") }
            };
            items.AddRange(layout.BlocksDisplayTable.Select(b => new PointAndClickItem
            {
                Configuration = new PointAndClickConfiguration { Mode = PointAndClickMode.FormulasByBlock, BlockId = b.ID },
                Group = Localize.Me("Formulas by block"),
                Description = b.Name
            }));
            return items;
        }
    }
}
