/*
 * Closes both type arguments of the generic virtualized grid view to Entity, adding no members.
 */
using TelriVio;
using EvvaRex.DB_Manager;
using BoardSharedStructures;

namespace EvvaRex.DB_Manager
{
    public class RelationsVirtualizedGridView : GenericVirtualizedGridView<Entity, Entity>
    {
    }
}
