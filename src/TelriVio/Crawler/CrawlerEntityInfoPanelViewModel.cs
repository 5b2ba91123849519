/*
 * Info panel model for an entity result that lists the cubes related to that entity in the given
 * database as draggable cube items, each carrying the cube's extended name and index. Each read of
 * Items rebuilds the list from the data dictionary. A missing dictionary or entity gives an empty
 * list. The model serves entity results directly and also supplies the cube list of the member
 * panel.
 */
using System.Collections.Generic;
using System.Windows.Media;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;

namespace TelriVio.Crawler
{
    public class CrawlerEntityInfoPanelViewModel : CrawlerDefaultViewModel
    {
        private readonly int _entityIdx;
        private readonly string _dbName;

        /// <summary>
        /// Only the database name and entity index are kept; the entity is looked up each time
        /// Items is read.
        /// </summary>
        public CrawlerEntityInfoPanelViewModel(string dbName, int entityIdx)
        {
            _entityIdx = entityIdx;
            _dbName = dbName;
        }

        public override List<ReportConfiguratorItem> Items
        {
            get
            {
                var items = new List<ReportConfiguratorItem>();
                var dataDictionary = GetDataDictionary(_dbName);
                if (dataDictionary != null)
                {
                    var entity = dataDictionary.GetEntityFromIdx(_entityIdx);
                    if (entity != null)
                    {
                        var list = items;
                        foreach (var cube in entity.GetRelatedCubes(dataDictionary))
                        {
                            list.Add(new CubeReportConfiguratorItem { DbName = _dbName, Name = cube.Extended, Idx = cube.Idx });
                        }
                    }
                }
                return items;
            }
        }

        /// <summary>
        /// A new brush instance is returned on each read, as for the background.
        /// </summary>
        public override Brush ItemBorderBrush
        {
            get { return new SolidColorBrush(Color.FromArgb(255, 148, 173, 203)); }
        }

        public override Brush ItemBackground
        {
            get { return new SolidColorBrush(Color.FromArgb(255, 227, 235, 244)); }
        }

        public override string ItemImagePath
        {
            get { return "/BoardSharedStructures;component/BoardSilverlightSharedStructures/DragDropLayout/Images/cube_16.png"; }
        }
    }
}
