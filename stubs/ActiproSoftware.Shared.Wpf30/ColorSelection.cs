// Stand-in for the Actipro SpectrumColorPicker (vendor library not served by any registry): a saturation/brightness square and a hue bar that pick a colour.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ActiproSoftware.Windows.Media;

namespace ActiproSoftware.Windows.Controls.ColorSelection
{
    public class SpectrumColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(SpectrumColorPicker),
            new FrameworkPropertyMetadata(Colors.Transparent, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly DependencyProperty AProperty = DependencyProperty.Register(
            "A", typeof(byte), typeof(SpectrumColorPicker), new FrameworkPropertyMetadata((byte)0, OnAChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(SpectrumColorPicker));

        private const double Size = 160;
        private readonly Grid spectrum = new Grid { Width = Size, Height = Size };
        private readonly Grid hueBar = new Grid { Width = 20, Height = Size, Margin = new Thickness(6, 0, 0, 0) };
        private readonly Ellipse marker = new Ellipse { Width = 10, Height = 10, StrokeThickness = 2 };
        private readonly Rectangle hueMarker = new Rectangle { Width = 20, Height = 3, Fill = Brushes.White, Stroke = Brushes.Black, StrokeThickness = 1 };
        private double hue, saturation, value;
        private bool picking;

        public SpectrumColorPicker()
        {
            var markerLayer = new Canvas { ClipToBounds = true };
            markerLayer.Children.Add(marker);
            spectrum.Children.Add(new Rectangle { Fill = new LinearGradientBrush(Colors.White, Color.FromArgb(0, 255, 255, 255), 0) });
            spectrum.Children.Add(new Rectangle { Fill = new LinearGradientBrush(Color.FromArgb(0, 0, 0, 0), Colors.Black, 90) });
            spectrum.Children.Add(markerLayer);
            HookMouse(spectrum, p =>
            {
                saturation = Clamp(p.X / Size);
                value = 1 - Clamp(p.Y / Size);
            });

            var hueStops = new GradientStopCollection();
            for (int i = 0; i <= 6; i++)
            {
                hueStops.Add(new GradientStop(HsvColor.ToColor(255, i * 60 % 360, 1, 1), i / 6.0));
            }
            var hueLayer = new Canvas { ClipToBounds = true };
            hueLayer.Children.Add(hueMarker);
            hueBar.Background = new LinearGradientBrush(hueStops, new Point(0, 0), new Point(0, 1));
            hueBar.Children.Add(hueLayer);
            HookMouse(hueBar, p => hue = Math.Min(Clamp(p.Y / Size) * 360, 359.9));

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(spectrum);
            panel.Children.Add(hueBar);
            Content = panel;
            UpdateVisuals();
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public byte A
        {
            get { return (byte)GetValue(AProperty); }
            set { SetValue(AProperty, value); }
        }

        public Brush SelectedColorBrush
        {
            get { return new SolidColorBrush(SelectedColor); }
        }

        private void HookMouse(FrameworkElement area, Action<Point> pick)
        {
            MouseEventHandler move = (s, e) =>
            {
                if (area.IsMouseCaptured)
                {
                    pick(e.GetPosition(area));
                    picking = true;
                    SelectedColor = HsvColor.ToColor(SelectedColor.A, hue, saturation, value);
                    picking = false;
                    UpdateVisuals();
                }
            };
            area.MouseLeftButtonDown += (s, e) =>
            {
                area.CaptureMouse();
                move(s, e);
                e.Handled = true;
            };
            area.MouseMove += move;
            area.MouseLeftButtonUp += (s, e) => area.ReleaseMouseCapture();
        }

        private void UpdateVisuals()
        {
            spectrum.Background = new SolidColorBrush(HsvColor.ToColor(255, hue, 1, 1));
            marker.Stroke = value > 0.5 && saturation < 0.5 ? Brushes.Black : Brushes.White;
            Canvas.SetLeft(marker, saturation * Size - marker.Width / 2);
            Canvas.SetTop(marker, (1 - value) * Size - marker.Height / 2);
            Canvas.SetTop(hueMarker, hue / 360 * Size - hueMarker.Height / 2);
        }

        private static double Clamp(double fraction)
        {
            return Math.Max(0, Math.Min(1, fraction));
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (SpectrumColorPicker)d;
            var color = (Color)e.NewValue;
            picker.A = color.A;
            if (!picker.picking)
            {
                double h;
                HsvColor.FromColor(color, out h, out picker.saturation, out picker.value);
                if (picker.saturation > 0 && picker.value > 0)
                {
                    picker.hue = h;
                }
                picker.UpdateVisuals();
            }
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, color, SelectedColorChangedEvent));
        }

        private static void OnAChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (SpectrumColorPicker)d;
            var color = picker.SelectedColor;
            color.A = (byte)e.NewValue;
            picker.SelectedColor = color;
        }
    }
}
