/*
 * Tree list view for ASCII read protocols in Group<AsciiDataReadProtocol> groups, differing from
 * its base only in the menu label it sets.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using BoardUtilities.Globalization;
using BoardSharedStructures.Grouping;
using TelriVio.TreeListView;
using BoardSharedStructures;

namespace EvvaRex.DB_Manager
{
	#region //////////////////////////// ASCII TREE LIST VIEW CONTROL ////////////////////////////

	public class ASCIITreeListViewControl : TreeListViewControl<AsciiDataReadProtocol,Group<AsciiDataReadProtocol>,AsciiDataReadProtocol>
	{
		#region ---------- CONSTRUCTORS ----------

		public ASCIITreeListViewControl()
		{
			// The label is localized once, at construction.
			this.MenuItemLabel = Localize.Me("New Protocol");
		}

		#endregion
	}

	#endregion
}
