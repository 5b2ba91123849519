/*
 * Scroll viewer that jumps back to the top whenever a CrawlerResultsMessage is sent through the
 * default Messenger.
 */
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using BoardSilverlightSharedStructures;

namespace TelriVio.Crawler.View.InfoPanels
{
    public class CrawlerScrollViewer : ScrollViewer
    {
        public CrawlerScrollViewer()
        {
            Messenger.Default.Register<CrawlerResultsMessage>(this, message => ScrollToVerticalOffset(0));
        }
    }
}
