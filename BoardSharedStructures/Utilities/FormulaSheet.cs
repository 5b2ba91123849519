/*
 * Stores a sparse grid of cell texts and evaluates the ones starting with "=" with a
 * recursive-descent parser that reads cell references back through GetValue. Cells live in one
 * dictionary keyed by row and column packed into a long, and empty text removes a cell, so only
 * filled cells take space. GetValue records each cell it is computing in a shared set, so a
 * formula that reaches itself fails. Errors deep in a chain travel up, and only the outermost call
 * turns them into "#ERROR". Texts read as numbers in the current culture, while number literals in
 * formulas always use '.'.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BoardSharedStructures;

namespace BoardUtilities
{
    /// <summary>
    /// A sheet of cells, each holding a text or a formula ("=..."), evaluated the way a spreadsheet does: numbers,
    /// "texts", cell references (A1), &amp; (joins texts), + - * /, comparisons (giving 1 or 0), parentheses and the
    /// functions LEFT, RIGHT, MID, LEN, TRIM, UPPER, LOWER, CONCATENATE, VALUE, ROUND and IF. A data reader's ETL is
    /// such a sheet.
    /// </summary>
    public class FormulaSheet
    {
        private readonly Dictionary<long, string> _cells = new Dictionary<long, string>();
        /// <summary>
        /// Keys of the cells being computed on the current call chain; empty again between
        /// top-level GetValue calls.
        /// </summary>
        private readonly HashSet<long> _evaluating = new HashSet<long>();

        public int Rows { get; private set; }
        public int Columns { get; private set; }

        /// <summary>
        /// Rows and Columns are only recorded; nothing here checks a cell's position against them.
        /// </summary>
        public void Reset(int rows, int columns)
        {
            _cells.Clear();
            Rows = rows;
            Columns = columns;
        }

        private static long Key(int row, int col)
        {
            // Row fills the high 32 bits and column the low 32; the uint cast stops a column's
            // sign bits spilling into the row. Row 2, column 3 gives 0x0000000200000003, so
            // ordering keys sorts by row, then column.
            return ((long)row << 32) | (uint)col;
        }

        /// <summary>What the cell holds as written (a formula with its "="); null when empty.</summary>
        public string GetText(int row, int col)
        {
            string text;
            return _cells.TryGetValue(Key(row, col), out text) ? text : null;
        }

        public void SetText(string text, int row, int col)
        {
            // Null or empty text deletes the cell, so GetText then gives null rather than an empty
            // string.
            if (string.IsNullOrEmpty(text))
                _cells.Remove(Key(row, col));
            else
                _cells[Key(row, col)] = text;
        }

        public bool HasFormula(int row, int col)
        {
            var text = GetText(row, col);
            return text != null && text.StartsWith("=");
        }

        /// <summary>The formulas of the sheet, with their cells counted from 1.</summary>
        public List<ETLFormula> GetFormulas()
        {
            // Keys are split back into row and column and both shifted to count from 1, and the
            // leading "=" is dropped: key 0x0000000100000000 is row 2, column 1.
            return _cells.Where(c => c.Value.StartsWith("=")).OrderBy(c => c.Key)
                .Select(c => new ETLFormula { Row = (int)(c.Key >> 32) + 1, Col = (int)(c.Key & 0xffffffff) + 1, Formula = c.Value.Substring(1) }).ToList();
        }

        /// <summary>The cell's value: its text, or what its formula gives (a number or a text); "#ERROR" for a formula that cannot be computed.</summary>
        public object GetValue(int row, int col)
        {
            var text = GetText(row, col);
            if (text == null || !text.StartsWith("="))
                return text;
            var key = Key(row, col);
            // Add fails when this cell is already on the chain, e.g. A1 "=B1" with B1 "=A1"; the
            // throw sits outside the try, so it goes to the caller's evaluation.
            if (!_evaluating.Add(key))
                throw new FormatException("Circular reference.");
            try
            {
                return new Parser(this, text.Substring(1)).Parse();
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException)
            {
                // More than one entry means another formula reached this cell; rethrowing lets
                // only the outermost cell answer "#ERROR", so no formula computes with the text
                // "#ERROR".
                if (_evaluating.Count > 1)
                    throw;
                return "#ERROR";
            }
            finally
            {
                _evaluating.Remove(key);
            }
        }

        public string GetValueText(int row, int col)
        {
            return ToText(GetValue(row, col));
        }

        private static string ToText(object value)
        {
            // Numbers print in the current culture; any other object, including null, gives an
            // empty string.
            return value is double ? ((double)value).ToString(CultureInfo.CurrentCulture) : value as string ?? string.Empty;
        }

        /// <summary>Whether the value is a number or a text that reads as one (as the texts a reader's fields read).</summary>
        private static bool TryNumber(object value, out double number)
        {
            number = value is double ? (double)value : 0;
            // A text is trimmed and parsed in the current culture; unlike ToNumber, an empty text
            // is not a number here, so comparing with an empty cell compares texts.
            return value is double || double.TryParse((value as string ?? string.Empty).Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out number);
        }

        private static double ToNumber(object value)
        {
            if (value is double)
                return (double)value;
            var text = (value as string ?? string.Empty).Trim();
            // Blank text, as from an empty cell, counts as 0 in arithmetic; other non-numeric text
            // throws.
            if (text.Length == 0)
                return 0;
            double number;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                return number;
            throw new FormatException("Not a number: " + text);
        }

        /// <summary>
        /// One parser per formula; _pos only moves forward, and each method reads one precedence
        /// level, lowest first: comparison, &amp;, + -, * /, unary minus, primary.
        /// </summary>
        private class Parser
        {
            private readonly FormulaSheet _sheet;
            private readonly string _text;
            private int _pos;

            public Parser(FormulaSheet sheet, string text)
            {
                _sheet = sheet;
                _text = text;
            }

            public object Parse()
            {
                var value = Comparison();
                Skip();
                // Text left after a full expression, e.g. "1 2", is an error rather than ignored.
                if (_pos < _text.Length)
                    throw new FormatException("Unexpected " + _text.Substring(_pos));
                return value;
            }

            private void Skip()
            {
                while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                    _pos++;
            }

            private bool Take(string token)
            {
                Skip();
                if (string.Compare(_text, _pos, token, 0, token.Length, StringComparison.Ordinal) != 0)
                    return false;
                _pos += token.Length;
                return true;
            }

            private object Comparison()
            {
                var left = Concat();
                // Two-character operators are tried first so "<=" is not read as "<" then "=".
                // Only one comparison is taken, so in "1<2<3" the "<3" is left unread and the
                // formula fails.
                foreach (var op in new[] { "<>", "<=", ">=", "=", "<", ">" })
                {
                    if (!Take(op))
                        continue;
                    var right = Concat();
                    double l, r;
                    // Numeric when both sides read as numbers, else a case-insensitive ordinal
                    // text comparison: "10">"9" gives 1, but "a10">"a9" gives 0.
                    int c = TryNumber(left, out l) && TryNumber(right, out r) ? l.CompareTo(r)
                        : string.Compare(ToText(left), ToText(right), StringComparison.OrdinalIgnoreCase);
                    bool result = op == "=" ? c == 0 : op == "<>" ? c != 0 : op == "<" ? c < 0 : op == ">" ? c > 0 : op == "<=" ? c <= 0 : c >= 0;
                    return result ? 1.0 : 0.0;
                }
                return left;
            }

            private object Concat()
            {
                var value = Additive();
                // Each side becomes text, so 1&2 gives "12".
                while (Take("&"))
                    value = ToText(value) + ToText(Additive());
                return value;
            }

            private object Additive()
            {
                var value = Term();
                while (true)
                {
                    // A non-numeric text operand throws.
                    if (Take("+")) value = ToNumber(value) + ToNumber(Term());
                    else if (Take("-")) value = ToNumber(value) - ToNumber(Term());
                    else return value;
                }
            }

            private object Term()
            {
                var value = Unary();
                while (true)
                {
                    // Dividing by zero throws nothing; double division yields infinity or NaN.
                    if (Take("*")) value = ToNumber(value) * ToNumber(Unary());
                    else if (Take("/")) value = ToNumber(value) / ToNumber(Unary());
                    else return value;
                }
            }

            private object Unary()
            {
                return Take("-") ? -ToNumber(Unary()) : Primary();
            }

            private object Primary()
            {
                Skip();
                if (_pos >= _text.Length)
                    throw new FormatException("Unexpected end of formula.");
                char c = _text[_pos];
                if (c == '(')
                {
                    _pos++;
                    var value = Comparison();
                    if (!Take(")")) throw new FormatException("Missing )");
                    return value;
                }
                if (c == '"')
                {
                    var text = new StringBuilder();
                    for (_pos++; ; _pos++)
                    {
                        if (_pos >= _text.Length) throw new FormatException("Missing \"");
                        // A doubled quote stands for one quote, any other quote ends the text:
                        // "a""b" gives a"b.
                        if (_text[_pos] == '"' && (_pos + 1 >= _text.Length || _text[_pos + 1] != '"')) { _pos++; return text.ToString(); }
                        if (_text[_pos] == '"') _pos++;
                        text.Append(_text[_pos]);
                    }
                }
                if (char.IsDigit(c) || c == '.')
                {
                    int start = _pos;
                    while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.')) _pos++;
                    // Literals are digits and '.' in the invariant culture; "1.2.3" makes
                    // double.Parse throw a FormatException, caught as a formula error.
                    return double.Parse(_text.Substring(start, _pos - start), CultureInfo.InvariantCulture);
                }
                if (!char.IsLetter(c))
                    throw new FormatException("Unexpected " + c);
                int nameStart = _pos;
                while (_pos < _text.Length && char.IsLetter(_text[_pos])) _pos++;
                var name = _text.Substring(nameStart, _pos - nameStart).ToUpperInvariant();
                int digitsStart = _pos;
                while (_pos < _text.Length && char.IsDigit(_text[_pos])) _pos++;
                // Letters followed by digits form a cell reference; letters alone must be a
                // function name followed by "(".
                if (_pos > digitsStart)
                {
                    // Column letters count in base 26 with A as 1, minus one: "B" is 1, "AA" is
                    // 26.
                    int col = name.Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1) - 1;
                    // Rows count from 1 as well, so "C10" reads row 9, column 2; an empty cell
                    // gives an empty string instead of null.
                    return _sheet.GetValue(int.Parse(_text.Substring(digitsStart, _pos - digitsStart)) - 1, col) ?? string.Empty;
                }
                if (!Take("(")) throw new FormatException("Unknown name " + name);
                var args = new List<object>();
                if (!Take(")"))
                {
                    // A trailing comma makes Primary fail on ")".
                    do args.Add(Comparison()); while (Take(","));
                    if (!Take(")")) throw new FormatException("Missing )");
                }
                return Call(name, args);
            }

            private static object Call(string name, List<object> a)
            {
                Func<int, string> s = i => ToText(a[i]);
                // Reads argument i as text or as a truncated int; a missing argument throws
                // ArgumentOutOfRangeException, caught as a formula error.
                Func<int, int> n = i => (int)ToNumber(a[i]);
                switch (name)
                {
                    case "LEFT": return s(0).Substring(0, Math.Min(a.Count > 1 ? n(1) : 1, s(0).Length));
                    case "RIGHT": { int k = Math.Min(a.Count > 1 ? n(1) : 1, s(0).Length); return s(0).Substring(s(0).Length - k); }
                    // MID's start counts from 1 and is clamped into the text, the length to what
                    // remains: MID("abcdef",5,10) gives "ef".
                    case "MID": { int start = Math.Min(Math.Max(n(1) - 1, 0), s(0).Length); return s(0).Substring(start, Math.Min(n(2), s(0).Length - start)); }
                    case "LEN": return (double)s(0).Length;
                    case "TRIM": return s(0).Trim();
                    case "UPPER": return s(0).ToUpperInvariant();
                    case "LOWER": return s(0).ToLowerInvariant();
                    case "CONCATENATE": return string.Concat(a.Select(ToText));
                    case "VALUE": return ToNumber(a[0]);
                    // Halves round away from zero: ROUND(2.5) is 3.
                    case "ROUND": return Math.Round(ToNumber(a[0]), a.Count > 1 ? n(1) : 0, MidpointRounding.AwayFromZero);
                    // Both branches are evaluated before IF runs, so an error in the unused one
                    // still fails the formula; a false condition without a third argument gives 0.
                    case "IF": return ToNumber(a[0]) != 0 ? a[1] : (a.Count > 2 ? a[2] : 0.0);
                    default: throw new FormatException("Unknown function " + name);
                }
            }
        }
    }
}
