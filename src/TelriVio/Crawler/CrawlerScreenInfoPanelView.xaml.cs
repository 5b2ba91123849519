/*
 * Code-behind that tells the DataContext view model, once, that the panel has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelriVio.Crawler
{
    /// <summary>
    /// Interaction logic for CrawlerScreenInfoPanelView.xaml
    /// </summary>
    public partial class CrawlerScreenInfoPanelView : UserControl
    {
        public CrawlerScreenInfoPanelViewModel ViewModel { get { return (CrawlerScreenInfoPanelViewModel)DataContext; } }

        public CrawlerScreenInfoPanelView()
        {
            Loaded += CrawlerScreenInfoPanelView_Loaded;
            InitializeComponent();
        }

        void CrawlerScreenInfoPanelView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooking first means the view model is notified only on the first load, not each
            // time the control is loaded again.
            Loaded -= CrawlerScreenInfoPanelView_Loaded;
            ViewModel.ViewLoaded();
        }
    }
}
