using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BoardUtilities;

namespace BoardSharedStructures
{
    /// <summary>The four kinds of cell of a row: its label, its values, its totals and its grand total.</summary>
    public enum LTVGenum
    {
        LABEL,
        ACTUAL,
        TOTAL,
        GRANDT
    }

    public enum HorizontalAlign
    {
        LEFT,
        CENTER,
        RIGHT
    }

    /// <summary>
    /// The format of one kind of cell. Colours, font and borders are kept as plain values, so a format is
    /// copied with the layout that holds it.
    /// </summary>
    [Serializable]
    public class CellFormat
    {
        private string _foreground, _background, _border, _fontFamily;
        private double[] _borderThickness;
        private int? _textAlignment;

        private static Brush ToBrush(string color)
        {
            return color == null ? null : new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        }

        private static string FromBrush(Brush brush)
        {
            var solid = brush as SolidColorBrush;
            return solid == null ? null : solid.Color.ToString();
        }

        public Brush Foreground { get { return ToBrush(_foreground); } set { _foreground = FromBrush(value); } }
        public Brush Background { get { return ToBrush(_background); } set { _background = FromBrush(value); } }
        public Brush Border { get { return ToBrush(_border); } set { _border = FromBrush(value); } }

        public Thickness? BorderThickness
        {
            get { return _borderThickness == null ? (Thickness?)null : new Thickness(_borderThickness[0], _borderThickness[1], _borderThickness[2], _borderThickness[3]); }
            set { _borderThickness = value == null ? null : new[] { value.Value.Left, value.Value.Top, value.Value.Right, value.Value.Bottom }; }
        }

        public FontFamily FontFamily
        {
            get { return _fontFamily == null ? null : new FontFamily(_fontFamily); }
            set { _fontFamily = value == null ? null : value.Source; }
        }

        public TextAlignment? TextAlignment
        {
            get { return (TextAlignment?)_textAlignment; }
            set { _textAlignment = (int?)value; }
        }

        public double FontSize { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public string PreSymbol { get; set; }
        public string PostSymbol { get; set; }
        public string UserTypedPreSymbol { get; set; }
        public string SummaryFunction { get; set; }
        /// <summary>Decimal digits of the values; -1 for the default.</summary>
        public int DecDigits { get; set; } = -1;
        public bool FormatNegativeNumbersWithParentheses { get; set; }

        internal bool HasAllBorderOrDefaultThickness()
        {
            return _borderThickness == null || _borderThickness.SequenceEqual(new double[] { 0, 0, 1, 1 }) || _borderThickness.All(t => t == 1);
        }

        internal void ResetBorderThickness()
        {
            _borderThickness = null;
        }

        /// <summary>Whether nothing is set.</summary>
        public bool IsEmpty()
        {
            return _foreground == null && _background == null && _border == null && _fontFamily == null && _borderThickness == null && _textAlignment == null
                && FontSize == 0 && !IsBold && !IsItalic && string.IsNullOrEmpty(PreSymbol) && string.IsNullOrEmpty(PostSymbol)
                && string.IsNullOrEmpty(UserTypedPreSymbol) && string.IsNullOrEmpty(SummaryFunction) && DecDigits == -1 && !FormatNegativeNumbersWithParentheses;
        }
    }

    /// <summary>The format of a row (or of a whole block): one cell format for each kind of cell.</summary>
    [Serializable]
    public class RowFormat
    {
        public CellFormat LabelFormat { get; set; } = new CellFormat();
        public CellFormat ValueFormat { get; set; } = new CellFormat();
        public CellFormat TotalFormat { get; set; } = new CellFormat();
        public CellFormat GrandTotalFormat { get; set; } = new CellFormat();

        public CellFormat GetBasedOnType(LTVGenum type)
        {
            switch (type)
            {
                case LTVGenum.LABEL: return LabelFormat;
                case LTVGenum.TOTAL: return TotalFormat;
                case LTVGenum.GRANDT: return GrandTotalFormat;
                default: return ValueFormat;
            }
        }

        public void SetBasedOnType(LTVGenum type, CellFormat format)
        {
            switch (type)
            {
                case LTVGenum.LABEL: LabelFormat = format; break;
                case LTVGenum.TOTAL: TotalFormat = format; break;
                case LTVGenum.GRANDT: GrandTotalFormat = format; break;
                default: ValueFormat = format; break;
            }
        }

        private CellFormat[] All
        {
            get { return new[] { LabelFormat, ValueFormat, TotalFormat, GrandTotalFormat }; }
        }

        /// <summary>Whether every cell has no border thickness set, the default one (right and bottom) or all borders.</summary>
        public bool HasAllBorderOrDefaultThickness()
        {
            return All.All(f => f.HasAllBorderOrDefaultThickness());
        }

        public void ResetBorderThickness()
        {
            foreach (var format in All)
                format.ResetBorderThickness();
        }

        public bool IsEmpty()
        {
            return All.All(f => f.IsEmpty());
        }
    }

    /// <summary>A cell of a data view as it is drawn: its text and how it looks.</summary>
    public class BoardDataViewValue
    {
        public string FormattedValue { get; set; }
        public string PreSymbol { get; set; }
        public string PostSymbol { get; set; }
        public int DecDigits { get; set; } = -1;
        public TextAlignment TextAlignment { get; set; }
        public Brush BackColor { get; set; }
        public Brush ForeColor { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public SpreadColAttribute ColumnAttribute { get; set; }
        public SpreadRowAttribute RowAttribute { get; set; }

        public override string ToString()
        {
            return PreSymbol + FormattedValue + PostSymbol;
        }
    }

    /// <summary>A sample cell of the row formatter: the element of its row and its kind.</summary>
    public class RowFormatterValue : BoardDataViewValue
    {
        public Element Element { get; set; }
        public LTVGenum Type { get; set; }
    }

    public class SpreadColAttribute
    {
        public LTVGenum LTVGtype { get; set; }
    }

    public class SpreadRowAttribute
    {
        public string ElementDescription { get; set; }
        public int ElementIdx { get; set; }
    }

    /// <summary>The row formats a data view draws its cells with, by element.</summary>
    public class RowFormatterSettings
    {
        public GenericSerializableHashtable<int, RowFormat> RowFormatter { get; set; }
    }

    public partial class Element
    {
        public Element(uint idx, string code, string description) : this((int)idx, code, description) { }

        public string CodeAndDesc
        {
            get { return Code + " " + Description; }
        }
    }
}

namespace BoardUtilities
{
    public static class BrushExtensions
    {
        /// <summary>Whether nothing shows through the brush: none, or a colour with no opacity.</summary>
        public static bool IsTransparent(this Brush brush)
        {
            var solid = brush as SolidColorBrush;
            return brush == null || brush.Opacity == 0 || (solid != null && solid.Color.A == 0);
        }
    }
}
