/*
 * Provides a grid view column whose width does not go below a MinWidth dependency property
 * (default 20) and which can be hidden by collapsing it to zero width. The static constructor
 * routes Width changes through OnCoerceWidth. Changing MinWidth re-runs that coercion, and the
 * IsVisible setter saves or restores the width through the same path.
 */
using System;

using System.Windows.Interop;
using System.Windows;
using System.Windows.Controls;

namespace TelriVio
{
    public class MinWidthColumn : System.Windows.Controls.GridViewColumn
    {
            public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register
                ("MinWidth", typeof(double), typeof(MinWidthColumn), new FrameworkPropertyMetadata(20.0, new PropertyChangedCallback(OnMinWidthChanged)));

            /// <summary>
            /// Width to restore when the column is shown again; written by OnCoerceWidth while the
            /// column is hidden.
            /// </summary>
            private double _desiredWidth;

            static MinWidthColumn()
            {
                WidthProperty.OverrideMetadata(typeof(MinWidthColumn), new FrameworkPropertyMetadata(null, new CoerceValueCallback(OnCoerceWidth)));
            }

            private bool _isVisible = true;
            public bool IsVisible
            {
                get
                {
                    return _isVisible;
                }
                set
                {
                    _isVisible = value;
                    // Showing sets Width back to the saved width, which is then coerced up to
                    // MinWidth if smaller. Hiding sets Width to 0, which coercion keeps at 0.
                    if (_isVisible)
                        this.Width = _desiredWidth;
                    else
                        this.Width = 0;
                }
            }

            /// <summary>
            /// Coerce the Width property to an appropriate value
            /// </summary>
            /// <param name="o"></param>
            /// <param name="baseValue"></param>
            /// <returns></returns>
            private static object OnCoerceWidth(DependencyObject o, object baseValue)
            {
                MinWidthColumn column = o as MinWidthColumn;
                if (column != null)
                {
                    if(!column.IsVisible)
                    {
                        column._desiredWidth = column.Width;
                        return 0.0;
                    }
                    // With MinWidth 20, a width of 50 stays 50, while 10, 20 or NaN (auto, because
                    // the comparison is false) all become 20.
                    if ((baseValue is Double) && ((double)baseValue > column.MinWidth || !column.IsVisible))
                        return baseValue;
                    else
                        return column.MinWidth;
                }
                return 0.0;
            }

            public double MinWidth
            {
                get { return (double)GetValue(MinWidthProperty); }
                set { SetValue(MinWidthProperty, value); }
            }

            /// <summary>
            /// This is where we receive the update notification for the MinWidth property
            /// </summary>
            /// <param name="o"></param>
            /// <param name="e"></param>
            private static void OnMinWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
                MinWidthColumn column = o as MinWidthColumn;
                if (column != null)
                {
                    // Re-coerces the current Width so that raising MinWidth above it widens the
                    // column at once.
                    column.CoerceValue(WidthProperty);
                }
            }
    }
}
