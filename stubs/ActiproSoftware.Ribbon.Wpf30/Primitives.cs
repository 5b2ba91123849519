// Stand-in for the Actipro ribbon primitives (vendor library not served by any registry): a WPF Button that shows a label and image and raises ExecuteRoutedEventArgs clicks, and a ListBox-based gallery that reports item clicks.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Controls.Commands;
using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives
{
    public class ButtonBase : System.Windows.Controls.Button
    {
        public static readonly new RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(EventHandler<ExecuteRoutedEventArgs>), typeof(ButtonBase));

        public static readonly RoutedEvent PreviewClickEvent = EventManager.RegisterRoutedEvent(
            "PreviewClick", RoutingStrategy.Tunnel, typeof(EventHandler<ExecuteRoutedEventArgs>), typeof(ButtonBase));

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            "Label", typeof(string), typeof(ButtonBase), new FrameworkPropertyMetadata(null, OnDisplayChanged));

        public static readonly DependencyProperty ImageSourceSmallProperty = DependencyProperty.Register(
            "ImageSourceSmall", typeof(ImageSource), typeof(ButtonBase), new FrameworkPropertyMetadata(null, OnDisplayChanged));

        public static readonly DependencyProperty ImageSourceLargeProperty = DependencyProperty.Register(
            "ImageSourceLarge", typeof(ImageSource), typeof(ButtonBase), new FrameworkPropertyMetadata(null, OnDisplayChanged));

        private object generatedContent;

        static ButtonBase()
        {
            CommandProperty.OverrideMetadata(typeof(ButtonBase), new FrameworkPropertyMetadata(OnCommandPropertyChanged));
        }

        public new event EventHandler<ExecuteRoutedEventArgs> Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public event EventHandler<ExecuteRoutedEventArgs> PreviewClick
        {
            add { AddHandler(PreviewClickEvent, value); }
            remove { RemoveHandler(PreviewClickEvent, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public ImageSource ImageSourceSmall
        {
            get { return (ImageSource)GetValue(ImageSourceSmallProperty); }
            set { SetValue(ImageSourceSmallProperty, value); }
        }

        public ImageSource ImageSourceLarge
        {
            get { return (ImageSource)GetValue(ImageSourceLargeProperty); }
            set { SetValue(ImageSourceLargeProperty, value); }
        }

        internal virtual bool ShowsPopupArrow
        {
            get { return false; }
        }

        protected override void OnClick()
        {
            var preview = new ExecuteRoutedEventArgs(PreviewClickEvent, this);
            RaiseEvent(preview);
            if (preview.Handled)
            {
                return;
            }
            var click = new ExecuteRoutedEventArgs(ClickEvent, this);
            RaiseEvent(click);
            if (!click.Handled)
            {
                // Code that sees this control as a WPF Button listens to the WPF Click event.
                RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, this));
            }
            OnExecute();
        }

        // Runs the command; ribbon buttons pass their CommandParameter, checkable ones pass their state.
        protected virtual void OnExecute()
        {
            CommandHelper.Execute(Command, CommandParameter, CommandTarget ?? this);
        }

        protected virtual void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            UpdateContent();
        }

        // Shows the label and image, falling back to those of a RibbonCommand, unless Content was set.
        protected void UpdateContent()
        {
            if (Content != null && Content != generatedContent)
            {
                return;
            }
            var command = Command as RibbonCommand;
            string label = Label ?? (command != null ? command.Label : null);
            ImageSource image = ImageSourceSmall;
            double size = 16;
            if (image == null)
            {
                image = ImageSourceLarge;
                size = 32;
            }
            if (image == null && command != null)
            {
                image = command.ImageSourceSmall;
                size = 16;
                if (image == null)
                {
                    image = command.ImageSourceLarge;
                    size = 32;
                }
            }

            // This stub builds the button's look in code, as an image, a label and an arrow in a
            // StackPanel, where Actipro ribbon buttons get their look from the templates of their
            // theme.
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            if (image != null)
            {
                panel.Children.Add(new Image { Source = image, Width = size, Height = size, Margin = new Thickness(0, 0, label != null ? 4 : 0, 0) });
            }
            if (label != null)
            {
                panel.Children.Add(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center });
            }
            if (ShowsPopupArrow)
            {
                panel.Children.Add(new TextBlock { Text = " \u25BE", VerticalAlignment = VerticalAlignment.Center });
            }
            if (command != null && command.ScreenTipDescription != null && ToolTip == null)
            {
                panel.ToolTip = command.ScreenTipDescription;
            }
            generatedContent = panel;
            Content = panel;
        }

        private static void OnDisplayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ButtonBase)d).UpdateContent();
        }

        private static void OnCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ButtonBase)d).OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
        }
    }

    public class GalleryBase : ListBox
    {
        public static readonly RoutedEvent ItemClickEvent = EventManager.RegisterRoutedEvent(
            "ItemClick", RoutingStrategy.Bubble, typeof(EventHandler<ObjectItemRoutedEventArgs>), typeof(GalleryBase));

        public GalleryBase()
        {
            AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnItemMouseUp), true);
        }

        protected virtual void OnItemClick(object item)
        {
            RaiseEvent(new ObjectItemRoutedEventArgs(ItemClickEvent, this, item));
        }

        private void OnItemMouseUp(object sender, MouseButtonEventArgs e)
        {
            var container = ContainerFromElement(this, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (container != null)
            {
                OnItemClick(container.Content);
            }
        }
    }
}
