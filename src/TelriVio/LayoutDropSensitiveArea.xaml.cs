/*
 * A WPF content control that serves as a drop target for report configurator items dragged onto a
 * layout. It shows its state through template visual states and a popup. Areas coordinate through
 * the default MvvmLight messenger: starting a drag activates the areas on the current screen,
 * entering one area deactivates the others, and opening one closes the others. Mouse and drag
 * events drive a private state machine over Normal, Active, MouseOver, Open and HoldOpen, and
 * dispatcher timers delay the automatic open and close. Drops are passed to the drop target view
 * model of the hosted content. The constructor registers the messenger handlers, and Dispose
 * unregisters them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardSilverlightSharedStructures;
using BoardBaseClasses;

namespace TelriVio
{
    /// <summary>
    /// PART_LayoutRoot is required, and OnApplyTemplate throws without it; the other parts are
    /// optional. The visual state names must match the enum member names, because ChangeState
    /// passes the enum's ToString() to the VisualStateManager.
    /// </summary>
    [TemplatePart(Name = PART_CLOSE, Type = typeof(UIElement))]
    [TemplatePart(Name = PART_OPEN, Type = typeof(UIElement))]
    [TemplatePart(Name = PART_POPUP, Type = typeof(UIElement))]
    [TemplatePart(Name = PART_LAYOUTROOT, Type = typeof(UIElement))]
    [TemplateVisualState(Name = "Normal", GroupName = "GroupCommon")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "GroupCommon")]
    [TemplateVisualState(Name = "Active", GroupName = "GroupCommon")]
    [TemplateVisualState(Name = "Open", GroupName = "GroupCommon")]
    public class LayoutDropSensitiveArea : ContentControl, IDisposable
    {
        private const string PART_CLOSE = "PART_ClickToClose";
        private const string PART_OPEN = "PART_ClickToOpen";
        private const string PART_POPUP = "PART_Popup";
        private const string PART_LAYOUTROOT = "PART_LayoutRoot";
        /// <summary>
        /// OPEN_DELAY is the milliseconds a drag must stay over the area before it opens by itself.
        /// CLOSE_DELAY is the grace period after leaving, so the pointer can cross onto the popup
        /// without closing it.
        /// </summary>
        private const int OPEN_DELAY = 1000;
        private const int CLOSE_DELAY = 50;

        public static readonly DependencyProperty HeaderProperty
            = DependencyProperty.Register("Header",
                typeof(string),
                typeof(LayoutDropSensitiveArea),
                new PropertyMetadata("Header"));

        /// <summary>
        /// Gets a new random value below 0.001 on every position refresh, so its value changes each
        /// time.
        /// </summary>
        public static readonly DependencyProperty HOffsetProperty
            = DependencyProperty.Register("HOffset",
                typeof(double),
                typeof(LayoutDropSensitiveArea),
                new PropertyMetadata(0.0));

        /// <summary>
        /// Written by RefreshPositionAndVisibility and Open; the refresh sets it true only when the
        /// area is visible, lies inside the active main window, and Show has set ShouldShowPopup.
        /// </summary>
        public static readonly DependencyProperty ShowPopupProperty
            = DependencyProperty.Register("ShowPopup",
                typeof(bool),
                typeof(LayoutDropSensitiveArea),
                new PropertyMetadata(false));

        public static readonly DependencyProperty OverBackgroundProperty
            = DependencyProperty.Register("OverBackground",
                typeof(Brush),
                typeof(LayoutDropSensitiveArea),
                new PropertyMetadata(new SolidColorBrush(Colors.Cyan)));

        public static readonly DependencyProperty OpenBackgroundProperty
            = DependencyProperty.Register("OpenBackground",
                typeof(Brush),
                typeof(LayoutDropSensitiveArea),
                new PropertyMetadata(new SolidColorBrush(Colors.Brown)));

        public static readonly DependencyProperty HeaderBackgroundProperty
            = DependencyProperty.Register("HeaderBackground",
                typeof(Brush),
                typeof(LayoutDropSensitiveArea),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public static readonly DependencyProperty HeaderForegroundProperty
            = DependencyProperty.Register("HeaderForeground",
                typeof(Brush),
                typeof(LayoutDropSensitiveArea),
                new PropertyMetadata(new SolidColorBrush(Colors.White)));

        public static readonly DependencyProperty OverBorderBrushProperty
            = DependencyProperty.Register("OverBorderBrush",
                typeof(Brush),
                typeof(LayoutDropSensitiveArea),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public static readonly DependencyProperty ClosedBorderBrushProperty
            = DependencyProperty.Register("ClosedBorderBrush",
                typeof(Brush),
                typeof(LayoutDropSensitiveArea),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public static readonly DependencyProperty OverBorderThicknessProperty
            = DependencyProperty.Register("OverBorderThickness",
                typeof(Thickness),
                typeof(LayoutDropSensitiveArea),
                new PropertyMetadata(new Thickness(2.0)));

        public static readonly DependencyProperty ClosedBorderThicknessProperty
            = DependencyProperty.Register("ClosedBorderThickness",
                typeof(Thickness),
                typeof(LayoutDropSensitiveArea),
                new PropertyMetadata(new Thickness(2.0)));

        /// <summary>
        /// When the owner changes, OwnerChanged passes it on to the hosted content's view model.
        /// </summary>
        public static readonly DependencyProperty OwnerControlProperty
            = DependencyProperty.Register("OwnerControl",
                typeof(IBoardToolboxControlWithLayout),
                typeof(LayoutDropSensitiveArea),
                new PropertyMetadata(OwnerChanged));

        /// <summary>
        /// Defaults to true and is recomputed by TrySetActive from the view model's CanDropItem for
        /// the item being dragged.
        /// </summary>
        public static readonly DependencyProperty IsDropAllowedProperty
            = DependencyProperty.Register("IsDropAllowed",
                typeof(bool),
                typeof(LayoutDropSensitiveArea),
                new PropertyMetadata(true)); 


        /// <summary>
        /// Only used to produce the HOffset values.
        /// </summary>
        private System.Random Random = new Random();

        /// <summary>
        /// HoldOpen is an internal state only; it has no visual state of its own and is shown with
        /// the "Open" visual state.
        /// </summary>
        private enum LayoutDropTargetState
        {
            Normal = 0,
            Active = 1,
            MouseOver = 2,
            Open = 3,
            HoldOpen = 4
        }


        /// <summary>
        /// Sent with every outgoing layout message so the handlers in the constructor can ignore
        /// this area's own messages.
        /// </summary>
        private readonly Guid MyId = Guid.NewGuid();

        /// <summary>
        /// Counts the pointer over this control, over the popup part, or a drag over the area. Both
        /// timer ticks check it again before they change state.
        /// </summary>
        private bool IsMouseOverTolerant
        {
            get { return this.IsMouseOver || (Popup != null && Popup.IsMouseOver) || IsDragOver; }
        }
        /// <summary>
        /// Set true in OnDragEnter and cleared in OnDragLeave and after a drop.
        /// </summary>
        public bool IsDragOver { get; set; }

        private LayoutDropTargetState InternalState { get; set; }
        private DispatcherTimer OpeningTimer { get; set; }
        private DispatcherTimer ClosingTimer { get; set; }
        /// <summary>
        /// True after TrySetActive moved the area from Normal to Active; Close and DelayedLeave
        /// then return to Active instead of Normal.
        /// </summary>
        private bool IsActive { get; set; }

        /// <summary>
        /// Kept so the parameterless TrySetActive, run on LayoutDragLeftMessage, can check
        /// droppability again for the same item.
        /// </summary>
        private ReportConfiguratorItem LastDraggedObject { get; set; }

        private UIElement LayoutRoot { get; set; }
        private UIElement Popup { get; set; }

        /// <summary>
        /// Set by Show and cleared by HideAndReset; ShowPopup can only become true while it is set.
        /// </summary>
        private bool ShouldShowPopup { get; set; }

        #region Dropping on areas

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public double HOffset
        {
            get { return (double)GetValue(HOffsetProperty); }
            set { SetValue(HOffsetProperty, value); }
        }
        public bool ShowPopup
        {
            get { return (bool)GetValue(ShowPopupProperty); }
            set { SetValue(ShowPopupProperty, value); }
        }
        public Brush OverBackground
        {
            get { return (Brush)GetValue(OverBackgroundProperty); }
            set { SetValue(OverBackgroundProperty, value); }
        }
        public Brush OpenBackground
        {
            get { return (Brush)GetValue(OpenBackgroundProperty); }
            set { SetValue(OpenBackgroundProperty, value); }
        }

        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }

        public Brush HeaderForeground
        {
            get { return (Brush)GetValue(HeaderForegroundProperty); }
            set { SetValue(HeaderForegroundProperty, value); }
        }

        public Brush OverBorderBrush
        {
            get { return (Brush)GetValue(OverBorderBrushProperty); }
            set { SetValue(OverBorderBrushProperty, value); }
        }

        public Brush ClosedBorderBrush
        {
            get { return (Brush)GetValue(ClosedBorderBrushProperty); }
            set { SetValue(ClosedBorderBrushProperty, value); }
        }

        public Thickness OverBorderThickness
        {
            get { return (Thickness)GetValue(OverBorderThicknessProperty); }
            set { SetValue(OverBorderThicknessProperty, value); }
        }
        public Thickness ClosedBorderThickness
        {
            get { return (Thickness)GetValue(ClosedBorderThicknessProperty); }
            set { SetValue(ClosedBorderThicknessProperty, value); }
        }

        public IBoardToolboxControlWithLayout OwnerControl
        {
            get { return (IBoardToolboxControlWithLayout)GetValue(OwnerControlProperty); }
            set { SetValue(OwnerControlProperty, value); }
        }

        public bool IsDropAllowed
        {
            get { return (bool)GetValue(IsDropAllowedProperty); }
            set { SetValue(IsDropAllowedProperty, value); }
        }

        /// <summary>
        /// Get the drop target view model of the content we're hosting, if any.
        /// </summary>
        private ILayoutDropTargetViewModel DropArea
        {
            get
            {
                // Returns null when Content is not a FrameworkElement or its DataContext does not
                // implement the interface, so every caller checks for null.
                if (!(Content is FrameworkElement))
                    return null;
                else
                    return ((FrameworkElement)Content).DataContext as ILayoutDropTargetViewModel;
            }
        }

        /// <summary>
        /// Is the application's main window present and active?
        /// </summary>
        /// <returns></returns>
        private bool IsMainWindowActive()
        {
            return Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsActive;
        }
        /// <summary>
        /// Are the conditions met for this drop target to show its popup?
        /// The conditions are:
        ///     MainWindow must be visible
        ///     This component must be visible (i.e. tools pane is open, or it's the debug grid)
        ///     Cursor must be inside the main window
        /// </summary>
        private void RefreshPositionAndVisibility()
        {
            // Uses the current main window activity and refreshes at once, without a delay.
            RefreshPositionAndVisibility(IsMainWindowActive(), false);
        }
        /// <summary>
        /// Are the conditions met for this drop target to show its popup?
        /// The conditions are:
        ///     MainWindow must be visible
        ///     This component must be visible (i.e. tools pane is open, or it's the debug grid)
        ///     Cursor must be inside the main window
        /// </summary>
        /// <param name="isMainWindowActive">True if the main window level is active and not covered by another window, false otherwise.</param>
        /// <param name="delayNeeded">True to run the refresh after a short delay.</param>
        private void RefreshPositionAndVisibility(bool isMainWindowActive, bool delayNeeded)
        {
            // Decides whether the centre of this area lies within the bounds of the main window.
            Action refreshAction = () =>
            {
                HOffset = Random.NextDouble() / 1000;

                bool isActive;
                if (!this.IsVisible)
                {
                    isActive = false;
                }
                else if (Application.Current == null || Application.Current.MainWindow == null || !Application.Current.MainWindow.IsVisible)
                {
                    isActive = false;
                }
                else
                {
                    try
                    {
                        // Takes the centre of the area, e.g. (100, 20) for a 200 by 40 control, in
                        // screen device pixels. PointToScreen throws InvalidOperationException
                        // when the control is not connected to a presentation source, and that
                        // case counts as inactive below.
                        Point pointOnScreen = this.PointToScreen(new Point(double.IsNaN(this.ActualWidth) ? 0 : this.ActualWidth / 2.0, double.IsNaN(this.ActualHeight) ? 0 : this.ActualHeight / 2.0));
                        // Converts device pixels to device-independent units so they compare with
                        // the window's Left, Top and ActualWidth; at 150% scaling a device X of
                        // 900 becomes 600.
                        pointOnScreen = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(pointOnScreen);
                        // The offset is relative to the window's top-left corner. With a window
                        // 1000 wide, an offset X of 1200 gives false.
                        Point offset = new Point(pointOnScreen.X - Application.Current.MainWindow.Left, pointOnScreen.Y - Application.Current.MainWindow.Top);
                        isActive = isMainWindowActive
                            && offset.X < Application.Current.MainWindow.ActualWidth
                            && offset.Y < Application.Current.MainWindow.ActualHeight;
                    }
                    catch (InvalidOperationException)
                    {
                        isActive = false;
                    }
                }
                // The popup shows only when both the geometry test and the Show request agree.
                ShowPopup = isActive && ShouldShowPopup;

            };

            // With a delay, each call creates its own 5 ms one-shot timer, which stops itself on
            // the first tick before it runs the refresh.
            if (delayNeeded)
            {
                var timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(5) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    refreshAction();
                };
                timer.Start();
            }
            else
            {
                refreshAction();
            }
        }

        /// <summary>
        /// Hooks up the open/close parts, the popup and the layout root of the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The open part reacts to a left mouse button release; the close part uses Click when
            // it is a Button, because a Button handles the mouse-up itself.
            var open = this.GetTemplateChild(PART_OPEN) as UIElement;
            if (open != null)
                open.MouseLeftButtonUp += (s, e) => ManualOpenClose();

            var close = this.GetTemplateChild(PART_CLOSE) as UIElement;
            if (close != null)
            {
                if (close is Button)
                    ((Button)close).Click += (s, e) => ManualOpenClose();
                else
                    close.MouseLeftButtonUp += (s, e) => ManualOpenClose();
            }

            // Without a popup part, Popup stays null and IsMouseOverTolerant only looks at the
            // control and the drag flag.
            var popup = this.GetTemplateChild(PART_POPUP) as UIElement;
            if (popup != null)
                this.Popup = popup;

            LayoutRoot = this.GetTemplateChild(PART_LAYOUTROOT) as UIElement;
            if (LayoutRoot == null)
                throw new InvalidOperationException(Localize.Me("Please specify a LayoutRoot."));

            // Re-evaluates ShowPopup whenever the root becomes visible or hidden, for example when
            // its containing pane opens.
            LayoutRoot.IsVisibleChanged += (s, e) => { RefreshPositionAndVisibility(); };

            // Applies the state reached before the template existed, without transitions; HoldOpen
            // has no visual state, so it is shown as Open.
            if (this.InternalState == LayoutDropTargetState.HoldOpen)
                VisualStateManager.GoToState(this, LayoutDropTargetState.Open.ToString(), false);
            else
                VisualStateManager.GoToState(this, InternalState.ToString(), false);
        }

        private static void OwnerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var area = sender as LayoutDropSensitiveArea;
            if (area != null)
                area.RefreshContent();
        }

        /// <summary>
        /// Passes the owner control on to the drop target view model of the new content.
        /// </summary>
        protected override void OnContentChanged(
            object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // New content may have a different view model, so the owner is passed on again.
            RefreshContent();
        }
        private void RefreshContent()
        {
            if (DropArea != null)
                DropArea.OwnerControl = this.OwnerControl;
        }

        #endregion

        #region Drag-drop behavior

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // A plain mouse hover only highlights the area; passing false keeps it from opening by
            // itself.
            Enter(false);
        }
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            // Turning AllowDrop off while a drop is refused makes the drag show no drop;
            // OnDragLeave turns it back on.
            this.AllowDrop = IsDropAllowed;

            if (IsDropAllowed)
                Messenger.Default.Send(new LayoutDragEnteredMessage(MyId));
            else
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }

            IsDragOver = true;

            // Starts the automatic open timer only when a drop is allowed.
            Enter(IsDropAllowed);

        }
        protected override void OnDragLeave(DragEventArgs e)
        {
            // Restores AllowDrop before the base call, so the area keeps getting drag events for
            // later drags.
            this.AllowDrop = true;
            base.OnDragLeave(e);

            IsDragOver = false;

            // Every area on the current screen, this one included, handles this message by running
            // TrySetActive again.
            Messenger.Default.Send(new LayoutDragLeftMessage(MyId));

            // Closing waits for the CLOSE_DELAY timer, in case the drag re-enters or moves onto
            // the popup.
            DelayedLeave();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            DelayedLeave();
        }
        /// <summary>
        /// Handles the drop in the tunneling stage and always marks it handled, so the paired
        /// bubbling Drop event arrives already handled.
        /// </summary>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            if (IsDropAllowed)
            {
                base.OnDrop(e);

                // Only data carried in a ReportConfiguratorDDContainer is accepted; other drags
                // are marked handled and ignored.
                if (this.Content != null &&
                    this.Content is FrameworkElement &&
                    this.DropArea != null && e.Data.GetDataPresent(typeof(ReportConfiguratorDDContainer)))
                {
                    bool valid = false;
                    ReportConfiguratorItem draggedItem =
                        (e.Data.GetData(typeof(ReportConfiguratorDDContainer)) as ReportConfiguratorDDContainer).Data;

                    // When the drop lands on an element whose DataContext is a Block, that block's
                    // Position is passed; otherwise -1 is passed.
                    if (e.OriginalSource != null
                        && e.OriginalSource is FrameworkElement
                        && ((FrameworkElement)e.OriginalSource).DataContext != null
                        && ((FrameworkElement)e.OriginalSource).DataContext is BoardSharedStructures.Block)
                        valid = DropArea.ContentDropped(draggedItem, ((BoardSharedStructures.Block)((FrameworkElement)e.OriginalSource).DataContext).Position);
                    else
                        valid = DropArea.ContentDropped(draggedItem, -1);

                    // An accepted drop opens the area without holding it open, unless it is
                    // already open or held open.
                    if (!(this.InternalState == LayoutDropTargetState.Open || this.InternalState == LayoutDropTargetState.HoldOpen))
                        if (valid)
                            this.Open(false);

                    // The view model is told the layout changed only for an accepted drop on an
                    // area that has an owner.
                    if (valid && this.OwnerControl != null)
                        DropArea.LayoutEdited();
                }
            }
            e.Handled = true;
            IsDragOver = false;
        }

        #endregion

        #region Animations

        /// <summary>
        /// Only one closing timer is pending at a time; further leaves within CLOSE_DELAY reuse it.
        /// At the tick, only the MouseOver and Open states fall back, so HoldOpen survives leaving.
        /// </summary>
        private void DelayedLeave()
        {
            if (ClosingTimer == null)
            {
                ClosingTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(CLOSE_DELAY) };
                ClosingTimer.Tick += (s, e) =>
                {
                    ClosingTimer.Stop();
                    ClosingTimer = null;

                    if (IsMouseOverTolerant == false
                        && (this.InternalState == LayoutDropTargetState.MouseOver
                            || this.InternalState == LayoutDropTargetState.Open))
                    {
                        ChangeState(IsActive ? LayoutDropTargetState.Active : LayoutDropTargetState.Normal);
                    }
                };
                ClosingTimer.Start();
            }
        }

        private bool IsMouseReallyOver()
        {
            // Hit tests at the pointer position and reports whether the topmost visual hit is the
            // popup part.
            var result = System.Windows.Media.VisualTreeHelper.HitTest(this, Mouse.GetPosition(this));
            return result.VisualHit == Popup;
        }

        private void Enter(bool autoOpenAfterDelay)
        {
            // Only Normal and Active areas react to entering; an area that is already open or held
            // open keeps its state.
            if (this.InternalState == LayoutDropTargetState.Normal || this.InternalState == LayoutDropTargetState.Active)
            {
                this.ChangeState(LayoutDropTargetState.MouseOver);
                if (autoOpenAfterDelay)
                    DelayedOpen();
            }
        }

        private void DelayedOpen()
        {
            // After OPEN_DELAY the area opens only if the pointer or drag is still over it and the
            // state is still MouseOver. If the drag leaves after 600 ms and the close timer has
            // already returned the area to Active, nothing opens.
            if (OpeningTimer == null)
            {
                OpeningTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(OPEN_DELAY) };
                OpeningTimer.Tick += (s, e) =>
                {
                    OpeningTimer.Stop();
                    OpeningTimer = null;
                    if (IsMouseOverTolerant && this.InternalState == LayoutDropTargetState.MouseOver)
                        Open(false);
                };
                OpeningTimer.Start();
            }
        }

        #endregion

        #region States and Visual States

        /// <summary>
        /// If the user clicks the close button manually, by dismissing the popup when it's
        /// open we can use it as a way to lock the open behavior on without worrying about
        /// auto-close behavior interfering.
        /// </summary>
        private void ManualOpenClose()
        {
            // Clicking a part toggles the area. Opening by click gives HoldOpen, which
            // DelayedLeave ignores, so the area stays open until it is clicked again, another area
            // opens, or it is reset.
            if (this.InternalState == LayoutDropTargetState.Open ||
                this.InternalState == LayoutDropTargetState.HoldOpen)
                Close();
            else
                // Don't allow them to exit
                this.Open(true);
        }

        private void Open(bool holdOpen)
        {
            // Lets the view model refresh before it is displayed.
            if (DropArea != null)
                DropArea.Refresh();

            // Setting ShowPopup false and then true makes bindings see a change even when it was
            // already true, since a dependency property only notifies when its value differs.
            this.ShowPopup = false;
            this.ShowPopup = true;

            // The visual state is always Open, while the internal state records whether the open
            // is held.
            this.ChangeState(LayoutDropTargetState.Open, (holdOpen ? LayoutDropTargetState.HoldOpen : LayoutDropTargetState.Open));

            // The other areas handle this message by closing.
            Messenger.Default.Send(new LayoutDragOpenedMessage(MyId));
        }
        private void Close()
        {
            this.ChangeState(IsActive ? LayoutDropTargetState.Active : LayoutDropTargetState.Normal);
        }

        /// <summary>
        /// Clears IsActive and resets only an Active area; an area under the pointer or open keeps
        /// its state until it is left or closed.
        /// </summary>
        private void SetInactive()
        {
            IsActive = false;
            if (this.InternalState == LayoutDropTargetState.Active)
                ChangeState(LayoutDropTargetState.Normal);
        }
        private void TrySetActive(ReportConfiguratorItem draggedObject)
        {
            // Re-enables drops for a new drag before droppability is evaluated.
            this.AllowDrop = true;
            LastDraggedObject = draggedObject;
            TrySetActive();
        }
        private void TrySetActive()
        {
            // Requests the popup first, whether or not this area accepts the item.
            Show();

            IsDropAllowed = CanBecomeActive(LastDraggedObject);

            // Only a Normal area is highlighted as Active; an area already hovered or open keeps
            // its state, and IsActive stays unchanged.
            if (this.InternalState == LayoutDropTargetState.Normal && IsDropAllowed)
            {
                this.ChangeState(LayoutDropTargetState.Active);
                IsActive = true;
            }
        }

        /// <summary>
        /// Check with the view model to see if this component is allowed.
        /// </summary>
        /// <param name="draggedItem"></param>
        /// <returns></returns>
        private bool CanBecomeActive(ReportConfiguratorItem draggedItem)
        {
            // With no view model to ask, any item is accepted.
            if (DropArea == null)
                return true;
            return DropArea.CanDropItem(draggedItem);
        }

        private void InvalidateDropArea()
        {
            // Resets the view model's droppability before TrySetActive evaluates a new drag.
            if (DropArea != null)
                DropArea.ResetDroppability();
        }

        /// <summary>
        /// Unregisters the same nine message types the constructor registers, disposes the content
        /// if it is IDisposable, and detaches it.
        /// </summary>
        public void Dispose()
        {
            Messenger.Default.Unregister<LayoutDragStartedMessage>(this);
            Messenger.Default.Unregister<LayoutDragEnteredMessage>(this);
            Messenger.Default.Unregister<LayoutDragOpenedMessage>(this);
            Messenger.Default.Unregister<LayoutDragLeftMessage>(this);
            Messenger.Default.Unregister<LayoutDragCompletedMessage>(this);
            Messenger.Default.Unregister<ShowLayoutDropTargetsMessage>(this);
            Messenger.Default.Unregister<LayoutRefreshingMessage>(this);
            Messenger.Default.Unregister<ScreenRefreshingMessage>(this);
            Messenger.Default.Unregister<InvalidateLayoutDropTargetPositionMessage>(this);
            if (Content != null && Content is IDisposable)
                ((IDisposable)Content).Dispose();
            Content = null;
        }

        private void ChangeState(LayoutDropTargetState newState)
        {
            // Uses the same value for the visual and internal state.
            ChangeState(newState, newState);
        }

        /// <summary>
        /// Internal states are slightly different than visual states...
        /// For example, when you click the button it needs to stay open, but
        /// VisualStates is where one automatically returns to "normal" it probably
        /// makes the look and feel more complicated if VisualStates has to do both at once.
        /// </summary>
        /// <param name="newVisualState"></param>
        /// <param name="newInternalState"></param>
        private void ChangeState(LayoutDropTargetState newVisualState, LayoutDropTargetState newInternalState)
        {
            // The internal state is stored first, then the visual state is applied with
            // transitions.
            this.InternalState = newInternalState;
            VisualStateManager.GoToState(this, newVisualState.ToString(), true);
        }


        #endregion


        /// <summary>
        /// Every handler runs on messenger broadcasts, so the screen checks limit drag activation,
        /// reset and showing to areas whose owner belongs to the current screen.
        /// </summary>
        public LayoutDropSensitiveArea()
        {
            Messenger.Default.Register<LayoutDragStartedMessage>(
                this,
                m =>
                {
                    if (IsOnCurrentScreen)
                    {
                        // Droppability is reset before TrySetActive recomputes IsDropAllowed for
                        // the new dragged item.
                        InvalidateDropArea();
                        TrySetActive(m.DraggedObject);
                    }
                }
            );
            Messenger.Default.Register<LayoutDragEnteredMessage>(
                this,
                m =>
                {
                    // Entering another area removes this one's Active highlight.
                    if (m.ControlId != this.MyId)
                        SetInactive();
                }
            );
            Messenger.Default.Register<LayoutDragOpenedMessage>(
                this,
                m =>
                {
                    // Only one area stays open: another area opening closes this one, even when it
                    // is held open.
                    if (m.ControlId != this.MyId)
                        Close();
                }
            );
            Messenger.Default.Register<LayoutDragLeftMessage>(
                this,
                m =>
                {
                    if (IsOnCurrentScreen)
                        TrySetActive();
                }
            );
            Messenger.Default.Register<LayoutDragCompletedMessage>(
                this,
                m =>
                {
                    // A completed drag deactivates areas on every screen, without the screen
                    // check.
                    SetInactive();
                }
            );
            Messenger.Default.Register<ShowLayoutDropTargetsMessage>(
                this,
                m =>
                {
                    if (IsOnCurrentScreen)
                        Show();
                }
            );
            Messenger.Default.Register<LayoutRefreshingMessage>(
                this,
                m =>
                {
                    HideAndReset(m);
                }
            );
            Messenger.Default.Register<ScreenRefreshingMessage>(
                this,
                m =>
                {
                    HideAndReset(m);
                }
            );
            Messenger.Default.Register<InvalidateLayoutDropTargetPositionMessage>(
                this,
                m =>
                {
                    // ForceIsActive skips the main window activity test. Any exception during the
                    // refresh is swallowed, so the broadcast goes on to the other areas.
                    try
                    {
                        if (m.ForceIsActive)
                        {
                            RefreshPositionAndVisibility(true, m.DelayNeeded);
                        }
                        else
                        {
                            RefreshPositionAndVisibility(IsMainWindowActive(), m.DelayNeeded);
                        }
                    }
                    catch
                    {
                    }
                }
            );
            // A new area starts in Normal; the state is applied again without transitions once the
            // template exists.
            ChangeState(LayoutDropTargetState.Normal);
        }

        private bool IsOnCurrentScreen
        {
            get
            {
                // False when no owner is set or no current screen exists; drag start, drag left,
                // show and reset messages are then ignored.
                return OwnerControl != null
                        && BoardContext.Current.CurrentScreen != null 
                        && OwnerControl.OwnerScreen == BoardContext.Current.CurrentScreen.Guid;
            }
        }

        private void HideAndReset(ScreenRefreshingMessage m)
        {
            if (IsOnCurrentScreen)
                HideAndReset();
        }
        private void HideAndReset(LayoutRefreshingMessage m)
        {
            // An empty ControlId resets every area on the current screen; otherwise only areas
            // whose owner has that ID.
            if (IsOnCurrentScreen && (m.ControlId == Guid.Empty || this.OwnerControl.ID == m.ControlId))
                HideAndReset();
        }
        private void HideAndReset()
        {
            // Returns to Normal, withdraws the popup request, and refreshes, which sets ShowPopup
            // false.
            ChangeState(LayoutDropTargetState.Normal);
            ShouldShowPopup = false;
            RefreshPositionAndVisibility();
        }
        private void Show()
        {
            // Requests the popup and re-evaluates it at once; the popup still appears only when
            // the area lies inside the active main window.
            ShouldShowPopup = true;
            RefreshPositionAndVisibility();
        }

    }
}
