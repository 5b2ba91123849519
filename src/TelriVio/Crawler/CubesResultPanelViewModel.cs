/*
 * Result panel for cubes: it keeps only the cube results of a search and wires the open and clear
 * commands to a database-manager helper, both shown under the shared read-and-write visibility
 * rule. The helper is created for CurrentDatabase and replaced when that value changes, so
 * commands and saves act on the database currently selected for the panel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.CommandWpf;

namespace TelriVio.Crawler
{
    public class CubesResultPanelViewModel : AbstractCrawlerDbManagerPanelViewModel
    {
        public override string Name
        {
            get { return Localize.Me("Cubes"); }
        }

        public override string Image
        {
            get { return "/BoardSharedStructures;component/BoardSilverlightSharedStructures/DragDropLayout/Images/Cubes.png"; }
        }

        protected override void ProcessResults(List<ICrawlerResult> results)
        {
            // A mixed list of cube and entity results keeps only the cubes.
            var cubes = results.OfType<CrawlerCubeResult>().ToList();
            Items = cubes;
        }

        private DBManagerHelper _dbManagerHelper;
        private DBManagerHelper dbManagerHelper
        {
            // The helper is bound to the CurrentDatabase value when it is created, and it is reused
            // until CurrentDatabase changes.
            get
            {
                if (_dbManagerHelper == null || _dbManagerHelper.CurrentDatabase != CurrentDatabase)
                    _dbManagerHelper = new DBManagerHelper(CurrentDatabase);
                return _dbManagerHelper;
            }
        }

        public CubesResultPanelViewModel()
        {
            OpenInDBManagerCommand = new RelayCommand<ICrawlerResult>(OpenCubeInDBManager);
            DBManagerClearCommand = new RelayCommand<ICrawlerResult>(DBManagerClear);
        }

        public override Visibility OpenInDBManagerVisibility
        {
            get { return DBManagerAdminVisibility; }
        }

        public override Visibility DBManagerClearVisibility
        {
            get { return DBManagerAdminVisibility; }
        }

        private void OpenCubeInDBManager(ICrawlerResult result)
        {
            // The command expects a cube result; any other result type makes the cast throw.
            dbManagerHelper.OpenCubeInDBManager(((CrawlerCubeResult)result).CubeIdx);
        }

        private void DBManagerClear(ICrawlerResult result)
        {
            var cubeIdx = ((CrawlerCubeResult)result).CubeIdx;
            dbManagerHelper.DBManagerClearCube(cubeIdx);
        }

        public event SimpleEvent WindowsUpdated;

        /// <summary>
        /// Looked up from the context on every read, keyed by CurrentDatabase.
        /// </summary>
        public DataDictionary DataDictionary { get { return BoardContext.Current.GetDataDictionary(CurrentDatabase); } }

        public void SaveCube(Cube cube, CubeVersionsCreationMode versionsCreationMode, OperationCallback onAfterUpdate)
        {
            // Delegates to the helper bound to CurrentDatabase, passing the version mode and
            // callback through.
            dbManagerHelper.SaveCube(cube, versionsCreationMode, onAfterUpdate);
        }

        public void AddCube(Cube tempCube, CubeVersionsCreationMode cubeVersionsCreationMode, OperationCallback onAfterUpdate)
        {
        }
    }
}
