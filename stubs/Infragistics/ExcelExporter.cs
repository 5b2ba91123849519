// Stand-in for the Infragistics Excel exporter and workbook (vendor library not served by any registry): writes a grid's rows to an .xlsx package or an Excel 2003 XML spreadsheet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using Infragistics.Documents.Excel;

namespace Infragistics.Documents.Excel
{
    /// <summary>
    /// This enum has only two formats, whereas the Infragistics WorkbookFormat also has template,
    /// macro-enabled and strict Open XML formats.
    /// </summary>
    public enum WorkbookFormat { Excel97To2003, Excel2007 }

    // One worksheet of rows; the first row holds the labels.
    internal static class SpreadsheetWriter
    {
        private const string SheetName = "Sheet1";
        private const string RelationshipTypes = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        internal static void Save(string fileName, WorkbookFormat format, IList<object[]> rows)
        {
            // For Excel97To2003, this writes an Excel 2003 XML spreadsheet, whereas Infragistics
            // writes a binary .xls workbook for that format.
            if (format == WorkbookFormat.Excel2007)
                SaveXlsx(fileName, rows);
            else
                SaveXml(fileName, rows);
        }

        private static void SaveXlsx(string fileName, IList<object[]> rows)
        {
            XNamespace main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            XNamespace r = RelationshipTypes;
            using (var package = Package.Open(fileName, FileMode.Create))
            {
                var workbook = package.CreatePart(new Uri("/xl/workbook.xml", UriKind.Relative),
                    "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml");
                var sheet = package.CreatePart(new Uri("/xl/worksheets/sheet1.xml", UriKind.Relative),
                    "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml");
                package.CreateRelationship(workbook.Uri, TargetMode.Internal, RelationshipTypes + "/officeDocument");
                var sheetRelationship = workbook.CreateRelationship(new Uri("worksheets/sheet1.xml", UriKind.Relative),
                    TargetMode.Internal, RelationshipTypes + "/worksheet");

                Write(workbook, new XElement(main + "workbook", new XAttribute(XNamespace.Xmlns + "r", r),
                    new XElement(main + "sheets", new XElement(main + "sheet", new XAttribute("name", SheetName),
                        new XAttribute("sheetId", 1), new XAttribute(r + "id", sheetRelationship.Id)))));
                Write(sheet, new XElement(main + "worksheet", new XElement(main + "sheetData",
                    rows.Select((row, y) => new XElement(main + "row", new XAttribute("r", y + 1),
                        row.Select((value, x) => XlsxCell(main, ColumnName(x) + (y + 1), value)))))));
            }
        }

        private static XElement XlsxCell(XNamespace main, string reference, object value)
        {
            if (IsEmpty(value))
                return null;
            if (IsNumber(value))
                return new XElement(main + "c", new XAttribute("r", reference), new XElement(main + "v", Number(value)));
            return new XElement(main + "c", new XAttribute("r", reference), new XAttribute("t", "inlineStr"),
                new XElement(main + "is", new XElement(main + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), Text(value))));
        }

        private static void Write(PackagePart part, XElement root)
        {
            using (var stream = part.GetStream(FileMode.Create))
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(stream, SaveOptions.DisableFormatting);
        }

        private static void SaveXml(string fileName, IList<object[]> rows)
        {
            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            var table = new XElement(ss + "Table", rows.Select(row => new XElement(ss + "Row", row.Select(value =>
                new XElement(ss + "Cell", IsEmpty(value) ? null : new XElement(ss + "Data",
                    new XAttribute(ss + "Type", IsNumber(value) ? "Number" : "String"), IsNumber(value) ? Number(value) : Text(value)))))));
            new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XProcessingInstruction("mso-application", "progid=\"Excel.Sheet\""),
                new XElement(ss + "Workbook", new XAttribute(XNamespace.Xmlns + "ss", ss.NamespaceName), new XAttribute("xmlns", ss.NamespaceName),
                    new XElement(ss + "Worksheet", new XAttribute(ss + "Name", SheetName), table))).Save(fileName, SaveOptions.DisableFormatting);
        }

        private static bool IsEmpty(object value)
        {
            return value == null || value is DBNull;
        }

        private static bool IsNumber(object value)
        {
            if (value is double || value is float)
                return !double.IsNaN(Convert.ToDouble(value)) && !double.IsInfinity(Convert.ToDouble(value));
            return value is decimal || value is int || value is long || value is short || value is byte
                || value is uint || value is ulong || value is ushort || value is sbyte;
        }

        private static string Number(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        private static string ColumnName(int index)
        {
            var name = "";
            for (index++; index > 0; index = (index - 1) / 26)
                name = (char)('A' + (index - 1) % 26) + name;
            return name;
        }
    }
}

namespace Infragistics.Windows.DataPresenter.ExcelExporter
{
    public class DataPresenterExcelExporter
    {
        // Writes the grid's visible fields, in their displayed order, and its records, in their sorted order.
        public void Export(XamDataGrid dataPresenter, string fileName, WorkbookFormat workbookFormat)
        {
            // Only top-level data records, under one label row, are written here; the Infragistics
            // exporter also exports child records and group-by and summary rows.
            var fields = dataPresenter.ExportedFields.ToList();
            var rows = new List<object[]> { fields.Select(f => f.Label ?? f.Name).ToArray() };
            foreach (var record in dataPresenter.Records.OfType<DataRecord>())
                rows.Add(fields.Select(f => f.GetValue(record.DataItem)).ToArray());
            SpreadsheetWriter.Save(fileName, workbookFormat, rows);
        }
    }
}
