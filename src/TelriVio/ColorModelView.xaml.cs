/*
 * Holds a colour with its opacity and popup text for display, handing out a new brush on each read
 * and text forms of the values. It also supplies a converter that turns a true/false flag into
 * full or half opacity.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace TelriVio
{
    public class CorporateColor : IEquatable<CorporateColor>
    {
        private Color _color;
        private readonly double _opacity;
        private string _popupText;

        public SolidColorBrush ColorBrush
        {
            get { return new SolidColorBrush(_color); }
        }

        public string RGB
        {
            // This string is also the equality key, so two entries with the same red, green, blue
            // and opacity but different popup text compare equal; alpha is left out.
            get { return _color.R + ", " + _color.G + ", " + _color.B + "   " + _opacity + " %";  }
        }

        public string OpacityAsPercentString
        {
            get { return (_opacity + " %"); }
        }

        public string PopupText
        {
            get { return _popupText; }
        }

        public CorporateColor(Color color, double opacity, string popupText)
        {
            _color = color;
            _opacity = opacity;
            _popupText = popupText;
        }

        public bool Equals(CorporateColor other)
        {
            // A null argument throws, because RGB is read from it.
            return this.RGB == other.RGB;
        }
    }

    public class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isFaved = (bool)value;
            // True gives 1.0 and false gives 0.5; a value that is not a bool makes the cast throw.
            return isFaved ? 1.0 : 0.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
