/*
 * Row-axis counterpart of the column drop target: entities are added to, removed from and listed
 * from the layout's row side, and DisplayMode maps to the row code and description setting. The
 * totals option is always shown and bound to the layout's DownTotal flag. Refresh also
 * re-announces ShowTotals so the view picks up the flag from a newly loaded layout.
 */
using System.Collections.ObjectModel;
using System.Windows;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using System.Linq;

namespace TelriVio
{
    public class ByRowDropTargetViewModel : EntitiesDropTargetViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ByRowDropTargetViewModel"/> class.
        /// </summary>
        public ByRowDropTargetViewModel()
        {
        }

        protected override void AddEntity(int entityIdx)
        {
            var layout = GetLayout();
            if (layout != null)
            {
                LayoutUtilities.AddEntityByRow(entityIdx, layout, BoardContext.Current.GetDataDictionary(layout.DatabaseName));
            }
        }

        protected override void DeleteEntity(int entityIdx)
        {
            var layout = GetLayout();
            if (layout != null)
            {
                layout.RemoveEntityByRow(entityIdx);
                Refresh();
            }
        }

        protected override ReadOnlyCollection<IEntity> GetLayoutEntities()
        {
            // With no entity collection on the core layout, an empty read-only list is returned
            // instead of calling GetRowEntities.
            if (OwnerControl.Layout.CoreLayout.Entities == null)
                return new ReadOnlyCollection<IEntity>(new ObservableCollection<IEntity>());
            var entities = LayoutUtilities.GetRowEntities(OwnerControl.Layout.CoreLayout);
            return new ReadOnlyCollection<IEntity>(entities.Cast<IEntity>().ToList());
        }

        /// <summary>
        /// Gets the totals visibility.
        /// </summary>
        /// <value>The totals visibility.</value>
        public override Visibility TotalsVisibility
        {
            get
            {
                // Totals are offered on the row axis whatever the layout holds.
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show totals].
        /// </summary>
        /// <value><c>true</c> if [show totals]; otherwise, <c>false</c>.</value>
        public override bool ShowTotals
        {
            get
            {
                var layout = GetLayout();
                // Reads false when no layout is loaded; a value set without a layout is ignored.
                return layout != null && layout.DownTotal;
            }
            set
            {
                var layout = GetLayout();
                if (layout != null)
                {
                    layout.DownTotal = value;
                }
            }
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            // ShowTotals is computed from the layout, so it needs an explicit notification after a
            // refresh.
            RaisePropertyChanged("ShowTotals");
        }

        public override CodeDesc DisplayMode
        {
            get
            {
                var layout = GetLayout();
                // Falls back to Code when there is no layout; writes without a layout are ignored.
                return layout != null ? layout.RowShowCodeDesc : CodeDesc.Code;
            }
            set
            {
                var layout = GetLayout();
                if (layout != null)
                {
                    layout.RowShowCodeDesc = value;
                }
            }
        }
    }
}
