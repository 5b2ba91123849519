/*
 * Shows ODBC data-read protocols in a grouped tree list, and sets its menu item label to the
 * localized "New Protocol" text.
 */
namespace EvvaRex.DB_Manager
{
    using BoardSharedStructures;
    using BoardSharedStructures.Grouping;

    /// <summary>
    /// TreeList of ODBC Datareaders
    /// </summary>
    public class ODBCTreeListViewControl :
        TelriVio.TreeListView.TreeListViewControl
            <ODBCDataReadProtocol, Group<ODBCDataReadProtocol>, ODBCDataReadProtocol>
    {
        public ODBCTreeListViewControl()
        {
            this.MenuItemLabel = BoardUtilities.Globalization.Localize.Me("New Protocol");
        }
    }
}
