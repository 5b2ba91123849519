/*
 * Result panel for screen matches. Each results message keeps at most the first 100
 * CrawlerScreenResult entries, grouped and sorted by CpsxName through a CollectionViewSource, and
 * the resulting view is published as Items. Only the go-to-screen button is shown, and it opens
 * the chosen screen through AutomaticProcedureGenerator.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.CommandWpf;
using Procedures.Action;

namespace TelriVio.Crawler
{
    public class ScreensResultPanelViewModel : AbstractCrawlerResultPanelViewModel
    {
        private const int RESULTS_COUNT = 100;

        public override string Name
        {
            get { return "Screens".Me(); }
        }

        public override string Image
        {
            get { return "/BoardSharedStructures;component/BoardSilverlightSharedStructures/Crawler/Images/OpenScreen.png"; }
        }

        public override Visibility GoToScreenVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public ScreensResultPanelViewModel()
        {
            GoToScreenCommand = new RelayCommand<ICrawlerResult>(GoToScreen);
        }

        /// <summary>
        /// Results that are not screen results are ignored.
        /// </summary>
        private void GoToScreen(ICrawlerResult obj)
        {
            var result = obj as CrawlerScreenResult;
            if (result == null)
            {
                return;
            }
            AutomaticProcedureGenerator.ExecuteGotoScreen(result.ScreenID, result.DBName, result.CapsuleFullPath, true);
        }

        protected override void ProcessResults(List<ICrawlerResult> results)
        {
            CollectionViewSource view = new CollectionViewSource();
            view.GroupDescriptions.Add(new PropertyGroupDescription("CpsxName"));
            view.SortDescriptions.Add(new SortDescription("CpsxName", ListSortDirection.Ascending));

            // Non-screen results are filtered out before the cap, so the limit counts only screen
            // results. The sort applies to the capped set, e.g. from 150 screen results the first
            // 100 in arrival order are kept and then sorted.
            var data = results.OfType<CrawlerScreenResult>().Take(RESULTS_COUNT).ToList();
            view.Source = data;

            // Assigning Items raises its change notification, so the view rebinds to the new
            // grouped view.
            Items = view.View;
        }
    }
}
