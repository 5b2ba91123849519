using System;
using System.Collections.Generic;

namespace BoardSharedStructures
{
    /// <summary>What a layout shows: the entities by row and by column.</summary>
    [Serializable]
    public partial class CoreLayout
    {
        public string DatabaseName { get; set; }

        public List<int> ByRowIdx { get; set; } = new List<int>();

        public List<int> ByColIdx { get; set; } = new List<int>();
    }
}
