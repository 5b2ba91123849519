/*
 * Column-axis version of the entity drop target: adding, deleting and listing entities work on the
 * layout's column side, and DisplayMode reads and writes the column code and description setting.
 * Adding and deleting do nothing without a layout, and DisplayMode then reads as Code and ignores
 * writes.
 */
using System.Windows;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using System.Linq;

namespace TelriVio
{
    public class ByColDropTargetViewModel : EntitiesDropTargetViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ByColDropTargetViewModel"/> class.
        /// </summary>
        public ByColDropTargetViewModel()
        {
        }

        protected override void AddEntity(int entityIdx)
        {
            var layout = GetLayout();
            if (layout != null)
            {
                // The data dictionary of the layout's database is passed in with the entity index.
                LayoutUtilities.AddEntityByCol(entityIdx, layout, BoardContext.Current.GetDataDictionary(layout.DatabaseName));
            }
        }

        protected override void DeleteEntity(int entityIdx)
        {
            var layout = GetLayout();
            if (layout != null)
            {
                // Deletion refreshes at once; AddEntity here does not call Refresh.
                layout.RemoveEntityByCol(entityIdx);
                Refresh();
            }
        }

        protected override System.Collections.ObjectModel.ReadOnlyCollection<IEntity> GetLayoutEntities()
        {
            // Reads OwnerControl's layout directly instead of GetLayout, so OwnerControl must be
            // set.
            return LayoutUtilities.GetColEntities(OwnerControl.Layout.CoreLayout).Cast<IEntity>().ToList().AsReadOnly();
        }

        public override CodeDesc DisplayMode
        {
            get
            {
                var layout = GetLayout();
                return layout != null ? layout.ColShowCodeDesc : CodeDesc.Code;
            }
            set
            {
                var layout = GetLayout();
                if (layout != null)
                {
                    layout.ColShowCodeDesc = value;
                }
            }
        }
    }
}
