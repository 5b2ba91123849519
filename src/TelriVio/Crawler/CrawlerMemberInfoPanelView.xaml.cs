using System.Windows.Controls;

namespace TelriVio.Crawler
{
    /// <summary>The details of a member the crawler found (its CrawlerMemberInfoPanelViewModel).</summary>
    public partial class CrawlerMemberInfoPanelView : UserControl
    {
        public CrawlerMemberInfoPanelView()
        {
            InitializeComponent();
        }
    }
}
