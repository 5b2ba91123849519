/*
 * Info panel model for a cube search result that lists the cube's entities as draggable items.
 * Each read of Items rebuilds the list: it looks up the result's database dictionary, finds the
 * cube by index and adds one entity item per entity index, carrying the database, the entity's
 * description and its index. A missing dictionary or cube gives an empty list. The brushes and
 * image path give the entity styling shown by the default info panel view.
 */
using System.Collections.Generic;
using System.Windows.Media;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;

namespace TelriVio.Crawler
{
    public class CrawlerCubeInfoPanelViewModel : CrawlerDefaultViewModel
    {
        private readonly CrawlerCubeResult _result;

        public CrawlerCubeInfoPanelViewModel(CrawlerCubeResult result)
        {
            _result = result;
        }

        public override List<ReportConfiguratorItem> Items
        {
            get
            {
                // A fresh list is built on every read, so the view gets the dictionary's current
                // cube contents each time it binds.
                var items = new List<ReportConfiguratorItem>();
                var dataDictionary = GetDataDictionary(_result.DBName);
                if (dataDictionary != null)
                {
                    var cube = dataDictionary.GetCubeFromIdx(_result.CubeIdx);
                    if (cube != null)
                    {
                        var list = items;
                        foreach (var key in cube.GetCubeEntityIdxs())
                        {
                            list.Add(new EntityReportConfiguratorItem { DbName = _result.DBName, Name = dataDictionary.GetEntityFromIdx(key).Description, Idx = key });
                        }
                    }
                }
                return items;
            }
        }

        /// <summary>
        /// A new brush instance is returned on each read.
        /// </summary>
        public override Brush ItemBorderBrush
        {
            get { return new SolidColorBrush(Color.FromArgb(255, 255, 151, 88)); }
        }

        public override Brush ItemBackground
        {
            get { return new SolidColorBrush(Color.FromArgb(255, 255, 243, 178)); }
        }

        public override string ItemImagePath
        {
            get { return "/BoardSharedStructures;component/BoardSilverlightSharedStructures/DragDropLayout/Images/entity_16.png"; }
        }
    }
}
