// Stand-in for the screen renderer (the page designer and the toolbox controls that screens are drawn
// with), which is not rebuilt: a canvas that holds a screen's controls at their places.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using BoardBaseClasses;
using BoardCapsuleManager;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardClientLibrary
{
    /// <summary>A screen drawn: its background, the controls of its template, and its controls placed by Canvas.Left and Canvas.Top.</summary>
    public partial class BoardPageDesigner : Canvas, IBoardPageDesigner, IBoardConfigurableControl, IDisposable
    {
        private readonly Screen _screen;
        private bool _loaded;
        private Brush _template;

        public BoardPageDesigner(Screen screen)
        {
            _screen = screen;
            foreach (var xaml in screen.ControlsXaml)
                Children.Add((UIElement)XamlReader.Parse(xaml));
            Background = string.IsNullOrEmpty(screen.BackgroundXaml) ? Brushes.White : (Brush)XamlReader.Parse(screen.BackgroundXaml);
            ShowTemplate(screen.TemplateXaml);
            _loaded = true;
            // A background set through the settings is the screen's (kept with it, as the background window sets it).
            ConfigurationProperties = new ControlConfigurationProperties { Background = Background };
            ConfigurationProperties.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Background" && ConfigurationProperties.Background != Background)
                    CapsuleManager.SetScreenBackground(screen, ConfigurationProperties.Background);
            };
        }

        public ControlConfigurationProperties ConfigurationProperties { get; private set; }

        IList IBoardPageDesigner.Children
        {
            get { return Children; }
        }

        public List<IBoardToolboxControl> AllChildren
        {
            get { return Children.OfType<IBoardToolboxControl>().ToList(); }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            if (_loaded)
                _screen.IsChanged = true;
        }

        /// <summary>The XAML of each control, as the screen keeps them.</summary>
        public List<string> SaveControls()
        {
            return Children.Cast<UIElement>().Select(XamlWriter.Save).ToList();
        }

        /// <summary>Draws the template's controls beneath the screen's own; null draws none.</summary>
        public void ShowTemplate(List<string> templateXaml)
        {
            _template = null;
            if (templateXaml != null)
            {
                var layer = new Canvas();
                foreach (var xaml in templateXaml)
                    layer.Children.Add((UIElement)XamlReader.Parse(xaml));
                layer.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                layer.Arrange(new Rect(layer.DesiredSize));
                _template = new VisualBrush(layer) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top };
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (_template != null)
                dc.DrawRectangle(_template, null, new Rect(0, 0, ActualWidth, ActualHeight));
        }

        public void Dispose()
        {
            _loaded = false;
            Children.Clear();
        }
    }

    /// <summary>The dotted grid shown beneath a screen in design mode.</summary>
    public class BoardRasterCanvas : Canvas
    {
        public const double Step = 10;

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            for (double x = 0; x < ActualWidth; x += Step)
                for (double y = 0; y < ActualHeight; y += Step)
                    dc.DrawRectangle(Brushes.LightGray, null, new Rect(x, y, 1, 1));
        }
    }

    /// <summary>The layer of a screen tab that shows the screen's template.</summary>
    public class BoardTemplateCanvas : Canvas
    {
    }

    public static partial class BoardClientUtils
    {
        public static Canvas GetRasterCanvas()
        {
            return new BoardRasterCanvas { Name = "rasterCanvas" };
        }

        /// <summary>The image at a path or pack URI.</summary>
        public static ImageSource GetImageFromPath(string path)
        {
            return (ImageSource)new ImageSourceConverter().ConvertFromString(path);
        }
    }

    /// <summary>True gives Visible, anything else Collapsed.</summary>
    public class BoolVisibilityCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }

    /// <summary>Zero (or no number) gives Collapsed, any other number Visible.</summary>
    public class ZeroDoubleCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double && (double)value != 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The back button's margin: the offset of the screen's transform.</summary>
    public class ScreenLayerButtonMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var matrix = value is Transform ? ((Transform)value).Value : Matrix.Identity;
            return new Thickness(matrix.OffsetX, matrix.OffsetY, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The shade below the screen's layer: the layer's height (first value) zoomed by the transform (second).</summary>
    public class ScreenLayerTopMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var matrix = values.Length > 1 && values[1] is Transform ? ((Transform)values[1]).Value : Matrix.Identity;
            return new Thickness(0, (values[0] is double ? (double)values[0] : 0) * matrix.M22, 0, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The shade right of the screen's layer: the layer's width (first value) zoomed by the transform (second).</summary>
    public class ScreenLayerLeftMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var matrix = values.Length > 1 && values[1] is Transform ? ((Transform)values[1]).Value : Matrix.Identity;
            return new Thickness((values[0] is double ? (double)values[0] : 0) * matrix.M11, 0, 0, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
