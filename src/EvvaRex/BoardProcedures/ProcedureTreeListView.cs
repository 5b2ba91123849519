/*
 * Tree list view of procedure actions and action groups, with a localized label for new actions.
 */
using TelriVio.TreeListView;
using Procedures.Action;
using BoardUtilities.Globalization;

namespace EvvaRex.BoardProcedures
{
    public class ProcedureTreeListView : TreeListViewControl<ISimpleAction, ActionsGroup, PlaceholderAction>
    {
        public ProcedureTreeListView()
        {
            MenuItemLabel = Localize.Me("New action");
        }
    }
}
