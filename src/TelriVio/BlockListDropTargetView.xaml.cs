/*
 * Code-behind for a drop-target list view: its text box commits its text on Enter and clears it on
 * Escape, and reports drag enter and leave to an enclosing LayoutDropSensitiveArea. During a drag
 * over the items control, it scrolls the nearest ScrollViewer ancestor when the pointer comes near
 * either vertical edge.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BoardBaseClasses;

namespace TelriVio
{
    /// <summary>
    /// Class for BlockListDropTargetView
    /// </summary>
    public partial class BlockListDropTargetView : UserControl, IDisposable
    {
        #region ctor
        public BlockListDropTargetView()
        {
            InitializeComponent();
        }
        #endregion


        void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // if enter key was pressed
            if (e.Key == Key.Return)
            {
                // Pushes the typed text to the bound source first, so the source already holds it
                // when FreezeNewAlgorithm runs.
                var bindingExpression = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);
                bindingExpression.UpdateSource();

                var vm = DataContext as BlocksDropTargetViewModel;
                // to generate the new algorithm we have to freeze it
                if (vm != null)
                    vm.FreezeNewAlgorithm();
            }
            // else if escape was pressed we will reset the text
            else if (e.Key == Key.Escape)
                ((TextBox)sender).Text = string.Empty;
        }

        /// <summary>
        /// to find the ancestor of a current control
        /// </summary>
        /// <param name="ancestorType"></param>
        /// <param name="visual"></param>
        /// <returns></returns>
        private FrameworkElement FindAncestor(Type ancestorType, Visual visual)
        {
            // Checks the given visual itself first, then each parent in turn; reaching the root of
            // the tree returns null.
            while (visual != null && !ancestorType.IsInstanceOfType(visual))
            {
                visual = (Visual)VisualTreeHelper.GetParent(visual);
            }

            return visual as FrameworkElement;
        }

        private void itemsCtrl_DragOver(object sender, DragEventArgs e)
        {
            var theElement = sender as ItemsControl;
            var targetPosition = e.GetPosition(theElement);

            var parent = this.FindAncestor(typeof(ScrollViewer), theElement);

            if (parent is ScrollViewer == false)
                return;

            // Y is measured relative to the items control. Example: with ActualHeight 400 and Y
            // 370 the distance is 30, within 50, so the viewer scrolls to offset 375; at Y 20 the
            // next check scrolls to 15 instead. If both checks match, the later call wins.
            if (Math.Abs(targetPosition.Y - theElement.ActualHeight) <= 50)
                ((ScrollViewer)parent).ScrollToVerticalOffset(targetPosition.Y + 5);

            if (targetPosition.Y <= 50)
                ((ScrollViewer)parent).ScrollToVerticalOffset(targetPosition.Y - 5);
        }

        private void TextBox_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Handling the preview event keeps later handlers that skip handled events from
            // changing the Move effect.
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (DataContext != null && DataContext is IDisposable)
                (DataContext as IDisposable).Dispose();

            DataContext = null;
        }

        #endregion

        private void TextBox_PreviewDragLeave(object sender, DragEventArgs e)
        {
            SetDradToParent(false);
        }

        private void TextBox_PreviewDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
            SetDradToParent(true);
        }

        /// <summary>
        /// Acts only when the logical parent is a LayoutDropSensitiveArea; drag enter sets its
        /// IsDragOver and drag leave clears it.
        /// </summary>
        private void SetDradToParent(bool isInDrag)
        {
            if (Parent != null && Parent is LayoutDropSensitiveArea)
                (Parent as LayoutDropSensitiveArea).IsDragOver = isInDrag;
        }
    }
}
