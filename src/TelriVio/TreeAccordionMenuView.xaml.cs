namespace TelriVio
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;
    using BoardBaseClasses;
    using GalaSoft.MvvmLight.Messaging;
    using Telerik.Windows;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Interaction logic for TreeAccordionMenuView.xaml
    /// </summary>
    public partial class TreeAccordionMenuView : IDisposable
    {
        public TreeAccordionMenuView()
        {
            this.InitializeComponent();

            // RadPanelBar is watched for ItemsSource changes through its property descriptor. The
            // descriptor holds this handler until Dispose removes it.
            TypeDescriptor.GetProperties(this.menu)["ItemsSource"].AddValueChanged(this.menu, this.RadOutlookBar_ItemsSourceChanged);

            // Any SetFocusToSlidingPanelMenu message moves keyboard focus to the menu. Dispose
            // removes this registration.
            Messenger.Default.Register<SetFocusToSlidingPanelMenu>(this, m => this.menu.Focus());
        }

        /// <summary>
        /// Handles the ItemsSourceChanged event of RadOutlookBar control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void RadOutlookBar_ItemsSourceChanged(object sender, System.EventArgs e)
        {
            // Only the first item is expanded, and again on each new source. An empty source
            // leaves everything collapsed.
            var mainMenu = this.menu.ItemsSource.OfType<TreeAccordionMenuItemViewModel>().FirstOrDefault();

            if (mainMenu != null)
            {
                mainMenu.IsExpanded = true;
            }
        }

        /// <summary>
        /// Scrolls the menu by the wheel delta and marks the event as handled.
        /// </summary>
        private void menu_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Delta is positive when the wheel rolls away from the user, so subtracting it scrolls
            // up. One notch of 120 moves the offset by 120 units. Marking the event handled keeps
            // the panel bar from scrolling a second time.
            this.menu.ScrollViewer.ScrollToVerticalOffset(this.menu.ScrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// Handles to disable right button for popup menu
        /// </summary>
        private void menu_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Outside design mode the release is marked handled, so the popup menu does not open.
            // In design mode the release passes through.
            e.Handled = ! BoardContext.Current.IsDesignMode;
        }

        /// <summary>
        /// Handles the DragEnded event of the menu control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Windows.Controls.RadTreeViewDragEndedEventArgs"/> instance containing the event data.</param>
        private void menu_DragEnded(object sender, RadTreeViewDragEndedEventArgs e)
        {
            // Returns keyboard focus to the menu once a drag ends.
            this.menu.Focus();
        }

        /// <summary>
        /// Handles the KeyUp event of the TextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs" /> instance containing the event data.</param>
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Return adds a folder with the typed name. Escape only clears the box, so the focus
            // loss that follows finds no text and adds nothing.
            if (e.Key == Key.Return)
            {
                this.tryToAdd(sender);
            }
            else if (e.Key == Key.Escape)
            {
                ((TextBox)sender).Text = string.Empty;
            }
        }

        /// <summary>
        /// Handles the LostFocus event of the TextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void TextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Tries to add.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void tryToAdd(object sender)
        {
            // Empty text is ignored. The box is always cleared, so the LostKeyboardFocus call that
            // follows a Return finds no text and does not add the same name twice.
            if (!string.IsNullOrEmpty(((TextBox)sender).Text))
            {
                // If the DataContext is not a TreeAccordionMenuViewModel, the typed text is
                // discarded without adding anything.
                var model = this.DataContext as TreeAccordionMenuViewModel;
                if (model != null)
                {
                    model.AddContainerCommand.Execute(((TextBox)sender).Text);
                }
            }

            ((TextBox)sender).Text = "";
        }

        /// <summary>
        /// Handles the LostKeyboardFocus event of the TextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyboardFocusChangedEventArgs"/> instance containing the event data.</param>
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Leaving the box commits the typed name, the same as pressing Return.
            this.tryToAdd(sender);
        }

        /// <summary>
        /// Unregisters from the messenger and detaches the items source change handler.
        /// </summary>
        public void Dispose()
        {
            // Both subscriptions made in the constructor must be undone here. Otherwise the
            // messenger and the descriptor keep this view reachable.
            Messenger.Default.Unregister<SetFocusToSlidingPanelMenu>(this);
            TypeDescriptor.GetProperties(this.menu)["ItemsSource"].RemoveValueChanged(this.menu, this.RadOutlookBar_ItemsSourceChanged);
        }
    }
}
