/*
 * Holds a BlockFunction with its description and category; it raises no change notifications, so
 * bound views miss later edits.
 */
using System.Windows;
using System.Windows.Controls;
using BoardClientLibrary;
using BoardLayoutConfigurator;
using BoardProcedures;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardLayoutConfigurator
{
    public class BlockFunctionWrapper
    {
        public BlockFunction Value { get; set;  }
        public string Description { get; set; }
        public string Category { get; set; }
    }
}
