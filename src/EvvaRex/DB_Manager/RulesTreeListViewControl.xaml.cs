/*
 * Tree list view of rules grouped by Group<RuleWrapper>, with its menu item labelled by the
 * localized "New Rule" text.
 */
using System.Windows.Controls;
using BoardSharedStructures;
using BoardSharedStructures.Grouping;
using TelriVio.TreeListView;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager
{
	public class RulesTreeListViewControl : TreeListViewControl<RuleWrapper, Group<RuleWrapper>, RuleWrapper>
	{
		public RulesTreeListViewControl()
		{
			MenuItemLabel = Localize.Me("New Rule");
		}

	}
}
