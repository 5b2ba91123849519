/*
 * Drop target base implementing ILayoutDropTargetViewModel. The drag-drop host calls CanDropItem,
 * which is cached until ResetDroppability. It then calls ContentDropped, which rechecks CanDrop,
 * refuses self-drops the subclass disallows, creates the owner's layout if needed, calls Drop and
 * then Refresh. Dragging out runs from ItemMouseDownCommand to the subclass's
 * StartDrag(FrameworkElement), which builds an item and calls the protected StartDrag here to run
 * the drag. A change of owner triggers Refresh.
 */
using System;
using System.Windows;
using System.Windows.Input;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using BoardUtilities;

namespace TelriVio
{
    public abstract class LayoutDropTargetViewModelBase : LayoutDropPartViewModelBase, ILayoutDropTargetViewModel
    {
        // command used for dragging items from layout toolbox area to the layout
        private RelayCommand<FrameworkElement> _itemMouseDownCommand;

        /// <summary>
        /// Guid.Empty when no owner is set.
        /// </summary>
        public Guid OwnerId
        {
            get
            {
                if (OwnerControl == null)
                {
                    return Guid.Empty;
                }

                return OwnerControl.ID;
            }
        }

        public RelayCommand<FrameworkElement> ItemMouseDownCommand
        {
            get
            {
                if (_itemMouseDownCommand == null)
                {
                    _itemMouseDownCommand = new RelayCommand<FrameworkElement>(e => { StartDrag(e); });
                }
                return _itemMouseDownCommand;
            }
        }

        #region abstract members

        public abstract void Refresh();

        protected abstract bool CanDrop(ReportConfiguratorItem droppedItem);

        protected abstract bool CanDropToSelf { get; }

        protected abstract void Drop(ReportConfiguratorItem droppedItem, int position, bool isSelf);

        protected abstract void StartDrag(FrameworkElement e);

        #endregion

        #region interface implementation

        /// <summary>
        /// Null means not yet evaluated for the current drag.
        /// </summary>
        private bool? CanDropObject { get; set; }

        /// <summary>
        /// The first call decides, and later calls return the same answer even for a different
        /// item. ResetDroppability must be called before each new drag, or a stale result is
        /// reused.
        /// </summary>
        public bool CanDropItem(ReportConfiguratorItem droppedItem)
        {
            if (CanDropObject == null)
            {
                CanDropObject = CanDrop(droppedItem);
            }

            return CanDropObject.Value;
        }

        public void ResetDroppability()
        {
            CanDropObject = null;
        }

        public bool ContentDropped(ReportConfiguratorItem droppedItem, int position)
        {
            // True when this same target started the drag.
            var isSelf = droppedItem.DragSource == MyId;

            // Calls CanDrop directly, ignoring the cached value.
            if (!CanDrop(droppedItem))
            {
                return false;
            }

            if (isSelf && !CanDropToSelf)
            {
                return false;
            }

            // OwnerControl is dereferenced without a check, so an owner must be set before content
            // is dropped.
            if (OwnerControl.Layout == null)
            {
                OwnerControl.CreateLayout();
            }

            Drop(droppedItem, position, isSelf);

            // Rebuilds the view model after the subclass has changed the layout.
            Refresh();

            return true;
        }

        protected override void OnOwnerChanged()
        {
            Refresh();
        }

        #endregion

        #region private methods

        public void LayoutEdited()
        {
            // Addressed by the owner's ID, then passes the layout's blocks with false. Owner and
            // layout must both be non-null.
            Messenger.Default.Send(new LayoutNeedsRefreshingMessage(OwnerControl.ID));
            LayoutUtilities.DisableDataEntryIfNeeded(OwnerControl.Layout.CoreLayout.Blocks.Values, false);
        }

        protected void StartDrag(ReportConfiguratorItem draggedItem, FrameworkElement sourceControl, Guid sourceId)
        {
            // Listeners are told the drag has started before the drag loop begins.
            Messenger.Default.Send(new LayoutDragStartedMessage(draggedItem));
            QueryContinueDragEventHandler handler = null;
            // Declared null first so the delegate can refer to itself and detach when the drag
            // ends.
            handler = delegate(object s, QueryContinueDragEventArgs e)
            {
                // stop dragging if Leftbutton is up
                if (e.Action != DragAction.Continue || e.EscapePressed ||
                    ((e.KeyStates & DragDropKeyStates.LeftMouseButton) != DragDropKeyStates.LeftMouseButton))
                {
                    // Runs when the drag is dropped or cancelled, Escape is pressed, or the left
                    // button is released; it detaches and sends the completed message.
                    RemoveQueryContinueHandler(sourceControl, handler);
                    Messenger.Default.Send(new LayoutDragCompletedMessage());
                }
            };

            AddQueryContinueHandler(sourceControl, handler);
            // Without Ctrl the effect is Move and IsDragMove is set to true. Either Ctrl
            // key gives Copy and sets IsDragMove to false.
            var effect = DragDropEffects.Move;
            draggedItem.IsDragMove = true;
            if ((Keyboard.GetKeyStates(Key.LeftCtrl) == KeyStates.Down) ||
                (Keyboard.GetKeyStates(Key.RightCtrl) == KeyStates.Down))
            {
                effect = DragDropEffects.Copy;
                draggedItem.IsDragMove = false;
            }
            // Receivers compare this with their own MyId to detect self-drops and moves out of
            // this target.
            draggedItem.DragSource = MyId;
            // DragDrop.DoDragDrop blocks until the drag ends; the item travels wrapped in a
            // ReportConfiguratorDDContainer.
            DoDragDrop(sourceControl, new ReportConfiguratorDDContainer(draggedItem), effect);
        }

        private void AddQueryContinueHandler(UIElement target, QueryContinueDragEventHandler handler)
        {
            target.QueryContinueDrag += handler;
        }

        private void RemoveQueryContinueHandler(UIElement target, QueryContinueDragEventHandler handler)
        {
            target.QueryContinueDrag -= handler;
        }

        private void DoDragDrop(DependencyObject source, Object data, DragDropEffects effect)
        {
            DragDrop.DoDragDrop(source, data, effect);
        }

        #endregion
    }
}
