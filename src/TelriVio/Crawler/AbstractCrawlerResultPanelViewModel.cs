/*
 * Base class for crawler result panels. Each panel listens on the default Messenger for search
 * results and shows them as a tab with a name and an image. A CrawlerResultsMessage stores the
 * message's default database and hands the result list to the subclass's ProcessResults, which
 * sets Items. It then raises change notifications for the four button visibilities. A
 * ClearCrawlerResultsMessage empties Items. Subclasses assign the action commands and override the
 * visibilities they support, and pressing an item turns its ICrawlerResult into a report
 * configurator item and starts a layout drag.
 */
using System.Collections.Generic;
using System.Windows;
using BoardSilverlightSharedStructures;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio.Crawler
{
    public abstract class AbstractCrawlerResultPanelViewModel : CrawlerDataDictionaryAwareViewModel
    {
        /// <summary>
        /// Typed as object so a subclass can expose any bound source, such as a grouped collection
        /// view; null means there is nothing to show.
        /// </summary>
        private object _items;

        public abstract string Name { get; }
        public abstract string Image { get; }
        public string CurrentDatabase { get; private set; }

        public RelayCommand<ICrawlerResult> ApplySelectCommand { get; protected set; }
        public RelayCommand<ICrawlerResult> GoToScreenCommand { get; protected set; }
        public RelayCommand<ICrawlerResult> DBManagerClearCommand { get; protected set; }
        public RelayCommand<ICrawlerResult> OpenInDBManagerCommand { get; protected set; }
        public RelayCommand<FrameworkElement> ItemMouseDownCommand { get; private set; }

        /// <summary>
        /// Each button stays collapsed unless a subclass overrides its visibility; the view
        /// re-reads these only when RefreshButtonsVisibility runs after results arrive or are
        /// cleared.
        /// </summary>
        public virtual Visibility ApplySelectVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }
        public virtual Visibility GoToScreenVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }
        public virtual Visibility OpenInDBManagerVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }
        public virtual Visibility DBManagerClearVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        public object Items
        {
            get
            {
                return _items;
            }
            protected set
            {
                _items = value;
                RaisePropertyChanged("Items");
            }
        }


        protected AbstractCrawlerResultPanelViewModel()
        {
            // Both handlers use this instance as recipient, so Cleanup must run to unregister
            // them. CurrentDatabase is set before ProcessResults so subclasses can read it while
            // building Items.
            Messenger.Default.Register<CrawlerResultsMessage>(this, m =>
            {
                CurrentDatabase = m.DefaultDatabase;
                ProcessResults(m.Results);
                RefreshButtonsVisibility();
            });
            Messenger.Default.Register<ClearCrawlerResultsMessage>(this, m =>
            {
                Items = null;
                RefreshButtonsVisibility();
            });

            ItemMouseDownCommand = new RelayCommand<FrameworkElement>(DragStarted);
        }


        /// <summary>
        /// Removes the two message registrations made in the constructor, after the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            Messenger.Default.Unregister<CrawlerResultsMessage>(this);
            Messenger.Default.Unregister<ClearCrawlerResultsMessage>(this);
        }

        /// <summary>
        /// Makes the view re-read the four visibility properties, whose overrides may depend on the
        /// results just processed.
        /// </summary>
        private void RefreshButtonsVisibility()
        {
            RaisePropertyChanged("ApplySelectVisibility");
            RaisePropertyChanged("GoToScreenVisibility");
            RaisePropertyChanged("OpenInDBManagerVisibility");
            RaisePropertyChanged("DBManagerClearVisibility");
        }

        /// <summary>
        /// Acts only when the pressed element's DataContext is an ICrawlerResult and its
        /// ToReportConfigurationItem result is not null; otherwise it does nothing. The screen
        /// checks and the drag itself are in DoDragAndDrop.
        /// </summary>
        private static void DragStarted(FrameworkElement sourceControl)
        {
            if (sourceControl == null)
            {
                return;
            }

            var result = sourceControl.DataContext as ICrawlerResult;
            if (result != null)
            {
                var sourceItem = result.ToReportConfigurationItem();
                if (sourceItem == null)
                {
                    return;
                }

                DoDragAndDrop(sourceControl, sourceItem);
            }
        }

        /// <summary>
        /// Runs on each CrawlerResultsMessage with its result list; implementations build Items
        /// from it.
        /// </summary>
        protected abstract void ProcessResults(List<ICrawlerResult> results);

        /// <summary>
        /// By default the group key is used as the header unchanged; subclasses can override to map
        /// it.
        /// </summary>
        public virtual object GetGroupHeader(object o)
        {
            return o;
        }
    }
}
