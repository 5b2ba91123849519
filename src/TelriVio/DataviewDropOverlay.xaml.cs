/*
 * Code-behind for a drop overlay whose Dispose passes disposal on to its three layout drop areas
 * and its refresh layer view, in that order.
 */
using System;
using System.Windows.Controls;

namespace TelriVio
{
    public partial class DataviewDropOverlay : IDisposable
    {
        public DataviewDropOverlay()
        {
            InitializeComponent();
        }

        #region IDisposable Members

        public void Dispose()
        {
            rowLayoutDropArea.Dispose();
            columnsLayoutDropArea.Dispose();
            blocksLayoutDropArea.Dispose();
            refreshLayoutLayerView.Dispose();
        }

        #endregion
    }
}
