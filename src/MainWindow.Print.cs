/*
 * Ribbon handlers that print, export or share the current screen, print one clicked element, edit
 * the capsule's print template and open the mailbox. OpenScreen is the common gate: it returns
 * null after a message when no screen with a designer is open. The static _clickedElement is
 * filled by the class handler that RegisterPrint installs; until that runs, Print Element always
 * asks the user to click an element.
 */
using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using EvvaRex;

namespace TelriVio
{
    /// <summary>Printing and exporting the current screen, the capsule's print template, sharing a screen, and the mailbox.</summary>
    public partial class MainWindow
    {
        /// <summary>The control of a screen the user clicked last: the element "Print Element" prints.</summary>
        private static BoardBaseControl _clickedElement;

        private static void RegisterPrint()
        {
            // A class handler fires for every BoardBaseControl instance, and the Preview event
            // tunnels from outer to inner, so for nested controls the innermost one is stored
            // last.
            EventManager.RegisterClassHandler(typeof(BoardBaseControl), PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) => _clickedElement = (BoardBaseControl)s));
        }

        /// <summary>The screen of the selected tab; null (after telling the user) when no screen is open.</summary>
        private static Screen OpenScreen()
        {
            var screen = BoardContext.Current.CurrentScreen;
            // A screen without a PageDesigner counts as no screen.
            if (screen != null && screen.PageDesigner != null)
                return screen;
            BoardMessageBox.Show(Localize.Me("Open a screen first."), Localize.Me("Print"), MessageBoxButton.OK, MessageBoxImage.Information);
            return null;
        }

        /// <summary>
        /// The dialog is built through the delegate inside the try, so a BoardClientException from
        /// its constructor becomes a warning and no window opens; other exceptions pass on. The
        /// dialog is disposed once ShowDialog returns.
        /// </summary>
        private static void ShowPrintDialog(System.Func<BoardPrintDialog> create)
        {
            BoardPrintDialog dialog;
            try
            {
                dialog = create();
            }
            catch (BoardClientException ex)
            {
                BoardMessageBox.Show(ex.Message, Localize.Me("Print"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            new BoardModalWindow(dialog, dialog.OKButton, dialog.CancelButton) { Title = dialog.FancyTitle }.ShowDialog(460, 260, false);
            dialog.Dispose();
        }

        private static void PrintScreen(PrintType target)
        {
            var screen = OpenScreen();
            if (screen != null)
                ShowPrintDialog(() => new BoardPrintDialog(screen, target));
        }

        /// <summary>
        /// Each handler picks one PrintType; for example, Export PDF calls
        /// PrintScreen(PrintType.PDF).
        /// </summary>
        private void Print_Click(object sender, ExecuteRoutedEventArgs e) { PrintScreen(PrintType.WPF); }
        private void PrintHardcopy_Click(object sender, ExecuteRoutedEventArgs e) { PrintScreen(PrintType.DirectWPF); }
        private void ExportXps_Click(object sender, ExecuteRoutedEventArgs e) { PrintScreen(PrintType.XPS); }
        private void ExportPdf_Click(object sender, ExecuteRoutedEventArgs e) { PrintScreen(PrintType.PDF); }
        private void ExportRtf_Click(object sender, ExecuteRoutedEventArgs e) { PrintScreen(PrintType.RTF); }
        private void ExportWord_Click(object sender, ExecuteRoutedEventArgs e) { PrintScreen(PrintType.Word); }
        private void ExportPowerPoint_Click(object sender, ExecuteRoutedEventArgs e) { PrintScreen(PrintType.PPT); }

        private void PrintElement_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var screen = OpenScreen();
            if (screen == null)
                return;
            // The remembered control must belong to this screen's designer; if none has been
            // clicked yet, or it was clicked on another screen, the user gets the message instead.
            if (_clickedElement == null || !screen.PageDesigner.AllChildren.Contains(_clickedElement))
                BoardMessageBox.Show(Localize.Me("Click an element of the screen first."), Localize.Me("Print"), MessageBoxButton.OK, MessageBoxImage.Information);
            else
                ShowPrintDialog(() => new BoardPrintDialog(_clickedElement, screen));
        }

        private void PrintTemplate_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // The template needs only an open capsule, not an open screen.
            if (BoardContext.Current.CurrentCapsule == null)
            {
                BoardMessageBox.Show(Localize.Me("Open a capsule first."), Localize.Me("Print Template"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var template = new BoardPrintTemplate();
            new BoardModalWindow(template, template.OKButton, template.CancelButton) { Title = Localize.Me("Print Template") }.ShowDialog(1000, 700, true);
            template.Dispose();
        }

        private static void Share(ShareType type)
        {
            var screen = OpenScreen();
            if (screen == null)
                return;
            // Unlike ShowPrintDialog, this does not catch exceptions from the ShareDialog
            // constructor.
            var dialog = new ShareDialog(screen, type);
            new BoardModalWindow(dialog, dialog.OkButton, dialog.CancelButton) { Title = dialog.FancyTitle }.ShowDialog(420, 260, false);
            dialog.Dispose();
        }

        /// <summary>
        /// Each button passes one ShareType; ShareFileWithFilters differs from ShareFile only in
        /// that value.
        /// </summary>
        private void ShareSnapshot_Click(object sender, ExecuteRoutedEventArgs e) { Share(ShareType.Snapshot); }
        private void ShareFile_Click(object sender, ExecuteRoutedEventArgs e) { Share(ShareType.FileWithoutFilters); }
        private void ShareFileWithFilters_Click(object sender, ExecuteRoutedEventArgs e) { Share(ShareType.FileWithFilters); }

        private void Messages_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // A mailbox check is requested before the viewer opens.
            BoardMailboxChecker.Current.CheckNow();
            new BoardModalWindow(new MessageViewer()) { Title = Localize.Me("Messages") }.ShowDialog(520, 400, true);
        }
    }
}
