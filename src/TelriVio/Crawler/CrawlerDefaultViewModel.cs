/*
 * Base for the default info panels, which show a list of report configurator items with a border,
 * background and icon supplied by the subclass. Pressing an item whose DataContext is a
 * ReportConfiguratorItem passes it straight to DoDragAndDrop; a null element or any other
 * DataContext is ignored.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using BoardSilverlightSharedStructures;
using GalaSoft.MvvmLight.Command;

namespace TelriVio.Crawler
{
    public abstract class CrawlerDefaultViewModel : CrawlerDataDictionaryAwareViewModel
    {
        /// <summary>
        /// Each subclass builds this list from its own result on every read.
        /// </summary>
        public abstract List<ReportConfiguratorItem> Items { get; }
        public abstract Brush ItemBorderBrush { get; }
        public abstract Brush ItemBackground { get; }
        public abstract string ItemImagePath { get; }

        public RelayCommand<FrameworkElement> ItemMouseDownCommand { get; private set; }


        protected CrawlerDefaultViewModel()
        {
            ItemMouseDownCommand = new RelayCommand<FrameworkElement>(DragStarted);
        }


        /// <summary>
        /// Unlike the result panels, no conversion is needed here because the bound items are
        /// already configurator items.
        /// </summary>
        private static void DragStarted(FrameworkElement sourceControl)
        {
            if (sourceControl == null)
            {
                return;
            }

            var sourceItem = sourceControl.DataContext as ReportConfiguratorItem;
            if (sourceItem == null)
            {
                return;
            }

            DoDragAndDrop(sourceControl, sourceItem);
        }
    }
}
