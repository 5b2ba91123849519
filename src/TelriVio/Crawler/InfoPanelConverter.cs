/*
 * Value converter that turns a selected crawler result into its info panel view, with a matching
 * view model as DataContext. Screen results get the screen panel, and cube and entity results
 * share the default panel with their own view models. Member results get the member panel, and any
 * other value, including null, gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BoardSharedStructures;

namespace TelriVio.Crawler
{
    public class InfoPanelConverter : BaseConverter<InfoPanelConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CrawlerScreenResult)
            {
                var crawlerScreenResult = (CrawlerScreenResult)value;
                return new CrawlerScreenInfoPanelView { DataContext = new CrawlerScreenInfoPanelViewModel(crawlerScreenResult) };
            }

            if (value is CrawlerCubeResult)
            {
                var crawlerCubeResult = (CrawlerCubeResult)value;
                return new CrawlerDefaultInfoPanelView { DataContext = new CrawlerCubeInfoPanelViewModel(crawlerCubeResult) };
            }

            if (value is CrawlerEntityResult)
            {
                var crawlerEntityResult = (CrawlerEntityResult)value;
                return new CrawlerDefaultInfoPanelView
                {
                    DataContext = new CrawlerEntityInfoPanelViewModel(crawlerEntityResult.DBName, crawlerEntityResult.EntityIdx)
                };
            }

            if (value is CrawlerMemberResult)
            {
                var crawlerMemberResult = (CrawlerMemberResult)value;
                return new CrawlerMemberInfoPanelView { DataContext = new CrawlerMemberInfoPanelViewModel(crawlerMemberResult) };
            }
            return null;
        }

        /// <summary>
        /// The converter is one-way only; converting back always throws NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
