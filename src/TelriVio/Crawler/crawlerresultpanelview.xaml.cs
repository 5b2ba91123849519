using System.Windows.Controls;

namespace TelriVio.Crawler
{
    /// <summary>
    /// Interaction logic for CrawlerResultPanelView.xaml
    /// </summary>
    public partial class CrawlerResultPanelView
    {
        /// <summary>
        /// This is a view defined only in markup.
        /// </summary>
        public CrawlerResultPanelView()
        {
            InitializeComponent();
        }
    }
}
