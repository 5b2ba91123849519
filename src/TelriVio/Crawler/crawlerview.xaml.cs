/*
 * Code-behind for the crawler view; ViewModel casts DataContext to CrawlerViewModel.
 */
using System.Windows.Controls;

namespace TelriVio.Crawler
{
    public partial class CrawlerView : UserControl
    {
        public CrawlerViewModel ViewModel { get { return (CrawlerViewModel)DataContext; } }

        public CrawlerView()
        {
            InitializeComponent();
        }
    }
}
