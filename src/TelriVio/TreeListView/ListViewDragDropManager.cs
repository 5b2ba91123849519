using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using BoardSharedStructures.Grouping;

namespace TelriVio.TreeListView
{
    /// <summary>
    /// Moves rows of a TreeListView by following the mouse through preview events rather than
    /// system drag and drop. Pressing a drag handle arms a drag, moving past a small threshold
    /// starts it, and releasing drops the dragged row's data on the row under the cursor. Rows
    /// whose data is not ItemType are never drop targets.
    /// </summary>
    public class ListViewDragDropManager<ItemTypeContainer,ItemTypex,ItemPlaceHolder,ItemType> where ItemTypeContainer:Group<ItemTypex>,IItem where ItemTypex : class,IItem where ItemPlaceHolder:ItemTypex where ItemType : class
    {
        #region Private Fields

        bool canInitiateDrag;
        DragAdorner _dragAdorner;
        double _dragAdornerOpacity;
        int _indexToSelect;
        bool _isDragInProgress;
        ItemType _ItemUnderDragCursor;
        TreeListView _listView;
        Point _ptMouseDown;
        bool _showDragAdorner;
        bool _enableMouseMove;
        AdornerLayer _adornerLayer;
        ListViewItem _itemToDrag;

        #endregion // Private Fields
        public bool IsEnabled { get; set; } = true;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of ListViewDragManager.
        /// </summary>
        public ListViewDragDropManager()
        {
            this.canInitiateDrag = false;
            this._dragAdornerOpacity = 0.7;
            // -1 means no row is armed for dragging. CanStartDragOperation refuses to start while
            // it holds.
            this._indexToSelect = -1;
            this._showDragAdorner = true;
        }

        /// <summary>
        /// Initializes a new instance of ListViewDragManager.
        /// </summary>
        /// <param name="listView">The ListView whose dragging is to be managed.</param>
        public ListViewDragDropManager(TreeListView listView): this()
        {
            this.ListView = listView;
        }

        /// <summary>
        /// Initializes a new instance of ListViewDragManager.
        /// </summary>
        /// <param name="listView">The ListView whose dragging is to be managed.</param>
        /// <param name="dragAdornerOpacity">The opacity of the drag adorner.</param>
        public ListViewDragDropManager(TreeListView listView, double dragAdornerOpacity)
            : this(listView)
        {
            this.DragAdornerOpacity = dragAdornerOpacity;
        }

        /// <summary>
        /// Initializes a new instance of ListViewDragManager.
        /// </summary>
        /// <param name="listView">The ListView whose dragging is to be managed.</param>
        /// <param name="showDragAdorner">Whether or not to show the drag adorner while dragging items.</param>
        public ListViewDragDropManager(TreeListView listView, bool showDragAdorner)
            : this(listView)
        {
            this.ShowDragAdorner = showDragAdorner;
        }

        #endregion // Constructors

        #region Public Properties

        #region DragAdornerOpacity

        /// <summary>
        /// Gets/sets the opacity of the drag adorner.  This property has no 
        /// effect if ShowDragAdorner is false.  The default value is 0.7
        /// </summary>
        public double DragAdornerOpacity
        {
            get { return this._dragAdornerOpacity; }
            set
            {
                if (this.IsDragInProgress)
                    throw new InvalidOperationException(BoardUtilities.Globalization.Localize.Me("Cannot set the DragAdornerOpacity property during a drag operation."));

                // Both ends are allowed. At 0 no adorner is created at all (see
                // ShowDragAdornerResolved).
                if (value < 0.0 || value > 1.0)
                    throw new ArgumentOutOfRangeException(BoardUtilities.Globalization.Localize.Me("DragAdornerOpacity"), value, "Must be between 0 and 1.");

                this._dragAdornerOpacity = value;
            }
        }

        #endregion // DragAdornerOpacity

        #region IsDragInProgress

        /// <summary>
        /// Returns true if a drag-drop operation is in progress.
        /// </summary>
        public bool IsDragInProgress
        {
            get { return this._isDragInProgress; }
            private set { this._isDragInProgress = value; }
        }

        #endregion // IsDragInProgress

        #region ListView

        /// <summary>
        /// Gets/sets the ListView whose dragging is managed.  This property 
        /// can be set to null, to prevent drag management from occuring.  If 
        /// the ListView's AllowDrop property is false, it will be set to true.
        /// </summary>
        public TreeListView ListView
        {
            get { return this._listView; }
            set
            {
                if (this.IsDragInProgress)
                    throw new InvalidOperationException(BoardUtilities.Globalization.Localize.Me("Cannot set the ListView property during a drag operation."));

                // Unhook the old view first so it stops driving this manager after the switch.
                if (this._listView != null)
                {
                    this._listView.PreviewMouseLeftButtonDown -= this.listView_PreviewMouseLeftButtonDown;
                    this._listView.PreviewMouseMove -= this.listView_PreviewMouseMove;
                }

                this._listView = value;

                if (this._listView != null)
                {
                    // Forced on for any view assigned here.
                    if (!this._listView.AllowDrop)
                        this._listView.AllowDrop = true;

                    this._listView.PreviewMouseLeftButtonDown += this.listView_PreviewMouseLeftButtonDown;
                    this._listView.PreviewMouseMove += this.listView_PreviewMouseMove;
                }
            }
        }

        #endregion // ListView

        #region ShowDragAdorner

        /// <summary>
        /// Gets/sets whether a visual representation of the ListViewItem being dragged is displayed while the drag operation is in progress.  The default value is true.
        /// </summary>
        public bool ShowDragAdorner
        {
            get { return this._showDragAdorner; }
            set
            {
                if (this.IsDragInProgress)
                    throw new InvalidOperationException(BoardUtilities.Globalization.Localize.Me("Cannot set the ShowDragAdorner property during a drag operation."));

                this._showDragAdorner = value;
            }
        }

        #endregion // ShowDragAdorner
        #endregion // Public Properties

        #region Private Properties

        #region IsMouseOverDragAndDropControl
        bool IsMouseOverDragAndDropControl
        {
            get
            {
                VisualHitTest hitObj = new VisualHitTest();
                return hitObj.FindHitTestControl<ListBox, DragAndDropControl>(ListView) == null ? false : true;
            }
        }
        #endregion // IsMouseOverDragAndDropControl
        #endregion // Private Properties

        #region Event Handling Methods

        void listView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press on a DragAndDropControl (the drag handle) can arm a drag. Presses
            // elsewhere on a row leave the previous state untouched.
            if (!IsMouseOverDragAndDropControl)
                return;

            int index = this.IndexUnderDragCursor;
            this.canInitiateDrag = index > -1;

            if (this.canInitiateDrag)
            {
                _enableMouseMove = true;
                // Subscribed on each arming press and removed again in ListView_MouseLeftButtonUp.
                ListView.PreviewMouseUp += new MouseButtonEventHandler(this.ListView_MouseLeftButtonUp);
                // Remember the location and index of the ListViewItem the user clicked on for later.
                this._ptMouseDown = MouseUtilities.GetMousePosition(this._listView);
                this._indexToSelect = index;
            }
            else
            {
                // Sentinel far outside any control. Together with index -1 it keeps a press off
                // any row from starting a drag.
                this._ptMouseDown = new Point(-10000, -10000);
                this._indexToSelect = -1;
            }
        }
        /// <summary>
        /// Event handling method
        /// </summary>
        void listView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves only count between an arming press and its release.
            if (_enableMouseMove)
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                    return;

                // While dragging, leaving the rows shows the "no" cursor and hides the preview and
                // highlight. Returning shows the preview at the cursor. The target is refreshed on
                // every move either way.
                if (_isDragInProgress)
                {
                    VisualHitTest hitObj = new VisualHitTest();

                    if (hitObj.FindHitTestControl<ListBox, ListViewItem>(ListView) == null)
                    {
                        e.MouseDevice.SetCursor(Cursors.No);
                        listView_DragLeave(null, null);
                    }
                    else
                        listView_DragEnter();

                    listView_DragOver(null, null);
                }

                // Starts at most once per press, because InitializeDragOperation clears
                // canInitiateDrag.
                if (this.CanStartDragOperation)
                {
                    // The pressed row is selected so its container can be fetched by
                    // SelectedIndex.
                    if (this._listView.SelectedIndex != this._indexToSelect)
                        this._listView.SelectedIndex = this._indexToSelect;

                    if (this._listView.SelectedItem == null)
                        return;
                     
                    ListViewItem itemToDrag = this.GetListViewItem(this._listView.SelectedIndex);
                    if (itemToDrag == null)
                        return;

                    // Null when no preview is wanted. FinishDragOperation then skips adorner
                    // removal.
                    AdornerLayer adornerLayer = this.ShowDragAdornerResolved ? this.InitializeAdornerLayer(itemToDrag) : null;

                    this._adornerLayer = adornerLayer;
                    this._itemToDrag = itemToDrag;

                    this.InitializeDragOperation(itemToDrag);
                }
            }
        }
        
        void ListView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _enableMouseMove = false;
            ListView.PreviewMouseUp -= ListView_MouseLeftButtonUp;
            if (ListView.IsMouseCaptured)
                ListView.ReleaseMouseCapture();
            // Drop only if the threshold was crossed. The cleanup below runs on every release.
            if (IsDragInProgress)
            {
                listView_Drop();   
            }
            listView_DragLeave(null, null);
            this.FinishDragOperation();
        }
        void listView_DragOver(object sender, DragEventArgs e)
        {
            int index = this.IndexUnderDragCursor;
            // Rows whose data is not ItemType yield a null target, so a release there moves
            // nothing.
            this.ItemUnderDragCursor = index > -1 ? this.ListView.Items[index] as ItemType : default(ItemType);
        }

        void listView_DragLeave(object sender, DragEventArgs e)
        {
            if (this.ItemUnderDragCursor != null)
                this.ItemUnderDragCursor = default(ItemType);

            if (this._dragAdorner != null)
                this._dragAdorner.Visibility = Visibility.Collapsed;
        }

        void listView_DragEnter()
        {
            if (this._dragAdorner != null)
            {
                this.UpdateDragAdornerLocation();
                this._dragAdorner.Visibility = Visibility.Visible;
            }
        }

        void listView_Drop()
        {
            // The dragged data is the container's Content, not the selection, which may have
            // changed since.
            ItemType dataToBeMoved = this._itemToDrag.Content as ItemType;
            if (dataToBeMoved == null)
                return;

            // Keep the target before clearing the highlight, because clearing sets
            // ItemUnderDragCursor to null.
            ItemType target = this.ItemUnderDragCursor;
            if (this.ItemUnderDragCursor != null)
                this.ItemUnderDragCursor = default(ItemType);

            if (target != null)
            {
                this.ListView.DoDragAndDrop(dataToBeMoved, target);
            }
        }

        #endregion // Event Handling Methods

        #region Private Helpers

        #region CanStartDragOperation

        bool CanStartDragOperation
        {
            get
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                    return false;
                if (!this.canInitiateDrag)
                    return false;
                if (this._indexToSelect == -1)
                    return false;
                if (!this.HasCursorLeftDragThreshold)
                    return false;
                if (!IsEnabled)
                    return false;
                return true;
            }
        }

        #endregion // CanStartDragOperation

        #region FinishDragOperation

        /// <summary>
        /// Cleans up various objects involved in the drag operation.
        /// </summary>
        void FinishDragOperation()
        {
            // Each step checks its own state, so this can run on a release that never started a
            // drag.
            if (this._itemToDrag != null)
            {
                ListViewItemDragState.SetIsBeingDragged(this._itemToDrag, false);
                this._itemToDrag = null;
            }
            this.IsDragInProgress = false;
            ListView.IsDragging = false;
            
            if (this.ItemUnderDragCursor != null)
                this.ItemUnderDragCursor = default(ItemType);

            if (this._adornerLayer != null && this._dragAdorner != null)
            {
                this._adornerLayer.Remove(this._dragAdorner);
                this._dragAdorner = null;
            }
        }

        #endregion // FinishDragOperation

        #region GetListViewItem

        /// <summary>
        /// Returns the ListViewItem object at a specified index.
        /// </summary>
        ListViewItem GetListViewItem(int index)
        {
            // Returns null until containers are generated. Callers treat null as "no row".
            if (_listView.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;

            return _listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }
        /// <summary>
        /// Returns the ListViewItem object for a particular data item.
        /// </summary>
        ListViewItem GetListViewItem(ItemType dataItem)
        {
            if (_listView.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;

            return _listView.ItemContainerGenerator.ContainerFromItem(dataItem) as ListViewItem;
        }

        #endregion // GetListViewItem

        #region HasCursorLeftDragThreshold

        bool HasCursorLeftDragThreshold
        {
            get
            {
                if (this._indexToSelect < 0) return false;
                
                ListViewItem item = this.GetListViewItem(this._indexToSelect);
                if (item == null) return false;

                // Worked example, if the system drag distances are 4: width is 8. Pressed 1 px
                // below the row's top, height is min(4, 1) * 2 = 2. So a 1 px vertical move
                // already starts the drag, before the cursor reaches the neighbouring row.
                Rect bounds = VisualTreeHelper.GetDescendantBounds(item);
                Point ptInItem = this._listView.TranslatePoint(this._ptMouseDown, item);

                // In case the cursor is at the very top or bottom of the ListViewItem
                // we want to make the vertical threshold very small so that dragging
                // over an adjacent item does not select it.
                double topOffset = Math.Abs(ptInItem.Y);
                double btmOffset = Math.Abs(bounds.Height - ptInItem.Y);
                double vertOffset = Math.Min(topOffset, btmOffset);

                double width = SystemParameters.MinimumHorizontalDragDistance * 2;
                double height = Math.Min(SystemParameters.MinimumVerticalDragDistance, vertOffset) * 2;
                Size szThreshold = new Size(width, height);

                Rect rect = new Rect(this._ptMouseDown, szThreshold);
                // Centres the threshold box on the press point.
                rect.Offset(szThreshold.Width / -2, szThreshold.Height / -2);
                Point ptInListView = MouseUtilities.GetMousePosition(this._listView);
                return !rect.Contains(ptInListView);
            }
        }

        #endregion // HasCursorLeftDragThreshold

        #region IndexUnderDragCursor

        int IndexUnderDragCursor
        {
            get
            {
                int index = -1;
                
                // Compares each row's container with the element under the mouse. The first match
                // wins, and -1 means no row matched.
                for (int i = 0; i < this._listView.Items.Count; ++i)
                {
                    ListViewItem item = this.GetListViewItem(i);
                    VisualHitTest hitObj = new VisualHitTest();
                    if (item != null && hitObj.FindHitTestControl<ListBox, ListViewItem>(ListView) == item)
                    {
                        index = i;
                        break;
                    }
                }

                return index;
            }
        }

        #endregion // IndexUnderDragCursor

        #region InitializeAdornerLayer

        /// <summary>
        /// Initializes the adorner used while dragging an item.
        /// </summary>
        /// <returns>The newly initialized AdornerLayer used to show the drag adorner.</returns>
        AdornerLayer InitializeAdornerLayer(ListViewItem itemToDrag)
        {
            // Create a brush which will paint the ListViewItem onto a visual in the adorner.
            VisualBrush brush = new VisualBrush(itemToDrag);

            // Create an element which displays the source item while it is dragged.
            this._dragAdorner = new DragAdorner(this._listView, itemToDrag.RenderSize, brush);

            // Set the drag adorner's opacity.		
            this._dragAdorner.Opacity = this.DragAdornerOpacity;

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this._listView);
            layer.Add(this._dragAdorner);

            // Save the location of the cursor when the left mouse button was pressed.
            this._ptMouseDown = MouseUtilities.GetMousePosition(this._listView);

            return layer;
        }

        #endregion // InitializeAdornerLayer

        #region InitializeDragOperation

        /// <summary>
        /// Initializes various objects used in the drag operation.
        /// </summary>
        void InitializeDragOperation(ListViewItem itemToDrag)
        {
            this.IsDragInProgress = true;
            ListView.IsDragging = true;
            ListView.CaptureMouse();
            this.canInitiateDrag = false;
            ListViewItemDragState.SetIsBeingDragged(itemToDrag, true);
        }

        #endregion // InitializeDragOperation

        #region ListViewItemUnderMouseOver

        /// <summary>
        /// Returns a ListViewItem if mouse is over any visual element.Otherwise it returns null.
        /// </summary>
        public ListViewItem ListViewItemUnderMouseOver
        {
            get
            {
                VisualHitTest hitObj = new VisualHitTest();
                ListViewItem item = hitObj.FindHitTestControl<ListBox, ListViewItem>(ListView) as ListViewItem;
                return item;
            }
        }

        #endregion //ListViewItemUnderMouseOver

        #region IsListViewItemUnderMouseOver

        /// <summary>
        /// Determines whether mouse is over a control or not.
        /// </summary>
        public bool IsListViewItemUnderMouseOver
        {
            get
            {
                return ListViewItemUnderMouseOver == null ? false : true;
            }
        }

        #endregion // IsListViewItemUnderMouseOver

        #region IsMouseOverScrollbar

        /// <summary>
        /// Returns whether or not the mouse is currently over one of the listview's scrollbars.
        /// </summary>
        public bool IsMouseOverScrollbar
        {
            get
            {
                VisualHitTest hitObj = new VisualHitTest();
                return hitObj.FindHitTestControl<ListBox, ScrollBar>(ListView) == null ? false : true;
            }
        }
        #endregion // IsMouseOverScrollbar

        #region ItemUnderDragCursor

        ItemType ItemUnderDragCursor
        {
            get { return this._ItemUnderDragCursor; }
            set
            {
                // Nothing to update if the same item is set again.
                if (this._ItemUnderDragCursor == value)
                    return;

                // The first pass handles the previous item under the cursor.
                // The second pass handles the new one.
                for (int i = 0; i < 2; ++i)
                {
                    // Pass 0 clears the flag on the old row's container. Pass 1 assigns the new
                    // item and sets the flag on its container.
                    if (i == 1)
                        this._ItemUnderDragCursor = value;

                    if (this._ItemUnderDragCursor != null)
                    {
                        ListViewItem listViewItem = this.GetListViewItem(this._ItemUnderDragCursor);
                        if (listViewItem != null)
                        {
                            ListViewItemDragState.SetIsUnderDragCursor(listViewItem, i == 1 ? true : false);
                        }
                    }
                }
            }
        }

        #endregion // ItemUnderDragCursor

        #region ShowDragAdornerResolved

        bool ShowDragAdornerResolved
        {
            // An opacity of 0 counts as no preview.
            get { return this.ShowDragAdorner && this.DragAdornerOpacity > 0.0; }
        }

        #endregion // ShowDragAdornerResolved

        #region UpdateDragAdornerLocation

        void UpdateDragAdornerLocation()
        {
            if (this._dragAdorner != null)
            {
                Point ptCursor = MouseUtilities.GetMousePosition(this.ListView);

                // Horizontal offset is relative to the press point, vertical is the cursor's own
                // Y. Example: press X=40, cursor (55,120) gives offsets (15,120).
                double left = ptCursor.X - this._ptMouseDown.X;
                double top = ptCursor.Y;

                this._dragAdorner.SetOffsets(left, top);
            }
        }

        #endregion // UpdateDragAdornerLocation

        #endregion // Private Helpers
    }
}
