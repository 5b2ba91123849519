/*
 * A tree list view of entities grouped by Group<Entity>, whose menu item label is the localized
 * text "New Entity".
 */
using TelriVio.TreeListView;
using BoardSharedStructures;
using BoardSharedStructures.Grouping;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager
{
    public class EntityTreeListViewControl : TreeListViewControl<Entity, Group<Entity>, Entity>
    {
        public EntityTreeListViewControl() : base()
        {
            MenuItemLabel = Localize.Me("New Entity");
        }
    }
}
