using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BoardSharedStructures;
using GalaSoft.MvvmLight.Messaging;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Charting;
using DataPoint = Telerik.Windows.Controls.Charting.DataPoint;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for CapsuleTilePropertiesView.xaml
    /// </summary>
    public partial class CapsuleTilePropertiesView : UserControl, IDisposable
    {
        public Button OkButton
        {
            get { return OkBtn; }
        }

        public Button CancelButton
        {
            get { return CancelBtn; }
        }

        /// <summary>
        /// Registration comes before the view model is created, so a layout response sent while the
        /// view model is being constructed already reaches SeriesUpdatedMessageCallback. Only
        /// Dispose unregisters, so the host must call it, or the default messenger keeps delivering
        /// to this view.
        /// </summary>
        public CapsuleTilePropertiesView(Capsule currentCapsule)
        {
            InitializeComponent();

            this.InitializeChart();
            
            Messenger.Default.Register<SparklineLayoutResponseMessage>(this, SeriesUpdatedMessageCallback);
            
            DataContext = new CapsuleTilePropertiesViewModel(currentCapsule);
        }

        /// <summary>
        /// Sets up the fixed look of the preview once: no axes, no legend, no strip lines, and a
        /// title hidden until a message supplies one.
        /// </summary>
        void InitializeChart()
        {
            Chart.BorderThickness = new Thickness(0);
            
            // The chart area and theme are transparent so the border rectangles layered behind the
            // chart in the grid show through the preview.
            Chart.DefaultView.ChartArea.Background = Brushes.Transparent;
            StyleManager.SetTheme(Chart, new TransparentTheme());
            
            // hide the legend;
            Chart.DefaultView.ChartLegend.Visibility = Visibility.Collapsed;
            
            Chart.DefaultView.ChartArea.AxisX = new AxisX{ Visibility = Visibility.Collapsed, StripLinesVisibility = Visibility.Collapsed };
            // AutoRange is off because SeriesUpdatedMessageCallback sets MinValue and MaxValue
            // from each message. Until a message arrives, the Y range is whatever the axis
            // defaults to.
            Chart.DefaultView.ChartArea.AxisY = new AxisY {AutoRange = false, Visibility = Visibility.Collapsed, StripLinesVisibility = Visibility.Collapsed };
            
            Chart.DefaultView.ChartTitle.Visibility = Visibility.Collapsed;
            Chart.DefaultView.ChartTitle.Background = Brushes.Transparent;
            Chart.DefaultView.ChartTitle.FontSize = 16;
            Chart.DefaultView.ChartTitle.FontWeight = FontWeights.ExtraLight;
            Chart.DefaultView.ChartTitle.BorderThickness = new Thickness(0);
            Chart.DefaultView.ChartTitle.BorderBrush = Brushes.Transparent;
            Chart.DefaultView.ChartTitle.OuterBorderThickness = new Thickness(0);
            Chart.DefaultView.ChartTitle.OuterBorderBrush = Brushes.Transparent;
        }

        /// <summary>
        /// Each message replaces the preview. The old series is removed and the title is hidden
        /// first, so an empty message or one with no values leaves a blank chart and no title from
        /// the previous message.
        /// </summary>
        void SeriesUpdatedMessageCallback(SparklineLayoutResponseMessage sparklineLayoutResponseMessage)
        {
            Chart.DefaultView.ChartArea.DataSeries.Clear();

            // The title is hidden again on every message, so it reappears only when the message
            // carries a non-empty Title.
            Chart.DefaultView.ChartTitle.Visibility = Visibility.Collapsed;

            // With null or empty values nothing is drawn and the axis range is left unchanged,
            // even if a title was sent.
            if (sparklineLayoutResponseMessage.Values == null || 
                !sparklineLayoutResponseMessage.Values.Any())
                return;

            if (!string.IsNullOrEmpty(sparklineLayoutResponseMessage.Title))
            {
                Chart.DefaultView.ChartTitle.Visibility = Visibility.Visible;
                Chart.DefaultView.ChartTitle.Content = sparklineLayoutResponseMessage.Title;
                Chart.DefaultView.ChartTitle.Foreground = sparklineLayoutResponseMessage.TitleForeground;
                Chart.DefaultView.ChartTitle.HorizontalAlignment = HorizontalAlignment.Left;
            }

            // Only SparklineType.Temporal draws a line with point marks. Every other type,
            // including any added later, falls through to bars.
            DataSeries newDataSeries = new DataSeries {
                Definition = sparklineLayoutResponseMessage.Type != SparklineType.Temporal
                             ? (ISeriesDefinition) new BarSeriesDefinition
                                                   {
                                                       Appearance = new SeriesAppearanceSettings
                                                                    {
                                                                        Fill = sparklineLayoutResponseMessage.SeriesColor,
                                                                        Stroke = sparklineLayoutResponseMessage.SeriesColor,
                                                                        StrokeThickness = 0
                                                                    }
                                                   }
                             : new LineSeriesDefinition
                               {
                                   Appearance = new SeriesAppearanceSettings {
                                                    Stroke = sparklineLayoutResponseMessage.SeriesColor,
                                                    StrokeThickness = 2,
                                                    PointMark = new PointMarkAppearanceSettings {
                                                                    Fill = sparklineLayoutResponseMessage.SeriesColor,
                                                                    StrokeThickness = 0
                                    }},
                                   ShowPointMarks = true
                               } };

            newDataSeries.Definition.ShowItemLabels = false;
            newDataSeries.Definition.ShowItemToolTips = true;
            // #SERIESLABEL resolves to the LegendLabel set below. The legend itself is hidden, so
            // the tooltip is the only place the series name shows.
            newDataSeries.Definition.ItemToolTipFormat = "#SERIESLABEL" + Environment.NewLine + "#XCAT: #Y";
            newDataSeries.LegendLabel = sparklineLayoutResponseMessage.SeriesName;
            
            // Each pair becomes one category point, keyed by its string, in enumeration order. The
            // X order therefore follows the order of the dictionary or sequence in the message.
            foreach (KeyValuePair<string, double> pair in sparklineLayoutResponseMessage.Values)
                newDataSeries.Add(new DataPoint(pair.Key, pair.Value));

            // The axis is padded by five percent of each bound's magnitude so the extreme bars and
            // points do not touch the plot edges. For example, MinValue -20 and MaxValue 80 give a
            // range of -21 to 84, and MinValue 10 gives 9.5. A bound of zero gets no padding.
            Chart.DefaultView.ChartArea.AxisY.MinValue = sparklineLayoutResponseMessage.MinValue - Math.Abs(sparklineLayoutResponseMessage.MinValue * 0.05);
            Chart.DefaultView.ChartArea.AxisY.MaxValue = sparklineLayoutResponseMessage.MaxValue + Math.Abs(sparklineLayoutResponseMessage.MaxValue * 0.05);

            // The series is added only after its points and the axis range are set, so the chart
            // lays out once with the final data.
            Chart.DefaultView.ChartArea.DataSeries.Add(newDataSeries);
        }

        /// <summary>
        /// Since the OK button is typically no-focus, reset the focus to it 
        /// when a button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetFocusToOk(object sender, RoutedEventArgs e)
        {
            // Clicking a selector button would otherwise keep focus on that button. Returning
            // focus to OK keeps Enter bound to accepting the dialog.
            OkBtn.Focus();
        }

        /// <summary>
        /// Show the border indicating a selected Icon when the mouse is 
        /// hovers over the Icon selector button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectIcon(object sender, MouseEventArgs e)
        {
            Icon1Border.Visibility = Visibility.Visible;
            Icon2Border.Visibility = Visibility.Visible;
            Icon3Border.Visibility = Visibility.Visible;
            Icon4Border.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hide the border indicating a selected Icon when the mouse 
        /// is no longer hovering over the Icon selector button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnSelectIcon(object sender, MouseEventArgs e)
        {
            Icon1Border.Visibility = Visibility.Collapsed;
            Icon2Border.Visibility = Visibility.Collapsed;
            Icon3Border.Visibility = Visibility.Collapsed;
            Icon4Border.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Show the border indicating a selected Background when the mouse 
        /// hovers over the Background selector button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectBackground(object sender, MouseEventArgs e)
        {
            Background1Border.Visibility = Visibility.Visible;
            Background2Border.Visibility = Visibility.Visible;
            Background3Border.Visibility = Visibility.Visible;
            Background4Border.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hide the border indicating a selected Background when the mouse 
        /// is no longer hovering over the Background selector button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnSelectBackground(object sender, MouseEventArgs e)
        {
            Background1Border.Visibility = Visibility.Collapsed;
            Background2Border.Visibility = Visibility.Collapsed;
            Background3Border.Visibility = Visibility.Collapsed;
            Background4Border.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Show the border indicating a selected Label when the mouse 
        /// hovers over the Label selector button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectLabel(object sender, MouseEventArgs e)
        {
            // The Label outline exists only at sizes 3 and 4, so only those two rectangles are
            // shown.
            Label3Border.Visibility = Visibility.Visible;
            Label4Border.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hide the border indicating a selected Label when the mouse 
        /// is no longer hovering over the Label selector button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnSelectLabel(object sender, MouseEventArgs e)
        {
            Label3Border.Visibility = Visibility.Collapsed;
            Label4Border.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Show the border indicating a selected Sparkline when the mouse 
        /// hovers over the Sparkline selector button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectSparkline(object sender, MouseEventArgs e)
        {
            // The Sparkline outline exists only as Sparkline4Border, placed behind the chart.
            Sparkline4Border.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hide the border indicating a selected Sparkline when the mouse 
        /// is no longer hovering over the Sparkline selector button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnSelectSparkline(object sender, MouseEventArgs e)
        {
            Sparkline4Border.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Show the border indicating the Sparkline and the Label will be selection-enabled
        /// when the mouse hovers over the selection-enabled selector button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectSelectionEnabledElement(object sender, MouseEventArgs e)
        {
            // These are the same rectangles used by the Sparkline and Label hover handlers.
            // Leaving either button hides rectangles the other may have shown, so the handlers
            // assume only one button is hovered at a time.
            Sparkline4Border.Visibility = Visibility.Visible;
            Label3Border.Visibility = Visibility.Visible;
            Label4Border.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hide the border indicating the Sparkline and the Label will be selection-enabled
        /// when the mouse is no longer hovering over the selection-enabled selector button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnSelectSelectionEnabledElement(object sender, MouseEventArgs e)
        {
            Sparkline4Border.Visibility = Visibility.Collapsed;
            Label3Border.Visibility = Visibility.Collapsed;
            Label4Border.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Dispose only unregisters from the messenger. It must be called before the view is
        /// dropped, or the static default messenger keeps routing chart updates here.
        /// </summary>
        public void Dispose()
        {
            Messenger.Default.Unregister<SparklineLayoutResponseMessage>(this);
        }
    }
}
