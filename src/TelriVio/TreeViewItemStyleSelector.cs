/*
 * Two style selectors for tree views that pick each item's container style by the item's type,
 * trying rules in a fixed order and returning the first match. All styles are plain properties to
 * be set from outside, and any unset one yields null. The first selector covers report
 * configurator items, accordion menu containers and items, and simple menu items; the second
 * covers only simple menu items.
 */
using System.Windows;
using System.Windows.Controls;
using BoardSilverlightSharedStructures;
using TelriVio;

namespace TelriVio
{

    public class TreeViewItemStyleSelector : StyleSelector
    {
        /// <summary>
        /// Backing fields for the properties below, which SelectStyle only reads.
        /// </summary>
        private Style menuContainerStyle;
        private Style menuChildStyle;

        private Style reportConfiguratorChildStyle;
        private Style reportConfiguratorContainerStyle;

        private Style toolboxMenuChildStyle;
        private Style toolboxMenuContainerStyle;

        /// <summary>
        /// Report configurator items are tested before any other type. One with children counts as
        /// a container, and one with no children gets the child style.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is ReportConfiguratorItem && ((ReportConfiguratorItem)item).Children.Count > 0)
            {
                return this.reportConfiguratorContainerStyle;
            }
            if (item is ReportConfiguratorItem)
            {
                return this.reportConfiguratorChildStyle;
            }
            if (item is TreeAccordionMenuContainerViewModel)
            {
                return this.menuContainerStyle;
            }
            if (item is TreeAccordionMenuItemViewModel)
            {
                return this.menuChildStyle;
            }

            // Simple menu items get the container style when they have no navigation and the
            // toolbox child style when they navigate to a screen. Any other navigation type falls
            // through.
            var toolboxItem = item as SimpleMenuItem;

            if (toolboxItem != null)
            {
                if (toolboxItem.NavigationType == NavigationType.None)
                {
                    return this.toolboxMenuContainerStyle;
                }
                if (toolboxItem.NavigationType == NavigationType.Screen)
                {
                    return this.toolboxMenuChildStyle;
                }
            }

            // Anything unmatched, including null items and simple menu items with other navigation
            // types, gets the menu child style rather than the toolbox one.
            return this.menuChildStyle;
        }

        public Style ReportConfiguratorChildStyle
        {
            get { return this.reportConfiguratorChildStyle; }
            set { this.reportConfiguratorChildStyle = value; }
        }

        public Style ReportConfiguratorContainerStyle
        {
            get { return this.reportConfiguratorContainerStyle; }
            set { this.reportConfiguratorContainerStyle = value; }
        }

        public Style MenuChildStyle
        {
            get { return this.menuChildStyle; }
            set { this.menuChildStyle = value; }
        }

        public Style MenuContainerStyle
        {
            get { return this.menuContainerStyle; }
            set { this.menuContainerStyle = value; }
        }

        public Style ToolboxMenuChildStyle
        {
            get { return this.toolboxMenuChildStyle; }
            set { this.toolboxMenuChildStyle = value; }
        }

        public Style ToolboxMenuContainerStyle
        {
            get { return this.toolboxMenuContainerStyle; }
            set { this.toolboxMenuContainerStyle = value; }
        }
    }

    public class MenuTreeViewItemStyleSelector : StyleSelector
    {
        private Style toolboxMenuChildStyle;
        private Style toolboxMenuContainerStyle;

        /// <summary>
        /// Unlike the first selector, this one looks only at SimpleMenuItem. Any other item, or any
        /// navigation type other than None, gets the toolbox child style.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            var toolboxItem = item as SimpleMenuItem;

            if (toolboxItem != null)
            {
                if (toolboxItem.NavigationType == NavigationType.None)
                {
                    return this.toolboxMenuContainerStyle;
                }
                if (toolboxItem.NavigationType == NavigationType.Screen)
                {
                    return this.toolboxMenuChildStyle;
                }
            }

            return this.toolboxMenuChildStyle;
        }

        public Style ToolboxMenuChildStyle
        {
            get { return this.toolboxMenuChildStyle; }
            set { this.toolboxMenuChildStyle = value; }
        }

        public Style ToolboxMenuContainerStyle
        {
            get { return this.toolboxMenuContainerStyle; }
            set { this.toolboxMenuContainerStyle = value; }
        }
    }
}
