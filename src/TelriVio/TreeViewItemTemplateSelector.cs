/*
 * Chooses the data template for each tree view item by its type, checking report configurator
 * items, accordion menu containers and items, then cart containers and items, and returning the
 * first match. Containers get hierarchical templates so their children are shown. The templates
 * are plain properties set from outside, and unset ones yield null.
 */
using System.Windows;
using System.Windows.Controls;
using BoardSilverlightSharedStructures;
using TelriVio;

namespace TelriVio
{
    public class TreeViewItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Hierarchical templates, used for the container kinds of item.
        /// </summary>
        private HierarchicalDataTemplate reportConfiguratorContainerTemplate;
        private HierarchicalDataTemplate menuContainerTemplate;
        private HierarchicalDataTemplate cartContainerTemplate;

        private DataTemplate reportConfiguratorChildTemplate;
        private DataTemplate menuChildTemplate;
        private DataTemplate cartChildTemplate;



        /// <summary>
        /// A report configurator item with at least one child gets the container template; one with
        /// none gets the child template.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ReportConfiguratorItem && ((ReportConfiguratorItem)item).Children.Count > 0)
            {
                return this.reportConfiguratorContainerTemplate;
            }
            if (item is ReportConfiguratorItem)
            {
                return this.reportConfiguratorChildTemplate;
            }
            if (item is TreeAccordionMenuContainerViewModel)
            {
                return this.menuContainerTemplate;
            }
            if (item is TreeAccordionMenuItemViewModel)
            {
                return this.menuChildTemplate;
            }
            // Cart types are checked after the report and menu types, so an item matching an
            // earlier type never reaches these checks.
            if (item is CartContainerItem)
            {
                return cartContainerTemplate;
            }
            if (item is CartItem)
            {
                return cartChildTemplate;

            }
            // Any other item, including null, falls back to the report configurator container
            // template rather than a child template.
            return this.reportConfiguratorContainerTemplate;
        }

        public HierarchicalDataTemplate ReportConfiguratorContainerTemplate
        {
            get { return this.reportConfiguratorContainerTemplate; }
            set { this.reportConfiguratorContainerTemplate = value; }
        }

        public HierarchicalDataTemplate MenuContainerTemplate
        {
            get { return this.menuContainerTemplate; }
            set { this.menuContainerTemplate = value; }
        }
        public HierarchicalDataTemplate CartContainerTemplate
        {
            get { return this.cartContainerTemplate; }
            set { this.cartContainerTemplate = value; }
        }

        public DataTemplate ReportConfiguratorChildTemplate
        {
            get { return this.reportConfiguratorChildTemplate; }
            set { this.reportConfiguratorChildTemplate = value; }
        }

        public DataTemplate MenuChildTemplate
        {
            get { return this.menuChildTemplate; }
            set { this.menuChildTemplate = value; }
        }

        public DataTemplate CartChildTemplate
        {
            get { return cartChildTemplate; }
            set { cartChildTemplate = value; }
        }



    }
}
