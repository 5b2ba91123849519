namespace TelriVio
{
    using System.Collections.Generic;
    using System.Windows.Media;

    /// <summary>
    /// Sparkline Layout Response Message
    /// </summary>
    public class SparklineLayoutResponseMessage
    {
        /// <summary>
        /// Sparkline Minimum value
        /// </summary>
        public double MinValue { get; set; }

        /// <summary>
        /// spark line Maximum value
        /// </summary>
        public double MaxValue { get; set; }

        /// <summary>
        /// Sparkline type
        /// </summary>
        public SparklineType Type { get; set; }

        /// <summary>
        /// Sparkline values
        /// </summary>
        public List<KeyValuePair<string, double>> Values { get; set; }

        /// <summary>
        /// Spark line series color 
        /// </summary>
        public SolidColorBrush SeriesColor { get; set; }

        /// <summary>
        /// Title text
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Title Foreground 
        /// </summary>
        public Brush TitleForeground { get; set; }

        /// <summary>
        /// Name of series
        /// </summary>
        public string SeriesName { get; set; }
    }
}
