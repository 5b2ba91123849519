/*
 * Static helpers for printing and export: filter strings for the save and open dialogs of each
 * output format, and the default contents of the six header and footer cells of a print template.
 * Both header and footer setters pass each cell through one shared step that resets its
 * formatting, then writes position, alignment and placeholder text.
 */
using System.Windows;
using BoardSharedStructures;

namespace BoardClientLibrary
{
    public static partial class ReportingUtilities
    {
        /// <summary>
        /// Hands the lookup to the shared client utilities and returns what they report for that
        /// Office application.
        /// </summary>
        public static OfficeVersion FindOfficeVersion(OfficeApplication application)
        {
            return BoardClientUtils.FindOfficeVersion(application);
        }

        /// <summary>The file dialogs' filters: documents to write, or templates to read.</summary>
        public static string GetWordDialogFilter(bool template)
        {
            // Each filter is a description and a pattern list joined by a bar; the template filter
            // also accepts .docx, so an ordinary document can be picked as a template.
            return template ? "Word templates (*.dotx;*.docx)|*.dotx;*.docx" : "Word documents (*.docx)|*.docx";
        }

        public static string GetPowerPointDialogFilter(bool template)
        {
            // Same pattern as the Word filter: templates also accept .pptx files.
            return template ? "PowerPoint templates (*.potx;*.pptx)|*.potx;*.pptx" : "PowerPoint presentations (*.pptx)|*.pptx";
        }

        public static string GetRTFDialogFilter()
        {
            return "Rich Text Format (*.rtf)|*.rtf";
        }

        public static string GetPDFDialogFilter()
        {
            return "PDF documents (*.pdf)|*.pdf";
        }

        public static string GetXPSDialogFilter()
        {
            return "XPS documents (*.xps)|*.xps";
        }

        /// <summary>Capsule name, screen title and date across the top.</summary>
        public static void SetHeaderDefaultsValues(TemplateCellContent left, TemplateCellContent center, TemplateCellContent right)
        {
            SetDefaults(left, TemplateCellPositionEnum.HeaderLeft, "@Capsule", HorizontalAlignment.Left);
            SetDefaults(center, TemplateCellPositionEnum.HeaderCenter, "@Title", HorizontalAlignment.Center);
            SetDefaults(right, TemplateCellPositionEnum.HeaderRight, "@DateDay", HorizontalAlignment.Right);
        }

        /// <summary>User, selection and page number across the bottom.</summary>
        public static void SetFooterDefaultsValues(TemplateCellContent left, TemplateCellContent center, TemplateCellContent right)
        {
            SetDefaults(left, TemplateCellPositionEnum.FooterLeft, "@UserName", HorizontalAlignment.Left);
            SetDefaults(center, TemplateCellPositionEnum.FooterCenter, "@Selection", HorizontalAlignment.Center);
            SetDefaults(right, TemplateCellPositionEnum.FooterRight, "@PageNumber", HorizontalAlignment.Right);
        }

        private static void SetDefaults(TemplateCellContent cell, TemplateCellPositionEnum position, string text, HorizontalAlignment alignment)
        {
            // The reset comes first so it cannot undo the position, alignment and text written
            // after it; the background image GUID is also set to an empty string.
            cell.ResetCellToDefaultFormattings();
            cell.TemplateCellPosition = position;
            cell.ImageBackgroundGuid = string.Empty;
            cell.CellHorizontalAlign = alignment;
            cell.CellTextContent = text;
        }
    }
}
