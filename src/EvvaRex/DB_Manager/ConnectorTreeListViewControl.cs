/*
 * Specialises the generic grouped tree list view to AsciiDataReadProtocol items, groups and
 * placeholders, and sets its menu item label at construction from Localize.Me("New Protocol").
 */
using System.Windows.Controls;
using BoardControls.ListView.TreeView;
using BoardSharedStructures;
using BoardSharedStructures.Grouping;
using TelriVio.TreeListView;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager {
    public class ConnectorTreeListViewControl : TreeListViewControl<AsciiDataReadProtocol, Group<AsciiDataReadProtocol>, AsciiDataReadProtocol>
    {
        public ConnectorTreeListViewControl() {
            this.MenuItemLabel = Localize.Me("New Protocol");
        }
    }

}
