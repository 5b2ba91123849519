using System;
using System.Collections.Generic;

// The least of the layout model that the capsule's screens read (whether a screen's data entry
// allows changes); the layout model itself comes with the layout designer.
namespace BoardSharedStructures
{
    /// <summary>A layout of a control: what it shows of the database.</summary>
    [Serializable]
    public class Layout
    {
        public CoreLayout CoreLayout { get; set; } = new CoreLayout();
    }

    public partial class CoreLayout
    {
        /// <summary>The blocks (columns of values) of the layout, by ID.</summary>
        public SortedList<Guid, Block> Blocks { get; set; } = new SortedList<Guid, Block>();
    }

    /// <summary>A block of a layout.</summary>
    [Serializable]
    public class Block
    {
        public Guid ID { get; set; } = Guid.NewGuid();

        /// <summary>Whether the user may enter data in the block.</summary>
        public bool AllowChanges { get; set; }
    }
}

namespace BoardUtilities
{
    /// <summary>A control on a screen where the user may enter data through its layout.</summary>
    public interface IDataEntryControl : IBoardToolboxControl
    {
        BoardSharedStructures.Layout Layout { get; }
    }
}
