/*
 * Adds five drag handles to a WPF element, one on each corner and one in the middle, and turns
 * their drags into size and position changes. The abstract base builds the thumbs, places them in
 * ArrangeOverride, and passes each DragDelta through EnforceSize and then to the edge methods that
 * match its corner. The middle handle moves the element by changing its margin. The two subclasses
 * store position differently: the Canvas version moves Canvas.Left and Canvas.Top, and the Grid
 * version moves the left and top margins. Every edge method keeps the size at least as large as
 * the dragged thumb.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace TelriVio
{
    public abstract class ResizingAdorner : Adorner, IResizingAdorner
    {
        // Thumbs used as the resize and move handles.
        protected Thumb topLeft, topRight, bottomLeft, bottomRight, center;


        // To store and manage the adorner's visual children.
        VisualCollection visualChildren;

        // Initialize the ResizingAdorner.
        public ResizingAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // This must exist before BuildAdornerCorner runs, because each new thumb is added to
            // it. Passing this makes the collection's items visual children of the adorner.
            visualChildren = new VisualCollection(this);

            // The cursors match the diagonal each corner drags along, and the middle handle gets
            // the four-way move cursor. Thumbs are added in this order, so the middle one is added
            // last and draws above the others where they overlap.
            BuildAdornerCorner(ref topLeft, Cursors.SizeNWSE);
            BuildAdornerCorner(ref topRight, Cursors.SizeNESW);
            BuildAdornerCorner(ref bottomLeft, Cursors.SizeNESW);
            BuildAdornerCorner(ref bottomRight, Cursors.SizeNWSE);
            BuildAdornerCorner(ref center, Cursors.ScrollAll);

            // Handlers are attached only after all five thumbs exist. Every handler checks its
            // sender and the adorned element before doing any work.
            bottomLeft.DragDelta += new DragDeltaEventHandler(HandleBottomLeft);
            bottomRight.DragDelta += new DragDeltaEventHandler(HandleBottomRight);
            topLeft.DragDelta += new DragDeltaEventHandler(HandleTopLeft);
            topRight.DragDelta += new DragDeltaEventHandler(HandleTopRight);
            center.DragDelta += new DragDeltaEventHandler(HandleCenter);
        }


        // Handler for resizing from the bottom-right.
        void HandleBottomRight(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = this.AdornedElement as FrameworkElement;
            Thumb hitThumb = sender as Thumb;

            if (adornedElement == null || hitThumb == null) return;
            // EnforceSize must run before the edge methods because they add the delta to Width and
            // Height. An automatic size is NaN, and it would stay NaN after any arithmetic.
            EnforceSize(adornedElement);

            // In both subclasses the right and bottom edges only change Width and Height, so the
            // top-left corner stays put. For example, size 100 by 60 with a drag of (+15, -5)
            // becomes 115 by 55.
            ResizeRightSide(adornedElement, args.HorizontalChange, hitThumb);
            ResizeBottomSide(adornedElement, args.VerticalChange, hitThumb);
        }


        // Handler for resizing from the bottom-left.
        void HandleBottomLeft(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = this.AdornedElement as FrameworkElement;
            Thumb hitThumb = sender as Thumb;

            if (adornedElement == null || hitThumb == null) return;
            EnforceSize(adornedElement);

            // The horizontal part moves the left edge and changes the width by the opposite
            // amount, so the right edge stays where it was. The vertical part only changes Height.
            ResizeLeftSide(adornedElement, args.HorizontalChange, hitThumb);
            ResizeBottomSide(adornedElement, args.VerticalChange, hitThumb);
        }


        // Handler for resizing from the top-right.
        void HandleTopRight(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = this.AdornedElement as FrameworkElement;
            Thumb hitThumb = sender as Thumb;

            if (adornedElement == null || hitThumb == null) return;
            EnforceSize(adornedElement);

            // The vertical part moves the top edge and changes the height by the opposite amount,
            // so the bottom edge stays fixed. The horizontal part only changes Width.
            ResizeRightSide(adornedElement, args.HorizontalChange, hitThumb);
            ResizeTopSide(adornedElement, args.VerticalChange, hitThumb);
        }


        // Handler for resizing from the top-left.
        void HandleTopLeft(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = this.AdornedElement as FrameworkElement;
            Thumb hitThumb = sender as Thumb;

            if (adornedElement == null || hitThumb == null) return;
            EnforceSize(adornedElement);

            // Both edge methods move position and size together. The bottom-right corner stays
            // fixed while the top-left follows the pointer, until the minimum size is reached.
            ResizeLeftSide(adornedElement, args.HorizontalChange, hitThumb);
            ResizeTopSide(adornedElement, args.VerticalChange, hitThumb);
        }

        /// <summary>
        /// Moves the element without resizing it by adding the drag to its left and top margins;
        /// the right and bottom margins become zero. On a Canvas this offset adds to Canvas.Left
        /// and Canvas.Top rather than replacing them.
        /// </summary>
        protected void HandleCenter(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = this.AdornedElement as FrameworkElement;
            Thumb hitThumb = sender as Thumb;

            if (adornedElement == null || hitThumb == null) return;
            // Fixing an automatic size first matters where the element would otherwise stretch to
            // fill its slot. It means a margin change shifts the element instead of shrinking it.
            EnforceSize(adornedElement);

            adornedElement.Margin = new Thickness(adornedElement.Margin.Left + args.HorizontalChange, adornedElement.Margin.Top + args.VerticalChange, 0, 0);
        }

        // Arrange the Adorners.
        protected override Size ArrangeOverride(Size finalSize)
        {
            // desiredWidth and desiredHeight are the width and height of the element that's being adorned.  
            // These will be used to place the ResizingAdorner at the corners of the element.
            double desiredWidth = ((FrameworkElement)AdornedElement).ActualWidth;
            // The direct casts throw if the adorned element is not a FrameworkElement, unlike the
            // handlers, which just return.
            double desiredHeight = ((FrameworkElement)AdornedElement).ActualHeight;
            double adornerWidth = this.DesiredSize.Width;
            double adornerHeight = this.DesiredSize.Height;

            // Each handle gets a rectangle the size of the adorner's DesiredSize, centred on its
            // corner or on the element's middle. For an element 200 by 100 and a 10 by 10 size,
            // top-right starts at (195, -5) and the middle one at (95, 45).
            topLeft.Arrange(new Rect(-adornerWidth / 2, -adornerHeight / 2, adornerWidth, adornerHeight));
            topRight.Arrange(new Rect(desiredWidth - adornerWidth / 2, -adornerHeight / 2, adornerWidth, adornerHeight));
            bottomLeft.Arrange(new Rect(-adornerWidth / 2, desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));
            bottomRight.Arrange(new Rect(desiredWidth - adornerWidth / 2, desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));
            center.Arrange(new Rect(desiredWidth / 2 - adornerWidth / 2, desiredHeight / 2 - adornerHeight / 2, adornerWidth, adornerHeight));

            // Return the final size.
            return finalSize;
        }

        /// <summary>
        /// An existing thumb is left alone and not added twice, so each field ends up with exactly
        /// one thumb in visualChildren. The ref parameter lets the method assign whichever field it
        /// is given.
        /// </summary>
        private void BuildAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor)
        {
            if (cornerThumb != null)
                return;

            cornerThumb = new Thumb();

            // Set some arbitrary visual characteristics.
            cornerThumb.Cursor = customizedCursor;
            // After layout, this fixed size is the DesiredSize that the edge methods use as the
            // minimum width and height.
            cornerThumb.Height = cornerThumb.Width = 10;
            cornerThumb.Opacity = 0.4;
            cornerThumb.Background = new SolidColorBrush(Colors.LimeGreen);

            // Adding the thumb here is what makes it rendered and hit-testable, through
            // VisualChildrenCount and GetVisualChild.
            visualChildren.Add(cornerThumb);
        }

        /// <summary>
        /// Turns an automatic Width or Height into the measured size so that later arithmetic has a
        /// number to work with. Equals is used because NaN == NaN is false, while
        /// double.NaN.Equals(double.NaN) is true.
        /// </summary>
        private void EnforceSize(FrameworkElement adornedElement)
        {
            if (adornedElement.Width.Equals(double.NaN))
                adornedElement.Width = adornedElement.DesiredSize.Width;
            if (adornedElement.Height.Equals(double.NaN))
                adornedElement.Height = adornedElement.DesiredSize.Height;

            // Only a FrameworkElement parent counts; with any other parent, MaxWidth and MaxHeight
            // keep their previous values. The caps are recomputed on every drag, so they follow
            // the parent's current size.
            FrameworkElement parent = adornedElement.Parent as FrameworkElement;
            if (parent != null)
            {
                adornedElement.MaxHeight = parent.ActualHeight;
                adornedElement.MaxWidth = parent.ActualWidth;
            }
        }

        protected override int VisualChildrenCount
        {
            // Together with GetVisualChild, this is how WPF layout and rendering reach the thumbs.
            get { return visualChildren.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index must be between 0 and VisualChildrenCount - 1, or the collection throws.
            return visualChildren[index];
        }         

        /// <summary>
        /// Each edge method gets the drag amount for its axis (positive means right or down) and
        /// the thumb whose size sets the minimum. Subclasses decide where the element's position is
        /// stored.
        /// </summary>
        public abstract void ResizeLeftSide(FrameworkElement element, double delta, Thumb hitThumb);
        public abstract void ResizeRightSide(FrameworkElement element, double delta, Thumb hitThumb);
        public abstract void ResizeTopSide(FrameworkElement element, double delta, Thumb hitThumb);
        public abstract void ResizeBottomSide(FrameworkElement element, double delta, Thumb hitThumb);
    }

    /// <summary>
    /// Positions the element with Canvas.Left and Canvas.Top, so it fits an element whose parent is
    /// a Canvas.
    /// </summary>
    public class ResizingAdornerForCanvasContainer : ResizingAdorner
    {
        public ResizingAdornerForCanvasContainer(UIElement adornedElement)
            : base(adornedElement)
        {         
        }

        public override void ResizeLeftSide(FrameworkElement adornedElement, double delta, Thumb hitThumb)
        {
            // Width never shrinks below the thumb's size. The left edge moves by the drag amount
            // but no further than the point that keeps that minimum width, measured on the width
            // before the drag. Example: Left 100, width 40, thumb 10, delta 50 gives
            // min(130, 150) = 130 and width 10.
            Canvas.SetLeft(adornedElement, System.Math.Min(Canvas.GetLeft(adornedElement) + adornedElement.Width - hitThumb.DesiredSize.Width, Canvas.GetLeft(adornedElement) + delta));
            // Width changes opposite to the drag: dragging left by 20 (delta -20) adds 20 to the
            // width.
            adornedElement.Width = System.Math.Max(hitThumb.DesiredSize.Width, adornedElement.Width + delta * (-1));
        }

        public override void ResizeRightSide(FrameworkElement adornedElement, double delta, Thumb hitThumb)
        {
            // Example: width 40, thumb 10 and delta -35 give max(10, 5) = 10, so the right edge
            // stops at the minimum width.
            adornedElement.Width = System.Math.Max(hitThumb.DesiredSize.Width, adornedElement.Width + delta);
        }

        public override void ResizeTopSide(FrameworkElement adornedElement, double delta, Thumb hitThumb)
        {
            // Follows the left-side rule on the vertical axis. Top 50, height 30, thumb 10 and
            // delta -10 give Top 40 and height 40, so the bottom edge stays at 80.
            Canvas.SetTop(adornedElement, System.Math.Min(Canvas.GetTop(adornedElement) + adornedElement.Height - hitThumb.DesiredSize.Height, Canvas.GetTop(adornedElement) + delta));
            adornedElement.Height = System.Math.Max(hitThumb.DesiredSize.Height, adornedElement.Height + delta * (-1));
        }

        public override void ResizeBottomSide(FrameworkElement adornedElement, double delta, Thumb hitThumb)
        {
            adornedElement.Height = System.Math.Max(hitThumb.DesiredSize.Height, adornedElement.Height + delta);
        }


    }

    /// <summary>
    /// Positions the element through its left and top margins, for an element inside a Grid. Every
    /// margin it writes has Right and Bottom set to zero.
    /// </summary>
    public class ResizingAdornerForGridContainer : ResizingAdorner
    {
        public ResizingAdornerForGridContainer(System.Windows.UIElement adornedElement)
            : base(adornedElement)
        {
            
        }

        public override void ResizeBottomSide(FrameworkElement adornedElement, double delta, Thumb hitThumb)
        {
            // Height grows with a downward drag and never goes below the thumb's height.
            adornedElement.Height = System.Math.Max(delta + adornedElement.Height, hitThumb.DesiredSize.Height);
        }

        public override void ResizeTopSide(FrameworkElement adornedElement, double delta, Thumb hitThumb)
        {
            // Uses the height before the drag, so the top edge stops where the minimum height is
            // reached, as on the Canvas version.
            adornedElement.Margin = new Thickness(adornedElement.Margin.Left, System.Math.Min(adornedElement.Margin.Top + adornedElement.Height - hitThumb.DesiredSize.Height, adornedElement.Margin.Top + delta), 0, 0);
            adornedElement.Height = System.Math.Max(adornedElement.Height - delta, hitThumb.DesiredSize.Height);
        }      

        public override void ResizeLeftSide(FrameworkElement adornedElement, double delta, Thumb hitThumb)
        {
            // The margin is computed from the width before it changes. Margin.Left 20, width 50,
            // thumb 10 and delta -15 give min(60, 5) = 5 and width 65, so the right edge stays at
            // 70.
            adornedElement.Margin = new Thickness(System.Math.Min(adornedElement.Margin.Left + adornedElement.Width - hitThumb.DesiredSize.Width, adornedElement.Margin.Left + delta), adornedElement.Margin.Top, 0, 0);
            adornedElement.Width = System.Math.Max(adornedElement.Width - delta, hitThumb.DesiredSize.Width);
        }    

        public override void ResizeRightSide(FrameworkElement adornedElement, double delta, Thumb hitThumb)
        {
            adornedElement.Width = System.Math.Max(adornedElement.Width + delta, hitThumb.DesiredSize.Width);
        }          

    }
}
