/*
 * Fixes the generic virtualized grid to Entity row headers and to cells that wrap a
 * CellVersionTypeEnum value.
 */
using System.Windows;
using System.Windows.Controls;
using TelriVio;
using BoardSharedStructures;

namespace EvvaRex.DB_Manager
{
  public class CubeVirtualizedGridView : GenericVirtualizedGridView<Entity, DataModel<CellVersionTypeEnum>>
  {
    public CubeVirtualizedGridView()
        : base()
    {
    }
  }
}
