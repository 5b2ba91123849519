/*
 * Turns delimited text into rows and tables, and writes tables back as comma-separated text. Parse
 * normalises line endings, drops blank lines and picks the delimiter by scoring the first twenty
 * lines with each candidate. It then splits every line with a quote-aware scan. ToTable builds
 * text columns from the first row, and FromTable quotes only the fields that need it.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace ValetSharedStructures
{
    /// <summary>Delimited text (comma, semicolon, tab or pipe, with double quotes) read into rows and written back from a table.</summary>
    public static class CsvText
    {
        private static readonly char[] Delimiters = { ',', ';', '\t', '|' };

        /// <summary>The rows of the text, the header first; the delimiter is the one that splits the first lines into the most equal, widest rows.</summary>
        public static List<string[]> Parse(string text)
        {
            var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').Where(l => l.Trim().Length > 0).ToList();
            // OrderByDescending is stable, so a tie keeps the earlier delimiter in the array. With
            // no lines every score is 0 and the comma wins.
            char delimiter = Delimiters.OrderByDescending(d => Score(lines.Take(20), d)).First();
            return lines.Select(l => Split(l, delimiter)).ToList();
        }

        private static int Score(IEnumerable<string> lines, char delimiter)
        {
            var widths = lines.Select(l => Split(l, delimiter).Length).ToList();
            // For example, lines that split into 4, 4, 4, 3 and 4 fields score 4*100+4 = 404. A
            // delimiter that leaves the first line whole scores 0, so agreement across lines
            // outweighs width.
            return widths.Count == 0 || widths[0] == 1 ? 0 : widths.Count(w => w == widths[0]) * 100 + widths[0];
        }

        private static string[] Split(string line, char delimiter)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                // A doubled quote inside quotes stands for one literal quote, and ++i consumes the
                // second one. Any other quote only toggles quoted mode, so "a""b" yields a"b.
                if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
                    field.Append(line[++i]);
                else if (c == '"')
                    quoted = !quoted;
                else if (c == delimiter && !quoted)
                {
                    fields.Add(field.ToString().Trim());
                    field.Clear();
                }
                else
                    field.Append(c);
            }
            // The last field has no delimiter after it, so it is added here; an empty line gives
            // one empty field.
            fields.Add(field.ToString().Trim());
            return fields.ToArray();
        }

        /// <summary>A table of text columns named by the header.</summary>
        public static DataTable ToTable(string text)
        {
            var rows = Parse(text);
            var table = new DataTable();
            if (rows.Count == 0)
                return table;
            // A repeated header name makes Columns.Add throw.
            foreach (var name in rows[0])
                table.Columns.Add(name);
            foreach (var row in rows.Skip(1))
                table.Rows.Add(row.Take(table.Columns.Count).Cast<object>().ToArray());
            return table;
        }

        /// <summary>The table as comma-separated text, the header first.</summary>
        public static string FromTable(DataTable table)
        {
            var text = new StringBuilder();
            text.AppendLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName))));
            foreach (DataRow row in table.Rows)
                text.AppendLine(string.Join(",", row.ItemArray.Select(v => Quote(System.Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)))));
            return text.ToString();
        }

        private static string Quote(string value)
        {
            return value.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
