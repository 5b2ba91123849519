using System;
using System.Collections.Generic;

namespace BoardSharedStructures
{
    public partial interface IBoardServerService
    {
        List<NexelConfiguration> GetNexelConfigurations(string databaseName);

    }

    /// <summary>A Nexel configuration: a layout on a selection, and the values typed into it that wait to be written back into its cube.</summary>
    [Serializable]
    public class NexelConfiguration
    {
        public string Name { get; set; }

        public CoreLayout CoreLayout { get; set; } = new CoreLayout();

        public ClientFilters ClientFilters { get; set; } = new ClientFilters();

        public int CubeIdx { get; set; }

        /// <summary>The values to write back, by cell key (element indexes of the cube's structure, separated by spaces).</summary>
        public List<TypedPairValue> PendingValues { get; set; } = new List<TypedPairValue>();

        public override string ToString()
        {
            return Name;
        }
    }

    [Serializable]
    public class TypedPairValue
    {
        public string Key { get; set; }

        public double Value { get; set; }
    }

    /// <summary>What a layout computes: a row per combination of the row entities' members, a value per block.</summary>
    public partial class LayoutResponse
    {
        /// <summary>The headings of the row entities, then of the blocks.</summary>
        public List<string> Headings { get; set; } = new List<string>();

        public List<LayoutResponseRow> Rows { get; set; } = new List<LayoutResponseRow>();
    }

    public class LayoutResponseRow
    {
        /// <summary>The members of the row, one per row entity.</summary>
        public List<string> Headings { get; set; } = new List<string>();

        /// <summary>One per block; null where a block has no value.</summary>
        public List<double?> Values { get; set; } = new List<double?>();
    }
}
