/*
 * Container overlay with no state of its own. Disposing it disposes its three layout drop areas
 * and then its refresh layer view, in that order.
 */
using System;
using System.Windows.Controls;

namespace TelriVio
{
    /// <summary>
    /// Class for ChartDropOverlay
    /// </summary>
    public partial class ChartDropOverlay : UserControl, IDisposable
    {
        #region ctor

        public ChartDropOverlay()
        {
            InitializeComponent();
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            rowLayoutDropArea.Dispose();
            columnsLayoutDropArea.Dispose();
            blocksLayoutDropArea.Dispose();
            this.refreshLayoutLayerView.Dispose();
        }
        #endregion
    }
}
