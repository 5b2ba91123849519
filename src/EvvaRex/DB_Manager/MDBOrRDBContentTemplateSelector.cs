/*
 * Chooses the RDBDataTemplate or MDBDataTemplate resource, searched from the container, for a
 * Boolean item; any other item gets null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvvaRex.DB_Manager
{
	public class MDBOrRDBContentTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item is Boolean)
			{
				bool isRDB = (Boolean)item;

				String resourceName = isRDB ? "RDBDataTemplate" : "MDBDataTemplate";


				return (DataTemplate)((FrameworkElement)container).FindResource(resourceName);
			}

			return null;
		}
	}
}
