/*
 * Code-behind for the cart tree view. It focuses the menu whenever a SetFocusToSlidingPanelCart
 * message arrives. It scrolls the menu's ScrollViewer by the wheel delta, swallows right-button-up
 * events, and marks drags that end with no target item as handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using ViewModelUtils;

namespace TelriVio
{
    public partial class CartView : UserControl
    {
        public CartView()
        {
            InitializeComponent();
            Messenger.Default.Register<SetFocusToSlidingPanelCart>(this, (SetFocusToSlidingPanelCart m) =>
            {
                menu.Focus();
            });
        }

        private void menu_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A wheel turn away from the user gives a positive Delta, so for example a Delta of
            // 120 moves the offset from 300 to 180 and scrolls up. Handling the event stops the
            // tree's own wheel scrolling.
            menu.ScrollViewer.ScrollToVerticalOffset(menu.ScrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void menu_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void menu_PreviewDragEnded(object sender, Telerik.Windows.Controls.RadTreeViewDragEndedEventArgs e)
        {
            if( e.TargetDropItem == null)
            {
                // A drag that ends with no target item is marked handled. Focus returns to the
                // menu in either case.
                e.Handled = true;
            }
            menu.Focus();
        }
    }
}
