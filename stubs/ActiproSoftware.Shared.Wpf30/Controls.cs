// Stand-in for the Actipro shared controls (vendor library not served by any registry): an Expander that fades its content in, a ProgressBar, and a ContentControl with a resize grip.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/shared", "ActiproSoftware.Windows.Controls")]

namespace ActiproSoftware.Windows.Controls
{
    public class AnimatedExpander : Expander
    {
        protected override void OnExpanded()
        {
            base.OnExpanded();
            var content = Content as UIElement;
            if (content != null)
            {
                content.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));
            }
        }
    }

    public class AnimatedProgressBar : ProgressBar
    {
    }

    public class ResizableContentControl : ContentControl
    {
        public ResizableContentControl()
        {
            var grip = new FrameworkElementFactory(typeof(Thumb));
            grip.SetValue(WidthProperty, 8.0);
            grip.SetValue(HeightProperty, 8.0);
            grip.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            grip.SetValue(VerticalAlignmentProperty, VerticalAlignment.Bottom);
            grip.SetValue(CursorProperty, Cursors.SizeNWSE);
            grip.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnGripDragDelta));

            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(presenter);
            root.AppendChild(grip);
            Template = new ControlTemplate(typeof(ResizableContentControl)) { VisualTree = root };
        }

        private void OnGripDragDelta(object sender, DragDeltaEventArgs e)
        {
            Width = Math.Max(MinWidth, ActualWidth + e.HorizontalChange);
            Height = Math.Max(MinHeight, ActualHeight + e.VerticalChange);
        }
    }
}
