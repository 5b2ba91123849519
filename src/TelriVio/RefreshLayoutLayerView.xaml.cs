/*
 * Hosts the refresh overlay and keeps its view model's owner in step with the OwnerControl
 * dependency property. The view model is created in the constructor and set on LayoutRoot rather
 * than on the control itself. Later changes to OwnerControl are forwarded to it by the property
 * callback, and Dispose disposes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TelriVio;
using BoardUtilities;

namespace TelriVio
{
    /// <summary>
    /// Class for RefreshLayoutLayerView
    /// </summary>
    public partial class RefreshLayoutLayerView : UserControl, IDisposable
    {
        #region constants
        /// <summary>
        /// The default value is null, and every change runs OnOwnerChanged.
        /// </summary>
        public static readonly DependencyProperty OwnerControlProperty =
                DependencyProperty.Register("OwnerControl", typeof(IBoardToolboxControlWithLayout),
                typeof(RefreshLayoutLayerView),
                new PropertyMetadata(null, OnOwnerChanged));
        #endregion

        #region properties

        public IBoardToolboxControlWithLayout OwnerControl
        {
            get { return (IBoardToolboxControlWithLayout)GetValue(OwnerControlProperty); }
            set { SetValue(OwnerControlProperty, value); }
        }
        private RefreshLayoutLayerViewModel ViewModel { get { return LayoutRoot.DataContext as RefreshLayoutLayerViewModel; } }
        #endregion

        #region dependendcy

        private static void OnOwnerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var me = sender as RefreshLayoutLayerView;
            if (me == null)
                return;

            var vm = me.ViewModel;
            if (vm != null)
                vm.OwnerControl = e.NewValue as IBoardToolboxControlWithLayout;
        }

        #endregion

        #region ctor
        public RefreshLayoutLayerView()
        {
            InitializeComponent();

            // Copies whatever OwnerControl holds at this moment, because a value set before this
            // line would reach the callback while ViewModel is still null and be dropped there.
            LayoutRoot.DataContext = new RefreshLayoutLayerViewModel { OwnerControl = OwnerControl };
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            var obj = LayoutRoot.DataContext as IDisposable;
            if (obj != null)
                obj.Dispose();
        }
        #endregion
    }
}
