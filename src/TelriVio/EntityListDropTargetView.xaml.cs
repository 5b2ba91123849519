/*
 * Drop-target view for an entity list whose only logic is disposal: a disposable DataContext is
 * disposed and the DataContext is then cleared, just as in the block list view.
 */
using System;
using System.Windows.Controls;

namespace TelriVio
{
    /// <summary>
    /// Class for EntityListDropTargetView
    /// </summary>
    public partial class EntityListDropTargetView : UserControl, IDisposable
    {
        #region ctor
        public EntityListDropTargetView()
        {
            InitializeComponent();
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (DataContext != null && DataContext is IDisposable)
                (DataContext as IDisposable).Dispose();

            DataContext = null;
        }
        #endregion
    }
}
