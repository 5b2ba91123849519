/*
 * Plain holder pairing a DataViewLayout with a LayoutResponse, with no behaviour of its own.
 */
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using TelriVio;
using BoardBaseClasses;

using Telerik.Windows.Controls;

using EvvaRex.Enums;

namespace EvvaRex.BoardProcedures
{
    public class ExecuteCustomDebugLayout
    {
        public DataViewLayout Layout { get; set; }
        public LayoutResponse Response { get; set; }
    }
}
