using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace TelriVio
{
    /// <summary>
    /// Handles the delegate signature and event accessors for the DragDrop event.
    /// </summary>
    /// <param name="sender">Can be the caller of null.</param>
    /// <param name="e">Can be the drag drop object.</param>
    public delegate void DragDropEventHandler(object sender, DragDropEventArgs e);
    /// <summary>
    /// Support click-n-drag/drag-drop simulation for our ListBoxes. (Source as a listbox, and Destination as a listbox)
    /// </summary>
    public class SimulatedDragDrop<TDraggableItem, TSourceContainer, TDestinationItem, TDestinationContainer>
        where TDraggableItem : DependencyObject
        where TSourceContainer : DependencyObject
        where TDestinationItem : DependencyObject
        where TDestinationContainer : DependencyObject
    {
        #region Data members

        /// <summary>
        /// Data being dragged.
        /// </summary>
        private WeakReference m_DragDropData;
        /// <summary>
        /// Whether the caller is about to undergo a drag-drop.
        /// </summary>
        private bool m_Dragging = false;
        /// <summary>
        /// Source of the drag-drop.
        /// </summary>
        private WeakReference m_DragDropSource;
        /// <summary>
        /// Dropped item.
        /// </summary>
        private WeakReference m_DragDropDestination;
        /// <summary>
        /// Draggable control.
        /// </summary>
        private WeakReference m_DraggableControl;
        /// <summary>
        /// Droppable control.
        /// </summary>
        private WeakReference m_DroppableControl;
        /// <summary>
        /// To retrieve the parent control.
        /// </summary>
        private WeakReference m_Parent;
        /// <summary>
        /// Temporary control.
        /// </summary>
        private object m_TempControl;
        /// <summary>
        /// Image to display during drag.
        /// </summary>
        private ImageSource m_PreviewImage;
        /// <summary>
        /// Show or hide the mouse to draw a graphical mouse.
        /// </summary>
        protected bool m_GraphicalCursor = false;
        /// <summary>
        /// Possibility to drop on the draggable control
        /// </summary>
        private readonly bool m_AllowDropOnHimslef;
        /// <summary>
        /// The event raised when the drag start
        /// </summary>
        public event EventHandler OnDropStart;
        /// <summary>
        /// Indicate if we need to disable mouse scrolling during drag/drop
        /// </summary>
        private bool m_DisableScrolling;
        /// <summary>
        /// The serialized cursor
        /// </summary>
        private Cursor m_cur = null;
        #endregion

        #region Properties
        /// <summary>
        ///  Drag and drop cursor
        /// </summary>
        private Cursor DragDropCursor
        {
            get
            {
                if (m_cur == null)
                {
                    Assembly myAssembly = Assembly.GetExecutingAssembly();
                    string resource = "TelriVio.SimulatedDragDrop.DragDrop.cur";
                    // Loaded once from the embedded resource and cached; the resource name must
                    // match the manifest name, otherwise the stream is null and the cursor cannot
                    // be built.
                    m_cur = new Cursor(myAssembly.GetManifestResourceStream(resource));
                }
                return m_cur;
            }
        }
        /// <summary>
        /// Represents the method that will handle the drag and drop event.
        /// </summary>
        public event DragDropEventHandler OnDrop;
        /// <summary>
        /// Returns the object being Drag-dropped.
        /// </summary>
        public object DragDropData
        {
            get 
            {
                // All control and data references are weak so this helper does not keep the
                // controls alive; any of these getters returns null once the target has been
                // collected.
                if (m_DragDropData == null)
                    return null;
                else
                    return m_DragDropData.Target; 
            }
            protected set { m_DragDropData = new WeakReference(value); }
        }
        /// <summary>
        /// Returns the source of the Drag-drop.
        /// </summary>
        protected FrameworkElement DragDropSource
        {
            get 
            {
                if (m_DragDropSource == null)
                    return null;
                else
                return (FrameworkElement)m_DragDropSource.Target; 
            }
            set { m_DragDropSource = new WeakReference(value); }
        }
        /// <summary>
        /// Returns the destination of the Drag-Drop.
        /// </summary>
        protected FrameworkElement DragDropDestination
        {
            get 
            {
                if (m_DragDropDestination == null)
                    return null;
                else
                return (FrameworkElement)m_DragDropDestination.Target; 
            }
            set { m_DragDropDestination = new WeakReference(value); }
        }
        /// <summary>
        /// Returns the list containing draggable items.
        /// </summary>
        protected FrameworkElement DraggableControl
        {
            get 
            {
                if (m_DraggableControl == null)
                    return null;
                else
                return (FrameworkElement)m_DraggableControl.Target; 
            }
            set { m_DraggableControl = new WeakReference(value); }
        }
        /// <summary>
        /// Returns the list to be drop onto.
        /// </summary>
        protected FrameworkElement DroppableControl
        {
            get 
            {
                if (m_DroppableControl == null)
                    return null;
                else
                return (FrameworkElement)m_DroppableControl.Target; 
            }
            set { m_DroppableControl = new WeakReference(value); }
        }

        /// <summary>
        /// Whether this object is performing a drag-drop.
        /// </summary>
        protected bool Dragging
        {
            get { return m_Dragging; }
            set { m_Dragging = value; }
        }
        /// <summary>
        /// Returns the Parent element, which is expected to be a Page or a Window.
        /// </summary>
        private FrameworkElement Parent
        {
            get
            {
                // The result is cached after the first successful walk; if no Page or Window
                // ancestor is found, the walk is retried on every call and the getter returns
                // null.
                if (m_Parent == null)
                {
                    FrameworkElement element = DraggableControl;
                    if (element == null)
                        return null;
                    while (element.Parent != null)
                    {
                        // The stored element is the child directly under the Page or Window, not
                        // the Page or Window itself, so hit tests and cursors cover its content
                        // area.
                        if (element.Parent is Page || element.Parent is Window)
                        {
                            m_Parent = new WeakReference(element);
                            break;
                        }
                        element = (FrameworkElement)element.Parent;
                    }
                }
                if (m_Parent == null)
                    return null;
                else
                    return (FrameworkElement)m_Parent.Target;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for creating Drag and Drop between two list boxes without
        /// disabling the mouse scrolling
        /// </summary>
        /// <param name="Draggable">Draggable item</param>
        /// <param name="Droppable">Droppable item</param>
        public SimulatedDragDrop(FrameworkElement DraggableControl, FrameworkElement DroppableControl, bool GraphicalCursor, bool allowDropOnHimslef) 
            : this(DraggableControl, DroppableControl, GraphicalCursor, allowDropOnHimslef, false)
        {
        }
        
        /// <summary>
        /// Constructor for creating Drag and Drop between two list boxes
        /// </summary>
        /// <param name="Draggable">Draggable item</param>
        /// <param name="Droppable">Droppable item</param>
        public SimulatedDragDrop(FrameworkElement draggableControl, FrameworkElement droppableControl, bool GraphicalCursor, bool allowDropOnHimslef, bool disableScrolling)
        {
            // Both controls must be set before AttachEvents, which dereferences them without a
            // null check.
            DroppableControl = droppableControl;
            // Register the Drag-drop event for the list we'll be dragging from
            DraggableControl = draggableControl;
            m_DisableScrolling = disableScrolling;
            // The mouse-down handler is attached here only, not in AttachEvents, so DetachEvents
            // followed by AttachEvents does not add it a second time.
            DraggableControl.PreviewMouseDown += new MouseButtonEventHandler(PreviewMouseDown_Handler);
            // register drag drop events
            AttachEvents();
            m_GraphicalCursor = GraphicalCursor;
            m_AllowDropOnHimslef = allowDropOnHimslef;
        }
        /// <summary>
        /// Rattach the behavior to the draggable and droppable control
        /// </summary>
        public void AttachEvents()
        {
            // Register the mouse move event handler
            DraggableControl.PreviewMouseMove += new MouseEventHandler(PreviewMouseMove_Handler);
            // Register the mouse up event handler
            DraggableControl.PreviewMouseUp += new MouseButtonEventHandler(PreviewMouseUp_Handler);
            // Register the MouseMove event handler
            if(DraggableControl is Selector)
                DraggableControl.MouseMove += new MouseEventHandler(MouseMove_Handler);
            // Register the drop event
            DroppableControl.PreviewMouseUp += new MouseButtonEventHandler(PreviewMouseUp_Handler);
            // register the mousemove event on the DroppableControl
            DroppableControl.PreviewMouseMove += new MouseEventHandler(PreviewMouseMove_Handler);
            // Register the 'SelectionChanged' eventhandler
            if(DraggableControl is Selector)
                (DraggableControl as Selector).SelectionChanged += new SelectionChangedEventHandler(lstFrom_SelectionChanged);
        }


        /// <summary>
        /// Handle the mousemove event to block mouse scrolling if required
        /// </summary>
        /// <param name="sender">Mouse capturing control</param>
        /// <param name="e">Event arguments</param>
        private void MouseMove_Handler(object sender, MouseEventArgs e)
        {
            // Releasing the capture stops the selector from auto-scrolling while an item is
            // dragged with the left button held down.
            if (m_Dragging && m_DisableScrolling && e.LeftButton == MouseButtonState.Pressed)
            {
                ((Selector)sender).ReleaseMouseCapture();
            }
        }
        /// <summary>
        /// Detach all the event handled to the draggable and droppable controls
        /// </summary>
        public void DetachEvents()
        {
            // Removing a new delegate works because delegate equality compares target and method,
            // not instance.
            DraggableControl.PreviewMouseMove -= new MouseEventHandler(PreviewMouseMove_Handler);
            DraggableControl.PreviewMouseUp -= new MouseButtonEventHandler(PreviewMouseUp_Handler);
            if (DraggableControl is Selector)
                DraggableControl.MouseMove -= new MouseEventHandler(MouseMove_Handler);
            DroppableControl.PreviewMouseUp -= new MouseButtonEventHandler(PreviewMouseUp_Handler);
            DroppableControl.PreviewMouseMove -= new MouseEventHandler(PreviewMouseMove_Handler);
            if (DraggableControl is Selector)
                (DraggableControl as Selector).SelectionChanged -= new SelectionChangedEventHandler(lstFrom_SelectionChanged);
        }

        /// <summary>
        /// Constructor for creating Drag and Drop between two controls three types:
        /// - First is that from where we are going to create 'dragdrop' - must be list
        /// - Second is that into where we are going to create 'dragdrop' - must be list
        /// </summary>
        /// <param name="Draggable">Draggable item</param>
        /// <param name="Droppable">Droppable item</param>
        public SimulatedDragDrop(FrameworkElement DraggableControl, FrameworkElement DroppableControl)
            : this(DraggableControl, DroppableControl, false, false)
        {
        }
        #endregion

        #region Event generation (drag-drop, initial drag)
        /// <summary>
        /// Handles the mouse button down event.
        /// </summary>
        /// <param name="sender">Sender object (in our case it is <code>Selector</code> type.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void PreviewMouseDown_Handler(object sender, MouseButtonEventArgs e)
        {
            // Get the control where mouse button down happened
            object hitControl = FindHitTestControl<TDraggableItem>();
            // Store the object on which drag and drop is going to happen
            if (hitControl is TDraggableItem)
            {
                // The data and source are recorded on every press over a draggable item, even if
                // no drag follows; the drag only starts in the mouse-move handler.
                SetDragDropData((TDraggableItem)hitControl);
                DragDropSource = (FrameworkElement)sender;
            }
            if (m_GraphicalCursor)
            {
                // Any previous adorner is cleared first so repeated presses do not stack images.
                RemoveAdorner();
                // Create Graphical cursor using DragAdorner class.
                UIElement uiElement = hitControl as UIElement;
                if (uiElement == null)
                    return;
             
                // DragDropSource may still hold an earlier source if the press missed a draggable
                // item; the uiElement check above returns early only when nothing was hit.
                adorner = new DragAdorner(DragDropSource, uiElement);

                adorner.Opacity = 0.6;

                adorner.SetOffsets(e.GetPosition(DragDropSource).X, e.GetPosition(DragDropSource).Y);

                // GetAdornerLayer returns null when no adorner decorator exists above the source;
                // Add would then throw.
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(DragDropSource);
                layer.Add(adorner);
            }
        }
        /// <summary>
        /// Set the data to dragdrop 
        /// </summary>
        protected virtual void SetDragDropData(TDraggableItem item)
        {
            if (item is ContentPresenter)
            {
                if ((item as ContentPresenter).Content != null)
                {
                    // For templated containers the bound data item is dragged; the container
                    // itself is used only when it has no content.
                    DragDropData = (item as ContentPresenter).Content;
                }
                else
                {
                    DragDropData = item;
                }
            }
            else if (item is ContentControl)
            {
                if ((item as ContentControl).Content != null)
                {
                    DragDropData = (item as ContentControl).Content;
                }
                else
                {
                    DragDropData = item;
                }
            }
            else if (item is Selector)
            {
                DragDropData = (item as Selector).SelectedItem;
            }
            else if (item is ItemsControl)
            {
                // For headered containers such as tree nodes the header is dragged; otherwise the
                // pressed container itself is used.
                HeaderedItemsControl headered = item as HeaderedItemsControl;
                DragDropData = (headered != null && headered.Header != null) ? headered.Header : (object)item;
            }
            else
            {
                DragDropData = item;
            }
        }
        /// <summary>
        /// Handles the 'SelectionChanged' event.
        /// </summary>
        /// <param name="sender">Sender object, casted as a <code>Selector</code> object.</param>
        /// <param name="e">Event arguments.</param>
        private void lstFrom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While dragging, the press may change the selection; the removed item is restored so
            // the dragged item stays selected.
            if (m_Dragging && e.RemovedItems.Count > 0)
            {
                Selector item = (Selector)DraggableControl;
                // The handler is detached around the assignment so restoring the selection does
                // not re-enter this method.
                item.SelectionChanged -= new SelectionChangedEventHandler(lstFrom_SelectionChanged);
                e.Handled = true;
                item.SelectedItem = e.RemovedItems[0];
                item.SelectionChanged += new SelectionChangedEventHandler(lstFrom_SelectionChanged);
            }
        }
        /// <summary>
        /// Handles the 'mouse up' event of the 'Mouse button up' evnet type.
        /// </summary>
        /// <param name="sender">Sender object, casted as a <code>Selector</code> object.</param>
        /// <param name="e">Event argument.</param>
        private void PreviewMouseUp_Handler(object sender, MouseButtonEventArgs e)
        {
            // Without a Page or Window ancestor no hit test can run, so the release is ignored and
            // the drag state is left as is.
            if (Parent == null)
                return;
            // Get the control where drop happened
            RetrieveDestination();
            // A drop onto the same control it started from is only reported when dropping onto
            // itself is allowed.
            if ((DragDropSource != null && DragDropSource != DragDropDestination)||m_AllowDropOnHimslef)
            {
                // If source to and fro destination is different and 
                if (CanDrop() && m_Dragging && OnDrop != null)
                {
                    // Set the value to be returned to the who ever is intersted in this evnet 
                    OnDrop(DragDropDestination, new DragDropEventArgs(DragDropData, e.GetPosition(DroppableControl)));
                }
            }
            // Clear references since its already dropped
            Parent.Cursor = System.Windows.Input.Cursors.Arrow;
            // State is always reset on release, whether or not a drop was raised.
            m_PreviewImage = null;
            m_Dragging = false;
            RemoveAdorner();
        }
        /// <summary>
        /// Check if we can drop over the control 
        /// </summary>
        /// <returns>A value indicating the drop possibility</returns>
        protected virtual bool CanDrop()
        {
            // A drop is accepted only when the nearest container of the destination type under the
            // mouse is the registered droppable control.
            return this.FindHitTestControl<TDestinationContainer>() == this.DroppableControl;
        }
        /// <summary>
        /// Retreive the destination control 
        /// </summary>
        protected virtual void RetrieveDestination()
        {
            // An item under the mouse is preferred; otherwise the source-container type is used,
            // so a drop on empty space in a list still finds a target.
            object destination = FindHitTestControl<TDestinationItem>();
            if (destination == null)
            {
                destination = FindHitTestControl<TSourceContainer>();
            }
            // The cast throws if the found object is not a FrameworkElement.
            DragDropDestination = (FrameworkElement)destination;
        }
        /// <summary>
        /// Find the type at mouse.
        /// </summary>
        /// <typeparam name="T">Type of the control 'under' the mouse location.</typeparam>
        /// <returns>Reference to the object of the retrieved type.</returns>
        private object FindHitTestControl<T>()
        {
            // The result comes back through m_TempControl, set by the filter callback; it is
            // cleared afterwards so a stale hit never leaks into the next search.
            VisualTreeHelper.HitTest(Parent,
                                     this.FilterHitTestResultsCallback<T>,
                                     new HitTestResultCallback(HitTestResultCallback),
                                     new PointHitTestParameters(Mouse.PrimaryDevice.GetPosition(Parent))
                                     );
            object retobject = m_TempControl;
            m_TempControl = null;
            return retobject;
        }
        /// <summary>
        /// Find the type at mouse.
        /// </summary>
        /// <typeparam name="T">Type of the control 'under' the mouse location.</typeparam>
        /// <returns>Reference to the object of the retrieved type.</returns>
        protected object FindHitTestControl(Type type2Find)
        {
            // The type argument is not used; this returns the visual parent of whatever is topmost
            // under the mouse.
            HitTestResult hitResult = 
                VisualTreeHelper.HitTest(Parent,Mouse.PrimaryDevice.GetPosition(Parent));
            if (hitResult != null)
                return VisualTreeHelper.GetParent(hitResult.VisualHit);
            else
                return null;
        }
        /// <summary>
        /// Callback function for the 'HitTest'
        /// </summary>
        /// <typeparam name="T">Retrieve the controla at Type T</typeparam>
        /// <param name="target">The control hit..</param>
        /// <returns>Stop or Continue the hit test</returns>
        private HitTestFilterBehavior FilterHitTestResultsCallback<T>(DependencyObject target)
        {
            // Cleared on every visited element, so only a match that stops the walk survives.
            m_TempControl = null;
            if (target is T)
            {
                m_TempControl = target;
                return HitTestFilterBehavior.Stop;
            }
            return HitTestFilterBehavior.Continue;
        }
        /// <summary>
        /// Process the result of the 'HitTest'
        /// </summary>
        /// <param name="result">The result of the 'hit test'</param>
        /// <returns>Continue or stop the 'HitTest'</returns>
        private HitTestResultBehavior HitTestResultCallback(HitTestResult result)
        {
            // Only the filter decides matches; the first plain hit ends the test.
            return HitTestResultBehavior.Stop;
        }
        /// <summary>
        /// Create image from visual, size may be larger or smaller than visual.
        /// </summary>
        /// <param name="visual">Visual to create image from.</param>
        /// <param name="size">Size of image created.</param>
        /// <returns></returns>
        private ImageSource CreateImage(Visual visual, Size size)
        {
            if (visual != null)
            {
                // The size is truncated to whole pixels at 96 DPI, so a 120.7 by 30.2 size gives a
                // 120 by 30 bitmap.
                RenderTargetBitmap bmpSrc = new RenderTargetBitmap((Int32)size.Width, (Int32)size.Height,
                                                                   96, 96, PixelFormats.Pbgra32);
                bmpSrc.Render(visual);

                return bmpSrc;
            }
            return null;
        }
        /// <summary>
        /// Handles the 'mouse move' event.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void PreviewMouseMove_Handler(object sender, MouseEventArgs e)
        {
            // Without the left button held, any drag is cancelled; this covers a release that
            // happened over a control outside this helper.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                // This is to take care of scenario in which draggin is in progress
                // and at the same time person is releasing mouse from different control
                // other than meant for drag-n-drop.
                if (Parent != null)
                {
                    Parent.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                m_Dragging = false;
                return;
            }
            // First time, simulate usual "drag-drop"
            if (m_Dragging == false)
            {
                // If drag and source is same then start drag
                if (e.LeftButton == MouseButtonState.Pressed &&
                    e.Source == DraggableControl && this.FindHitTestControl<TDraggableItem>() != null)
                {
                    // Parent is not null-checked here; it is assumed to be found once the drag
                    // starts.
                    Parent.Cursor = DragDropCursor;
                    m_Dragging = true;
                    if (OnDropStart != null)
                    {
                        OnDropStart(this, new EventArgs());
                    }
                }
            }
            else
            {
                RetrieveDestination();
                // Leaving every target hides the drag image, and it is not recreated on return.
                if (DragDropDestination == null)
                {
                    RemoveAdorner();
                }
                // Here we determine what to display during drag-drop
                if ((m_GraphicalCursor == true) && (adorner != null))
                {
                    // Offsets are measured relative to the source, in the same coordinates used
                    // when the adorner was created.
                    adorner.SetOffsets(e.GetPosition(DragDropSource).X, e.GetPosition(DragDropSource).Y);
                }
            }
        }
        /// <summary>
        /// Return the object to use to create the Preview Image
        /// </summary>
        /// <param name="e">Mouse move event arguments</param>
        /// <returns>The FrameworkElement</returns>
        protected virtual FrameworkElement GetVisualElementToRender(MouseEventArgs e)
        {
            // For a TreeView the hit test fills m_TempControl with the TextBlock under the mouse,
            // and the destination lookup then supplies the element to render.
            if (e.Source is TreeView) // For treeview, we need to get Item under mouse to render and create preview image.
            {
                // Create preview image from dragged treeview item
                VisualTreeHelper.HitTest((FrameworkElement)e.Source, 
                    this.FilterHitTestResultsCallback<TextBlock>,
                    new HitTestResultCallback(HitTestResultCallback),
                    new PointHitTestParameters(Mouse.PrimaryDevice.GetPosition(Parent)));
                RetrieveDestination();
                return DragDropDestination;
            }
            else
                return (FrameworkElement)e.Source;
        }
        /// <summary>
        /// Remove the simulated drag and drop adorner
        /// </summary>
        protected void RemoveAdorner()
        {
            if (adorner != null)
            {
                // The layer is looked up from the current source, which must be the same element
                // the adorner was added to.
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(DragDropSource);
                layer.Remove(adorner);
            }
        }
        /// <summary>
        /// Public and shared by all handlers; it is not set back to null after removal, so later
        /// calls to RemoveAdorner try to remove it again.
        /// </summary>
        public DragAdorner adorner;
        #endregion
    }
}
