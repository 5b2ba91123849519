namespace DortaDex
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Chooses a style for odd and even items.
	/// </summary>
	public class ListViewItemStyleSelector : StyleSelector
	{
		public override Style SelectStyle(object item, DependencyObject container)
		{
			// The container's index decides the style, so rows alternate even when they hold equal
			// items.
			ItemsControl control = ItemsControl.ItemsControlFromItemContainer(container);
			int index = control.ItemContainerGenerator.IndexFromContainer(container);
			string style;
			if (index % 2 == 0)
				style = "ListViewItemStyle1";
			else
				style = "ListViewItemStyle2";

			return (Style)control.FindResource(style);
		}
	}

	/// <summary>
	/// Chooses a style for odd and even items, with a separate style for the last item.
	/// </summary>
	public class BlockListViewItemStyleSelector : StyleSelector
	{
		public override Style SelectStyle(object item, DependencyObject container)
		{
			ItemsControl control = ItemsControl.ItemsControlFromItemContainer(container);

			// The last item is found by reference, so any earlier entry holding that same object
			// also gets the summary style.
			if (item == control.Items[control.Items.Count - 1])
			{
				return (Style)control.FindResource("ListViewItemStyle3");
			}

			// Rows alternate by container index: index 0 uses style 1, index 1 uses style 2, and
			// so on.
			int index = control.ItemContainerGenerator.IndexFromContainer(container);
			string style;
			if (index % 2 == 0)
				style = "ListViewItemStyle1";
			else
				style = "ListViewItemStyle2";

			return (Style)control.FindResource(style);
		}
	}
}
