using System.Printing;
using System.Windows.Controls;
using BoardSharedStructures;

namespace BoardClientLibrary
{
    public static partial class ReportingUtilities
    {
        /// <summary>Asks the user for a printer and its page set-up; false when the user cancels.</summary>
        public static bool ConfigurePrinterSettings(out BoardPrintJobSettings settings)
        {
            settings = null;
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
                return false;
            settings = new BoardPrintJobSettings
            {
                PrinterName = dialog.PrintQueue.FullName,
                Landscape = dialog.PrintTicket.PageOrientation == PageOrientation.Landscape,
                Copies = dialog.PrintTicket.CopyCount ?? 1
            };
            return true;
        }
    }
}
