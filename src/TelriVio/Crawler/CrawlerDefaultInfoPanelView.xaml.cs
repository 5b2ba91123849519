/*
 * Code-behind for the default info panel; its constructor only builds the view declared in the
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TelriVio.Crawler
{
    /// <summary>
    /// Interaction logic for CrawlerDefaultInfoPanelView.xaml
    /// </summary>
    public partial class CrawlerDefaultInfoPanelView
    {
        public CrawlerDefaultInfoPanelView()
        {
            InitializeComponent();
        }
    }
}
