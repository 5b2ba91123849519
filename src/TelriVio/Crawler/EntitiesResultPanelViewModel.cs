/*
 * Result panel for entities: it keeps only entity results and offers a clear command that asks a
 * database-manager helper to clear the chosen entity, shown under the shared read-and-write rule.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using BoardSilverlightSharedStructures;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.CommandWpf;

namespace TelriVio.Crawler
{
    public class EntitiesResultPanelViewModel : AbstractCrawlerDbManagerPanelViewModel
    {
        public EntitiesResultPanelViewModel()
        {
            DBManagerClearCommand = new RelayCommand<ICrawlerResult>(DBManagerClear);
        }

        public override string Name
        {
            get { return Localize.Me("Entities"); }
        }

        public override string Image
        {
            get { return "/BoardSharedStructures;component/BoardSilverlightSharedStructures/DragDropLayout/Images/Entities.png"; }
        }

        protected override void ProcessResults(List<ICrawlerResult> results)
        {
            // Results of other kinds are filtered out before being shown.
            var entities = results.OfType<CrawlerEntityResult>().ToList();
            Items = entities;
        }

        public override Visibility DBManagerClearVisibility { get { return DBManagerAdminVisibility; } }

        private void DBManagerClear(ICrawlerResult result)
        {
            var entityIdx = ((CrawlerEntityResult)result).EntityIdx;

            // Unlike the cubes panel, a new helper is made for each clear, bound to the database
            // current at that moment.
            var dbManagerHelper = new DBManagerHelper(CurrentDatabase);
            dbManagerHelper.DBManagerClearEntity(entityIdx);
        }
    }
}
