/*
 * Pins a GridView column's width: Width is coerced to FixedWidth, and every change of FixedWidth
 * re-runs that coercion.
 */
using System.Windows;
using System.Windows.Controls;

namespace BoardClientLibrary
{
    /// <summary>A GridView column whose width stays at FixedWidth.</summary>
    public class FixedWidthColumn : GridViewColumn
    {
        public static readonly DependencyProperty FixedWidthProperty = DependencyProperty.Register("FixedWidth", typeof(double), typeof(FixedWidthColumn),
            new FrameworkPropertyMetadata(double.NaN, (d, e) => d.CoerceValue(WidthProperty)));

        static FixedWidthColumn()
        {
            // The coercion ignores the width asked for, so any Width set on the column or by
            // dragging turns into FixedWidth.
            WidthProperty.OverrideMetadata(typeof(FixedWidthColumn), new FrameworkPropertyMetadata(null, (d, value) => ((FixedWidthColumn)d).FixedWidth));
        }

        public double FixedWidth
        {
            get { return (double)GetValue(FixedWidthProperty); }
            set { SetValue(FixedWidthProperty, value); }
        }
    }
}
