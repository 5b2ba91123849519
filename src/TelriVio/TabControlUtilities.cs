/*
 * Builds the tabs of a settings TabControl from the configuration controls gathered for a set of
 * toolbox controls. CreateSettingWindow clears the tabs, gives every configuration control the
 * toolbox controls as a read-only reference list, and files it under a tab name in one of three
 * dictionaries: default format when it has no group name, dictEdition when it is an
 * IDefaultConfigWindow, otherwise specific. It then adds tabs only from the dictionaries the
 * SpecifictTabToShow value selects, each built by CreateTabItem as a scrolling panel of that
 * group's controls. The ref list returns every control found, whichever tabs are shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Interactivity;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardProcedures.UnitConversion;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardSharedStructures;
using BoardSharedStructures.BoardBaseClasses;
using BoardServerInterface;
using BoardUtilities.BoardLinkage;
using System.Windows;

namespace TelriVio
{
    public class TabControlUtilities
    {
        public enum SpecifictTabToShow
        {
            AllTabs, OnlySpecificTabs, OnlyFormatTabs
        };

        public static void CreateSettingWindow(TabControl tab, List<BoardBaseControl> toolboxControls, 
            ref List<IConfigurationControl> allTheControls, SpecifictTabToShow showSpecificTabs = SpecifictTabToShow.AllTabs,
            Action<IConfigurationControl> changeGroupName = null)
        {
            // A fresh list replaces whatever the caller passed in.
            allTheControls = new List<IConfigurationControl>();

            Dictionary<string, List<IConfigurationControl>> dictEdition = new Dictionary<string, List<IConfigurationControl>>();
            Dictionary<string, List<IConfigurationControl>> dictSpecific = new Dictionary<string, List<IConfigurationControl>>();
            Dictionary<string, List<IConfigurationControl>> dictDefaultFormat = new Dictionary<string, List<IConfigurationControl>>();

            tab.Items.Clear();

            // Regroup all config controls in their corresponding categories.
            foreach (IConfigurationControl configControlList in ConfigurationControlUtilities.GetCommonWindowsConfigurationControls(toolboxControls))
            {
                configControlList.ReferenceObjs = new System.Collections.ObjectModel.ReadOnlyCollection<BoardBaseControl>(toolboxControls);

                // Controls with no group name fall into a localized Format tab.
                string safeTab = Localize.Me("Format");

                if (!string.IsNullOrEmpty(configControlList.GroupName))
                {
                    safeTab = configControlList.GroupName;
                }

                // The tab name was taken before this call, so a rename only changes which
                // dictionary is chosen below: a control grouped as "Layout" and renamed to empty
                // goes to dictDefaultFormat, still under the key "Layout", while one with no group
                // renamed to "Layout" goes to a non-default dictionary under the Format key.
                if(changeGroupName != null)
                {
                   changeGroupName(configControlList);
                }

                Dictionary<string, List<IConfigurationControl>> selectedDict = null;

                if (string.IsNullOrEmpty(configControlList.GroupName))
                {
                    selectedDict = dictDefaultFormat;
                }
                else if (configControlList is IDefaultConfigWindow)
                {
                    selectedDict = dictEdition;
                }
                else
                {
                    selectedDict = dictSpecific;
                }
                // Controls sharing a tab name are gathered into one list, in the order they are
                // met.
                if (!selectedDict.ContainsKey(safeTab))
                    selectedDict.Add(safeTab, new List<IConfigurationControl>());
                selectedDict[safeTab].Add(configControlList);

                allTheControls.Add(configControlList);
            }

            // AllTabs adds specific, then default-format, then edition tabs; edition tabs are
            // added in no other case.
            switch (showSpecificTabs)
            {
                case SpecifictTabToShow.AllTabs:
                    foreach (string key in dictSpecific.Keys)
                    {
                        tab.Items.Add(CreateTabItem(dictSpecific[key], key));
                    }
                    foreach (string key in dictDefaultFormat.Keys)
                    {
                        tab.Items.Add(CreateTabItem(dictDefaultFormat[key], key));
                    }
                    foreach (string key in dictEdition.Keys)
                    {
                        tab.Items.Add(CreateTabItem(dictEdition[key], key));
                    }
                    break;
                case SpecifictTabToShow.OnlyFormatTabs:
                    foreach (string key in dictDefaultFormat.Keys)
                    {
                        tab.Items.Add(CreateTabItem(dictDefaultFormat[key], key));
                    }
                    break;
                case SpecifictTabToShow.OnlySpecificTabs:
                    foreach (string key in dictSpecific.Keys)
                    {
                        tab.Items.Add(CreateTabItem(dictSpecific[key], key));
                    }
                    break;
            }
        }

        /// <summary>
        /// Only EvvaRexConfigurationControl and BoardRibbonConfigurationControl instances are
        /// placed; any other control gets a margin but is left out. The panel type is fixed by the
        /// first placed control, a StackPanel for the former and a WrapPanel for the latter, and
        /// later controls of either kind join that same panel.
        /// </summary>
        static TabItem CreateTabItem(IEnumerable<IConfigurationControl> controls, string tabName)
        {
            TabItem item = new TabItem() { Header = tabName };

            Panel panel = null;

            foreach (IConfigurationControl config in controls)
            {
                ((FrameworkElement)config).Margin = new Thickness(5, 5, 5, 5);

                if (config is EvvaRexConfigurationControl)
                {
                    if (panel == null)
                    {
                        panel = new StackPanel();
                    }

                    Grid g = new Grid();
                    g.Children.Add((UIElement)config);

                    panel.Children.Add(g);
                }
                else if (config is BoardRibbonConfigurationControl)
                {
                    if (panel == null)
                    {
                        panel = new WrapPanel();
                    }
                    ((FrameworkElement)config).Width = 360;
                    panel.Children.Add((BoardRibbonConfigurationControl)config);
                }
            }

            // With no placeable controls the panel stays null and the tab shows nothing.
            ScrollViewer scroll = new ScrollViewer() { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            item.Content = scroll;

            return item;
        }
    }
}
