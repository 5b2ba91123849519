// Stand-in for the Telerik RadChart (vendor library not served by any registry): a WPF control that draws its data series as bars or lines on a canvas, under a title and beside a legend.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Controls.Charting;

namespace Telerik.Windows.Controls
{
    public class RadChart : UserControl
    {
        public RadChart()
        {
            DefaultView = new ChartDefaultView();
            Content = DefaultView;
            SetResourceReference(BackgroundProperty, SystemColors.WindowBrushKey);
        }

        public ChartDefaultView DefaultView { get; }
    }
}

namespace Telerik.Windows.Controls.Charting
{
    /// <summary>
    /// The chart's layout: the title on top, the legend (one line per series label) on the right, the plot area filling the rest.
    /// </summary>
    public class ChartDefaultView : DockPanel
    {
        public ChartDefaultView()
        {
            ChartTitle = new ChartTitle();
            ChartArea = new ChartArea();
            // The legend lists only each series' LegendLabel as plain text, with no colour key
            // beside it in this stub, unlike the Telerik legend, which draws a marker in each
            // series' colours next to its label.
            ChartLegend = new ItemsControl { ItemsSource = ChartArea.DataSeries, DisplayMemberPath = "LegendLabel" };
            SetDock(ChartTitle, Dock.Top);
            SetDock(ChartLegend, Dock.Right);
            Children.Add(ChartTitle);
            Children.Add(ChartLegend);
            Children.Add(ChartArea);
        }

        public ChartTitle ChartTitle { get; }

        public ItemsControl ChartLegend { get; }

        public ChartArea ChartArea { get; }
    }

    /// <summary>
    /// The title's content inside its border, inside an outer border.
    /// </summary>
    public class ChartTitle : ContentControl
    {
        public static readonly DependencyProperty OuterBorderBrushProperty = DependencyProperty.Register(
            "OuterBorderBrush", typeof(Brush), typeof(ChartTitle));

        public static readonly DependencyProperty OuterBorderThicknessProperty = DependencyProperty.Register(
            "OuterBorderThickness", typeof(Thickness), typeof(ChartTitle));

        public ChartTitle()
        {
            var inner = new FrameworkElementFactory(typeof(Border));
            inner.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            inner.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            inner.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            inner.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            inner.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var outer = new FrameworkElementFactory(typeof(Border));
            outer.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(OuterBorderBrushProperty));
            outer.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(OuterBorderThicknessProperty));
            outer.AppendChild(inner);
            Template = new ControlTemplate(typeof(ChartTitle)) { VisualTree = outer };
        }

        public Brush OuterBorderBrush
        {
            get { return (Brush)GetValue(OuterBorderBrushProperty); }
            set { SetValue(OuterBorderBrushProperty, value); }
        }

        public Thickness OuterBorderThickness
        {
            get { return (Thickness)GetValue(OuterBorderThicknessProperty); }
            set { SetValue(OuterBorderThicknessProperty, value); }
        }
    }

    /// <summary>
    /// The plot: one slot per category (in order of first appearance), bar series side by side in each slot,
    /// line series through the slot centres; the Y range is the data's (with zero) or the axis's fixed range.
    /// Redrawn when the series, their points, the axes or the size change.
    /// </summary>
    public class ChartArea : Canvas
    {
        private AxisX axisX;
        private AxisY axisY;

        public ChartArea()
        {
            ClipToBounds = true;
            DataSeries = new ObservableCollection<DataSeries>();
            DataSeries.CollectionChanged += OnSeriesChanged;
            AxisX = new AxisX();
            AxisY = new AxisY();
            SizeChanged += (sender, e) => Redraw();
        }

        public ObservableCollection<DataSeries> DataSeries { get; }

        public AxisX AxisX
        {
            get { return axisX; }
            set { axisX = Watch(axisX, value); }
        }

        public AxisY AxisY
        {
            get { return axisY; }
            set { axisY = Watch(axisY, value); }
        }

        private T Watch<T>(T old, T axis) where T : ChartAxis
        {
            if (old != null)
            {
                old.Changed -= Redraw;
            }

            axis.Changed += Redraw;
            Redraw();
            return axis;
        }

        private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var series in DataSeries)
            {
                series.CollectionChanged -= OnPointsChanged;
                series.CollectionChanged += OnPointsChanged;
            }

            Redraw();
        }

        private void OnPointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Redraw();
        }

        private void Redraw()
        {
            Children.Clear();
            var points = DataSeries.SelectMany(series => series).ToList();
            if (points.Count == 0 || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            var categories = points.Select(point => point.XCategory).Distinct().ToList();
            double min = AxisY.AutoRange ? Math.Min(0, points.Min(point => point.YValue)) : AxisY.MinValue;
            double max = AxisY.AutoRange ? Math.Max(0, points.Max(point => point.YValue)) : AxisY.MaxValue;
            if (max <= min)
            {
                max = min + 1;
            }

            double slot = ActualWidth / categories.Count;
            Func<double, double> y = value => ActualHeight - (value - min) / (max - min) * ActualHeight;
            DrawAxes(categories.Count, slot, min, max, y);

            var barSeries = DataSeries.Where(series => !(series.Definition is LineSeriesDefinition)).ToList();
            double barWidth = slot * 0.8 / Math.Max(1, barSeries.Count);
            double baseline = y(Math.Max(min, Math.Min(max, 0)));
            foreach (var series in DataSeries)
            {
                var definition = series.Definition as SeriesDefinition ?? new BarSeriesDefinition();
                var appearance = definition.Appearance ?? new SeriesAppearanceSettings();
                if (definition is LineSeriesDefinition line)
                {
                    var polyline = new Polyline { Stroke = appearance.Stroke, StrokeThickness = appearance.StrokeThickness };
                    foreach (var point in series)
                    {
                        polyline.Points.Add(new Point(slot * (categories.IndexOf(point.XCategory) + 0.5), y(point.YValue)));
                    }

                    Children.Add(polyline);
                    if (!line.ShowPointMarks)
                    {
                        continue;
                    }

                    var mark = appearance.PointMark ?? new PointMarkAppearanceSettings();
                    foreach (var point in polyline.Points.Zip(series, (position, data) => new { position, data }))
                    {
                        var ellipse = new Ellipse { Width = 6, Height = 6, Fill = mark.Fill ?? appearance.Stroke, Stroke = appearance.Stroke, StrokeThickness = mark.StrokeThickness };
                        Place(ellipse, point.position.X - 3, point.position.Y - 3, definition, series, point.data);
                    }
                }
                else
                {
                    int index = barSeries.IndexOf(series);
                    foreach (var point in series)
                    {
                        double top = y(point.YValue);
                        var bar = new Rectangle { Width = barWidth, Height = Math.Abs(baseline - top), Fill = appearance.Fill, Stroke = appearance.Stroke, StrokeThickness = appearance.StrokeThickness };
                        Place(bar, slot * (categories.IndexOf(point.XCategory) + 0.1) + barWidth * index, Math.Min(top, baseline), definition, series, point);
                    }
                }
            }
        }

        /// <summary>
        /// Only the grid lines and the two axis lines are drawn here. No tick marks, numbers or
        /// category names appear along the axes in this stub, unlike the Telerik chart, which
        /// labels its axis items.
        /// </summary>
        private void DrawAxes(int categoryCount, double slot, double min, double max, Func<double, double> y)
        {
            if (AxisY.StripLinesVisibility == Visibility.Visible)
            {
                for (int i = 0; i <= 4; i++)
                {
                    double at = y(min + (max - min) * i / 4);
                    AddLine(0, at, ActualWidth, at, Brushes.LightGray);
                }
            }

            if (AxisX.StripLinesVisibility == Visibility.Visible)
            {
                for (int i = 1; i < categoryCount; i++)
                {
                    AddLine(slot * i, 0, slot * i, ActualHeight, Brushes.LightGray);
                }
            }

            if (AxisY.Visibility == Visibility.Visible)
            {
                AddLine(0.5, 0, 0.5, ActualHeight, Brushes.Gray);
            }

            if (AxisX.Visibility == Visibility.Visible)
            {
                AddLine(0, ActualHeight - 0.5, ActualWidth, ActualHeight - 0.5, Brushes.Gray);
            }
        }

        private void AddLine(double x1, double y1, double x2, double y2, Brush stroke)
        {
            Children.Add(new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = stroke, StrokeThickness = 1 });
        }

        private void Place(FrameworkElement element, double left, double top, SeriesDefinition definition, DataSeries series, DataPoint point)
        {
            SetLeft(element, left);
            SetTop(element, top);
            string value = point.YValue.ToString(CultureInfo.CurrentCulture);
            if (definition.ShowItemToolTips)
            {
                element.ToolTip = (definition.ItemToolTipFormat ?? "#Y")
                    .Replace("#SERIESLABEL", series.LegendLabel)
                    .Replace("#XCAT", point.XCategory)
                    .Replace("#Y", value);
            }

            Children.Add(element);
            if (definition.ShowItemLabels)
            {
                var label = new TextBlock { Text = value };
                SetLeft(label, left);
                SetTop(label, top - 16);
                Children.Add(label);
            }
        }
    }

    public abstract class ChartAxis
    {
        private Visibility visibility;
        private Visibility stripLinesVisibility;

        internal event Action Changed;

        public Visibility Visibility
        {
            get { return visibility; }
            set { visibility = value; OnChanged(); }
        }

        public Visibility StripLinesVisibility
        {
            get { return stripLinesVisibility; }
            set { stripLinesVisibility = value; OnChanged(); }
        }

        protected void OnChanged()
        {
            Changed?.Invoke();
        }
    }

    public class AxisX : ChartAxis
    {
    }

    public class AxisY : ChartAxis
    {
        private bool autoRange = true;
        private double minValue;
        private double maxValue;

        /// <summary>
        /// When true the range runs from the data's minimum to its maximum, both stretched to include zero;
        /// when false it is MinValue to MaxValue.
        /// </summary>
        public bool AutoRange
        {
            get { return autoRange; }
            set { autoRange = value; OnChanged(); }
        }

        public double MinValue
        {
            get { return minValue; }
            set { minValue = value; OnChanged(); }
        }

        public double MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; OnChanged(); }
        }
    }

    public class DataSeries : ObservableCollection<DataPoint>
    {
        public ISeriesDefinition Definition { get; set; } = new BarSeriesDefinition();

        public string LegendLabel { get; set; }
    }

    public class DataPoint
    {
        public DataPoint(string xCategory, double yValue)
        {
            XCategory = xCategory;
            YValue = yValue;
        }

        public string XCategory { get; }

        public double YValue { get; }
    }

    public interface ISeriesDefinition
    {
        bool ShowItemLabels { get; set; }

        bool ShowItemToolTips { get; set; }

        /// <summary>
        /// The tooltip text, where #SERIESLABEL, #XCAT and #Y stand for the series label, the category and the value.
        /// </summary>
        string ItemToolTipFormat { get; set; }
    }

    public abstract class SeriesDefinition : ISeriesDefinition
    {
        public bool ShowItemLabels { get; set; }

        public bool ShowItemToolTips { get; set; }

        public string ItemToolTipFormat { get; set; }

        public SeriesAppearanceSettings Appearance { get; set; } = new SeriesAppearanceSettings();
    }

    public class BarSeriesDefinition : SeriesDefinition
    {
    }

    public class LineSeriesDefinition : SeriesDefinition
    {
        public bool ShowPointMarks { get; set; }
    }

    public class SeriesAppearanceSettings
    {
        public Brush Fill { get; set; } = Brushes.SteelBlue;

        public Brush Stroke { get; set; } = Brushes.SteelBlue;

        public double StrokeThickness { get; set; } = 1;

        public PointMarkAppearanceSettings PointMark { get; set; } = new PointMarkAppearanceSettings();
    }

    /// <summary>
    /// The dots drawn on a line's points; without a Fill they take the series stroke.
    /// </summary>
    public class PointMarkAppearanceSettings
    {
        public Brush Fill { get; set; }

        public double StrokeThickness { get; set; } = 1;
    }
}
