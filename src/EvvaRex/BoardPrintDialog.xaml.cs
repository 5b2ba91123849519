/*
 * Builds a print or export dialog for a Screen or a single FrameworkElement and, when OK is
 * pressed, runs the chosen output: a printer job, a preview, or a Word, RTF, PowerPoint, PDF or
 * XPS file. The constructor picks the header icon, title, button text and which of the configure
 * and preview controls are visible from the PrintType, and all of this is set before
 * InitializeComponent. The click handlers then read the same PrintTarget and ScreenToPrint to
 * decide which PrintManagerInfragistics setup or DocumentGeneration call to use. Print and export
 * settings live on the Screen, and the configure dialog edits that same Screen object.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BoardBaseClasses;
using BoardClientLibrary;
using Procedures.Action;
using BoardSharedStructures;
using BoardSharedStructures.Communication;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using System.ComponentModel;
using PointF = System.Windows.Point;
using RectangleF = System.Windows.Rect;
using Rectangle = System.Drawing.Rectangle;
using SizeF = System.Windows.Size;


namespace EvvaRex
{
    /// <summary>
    /// Interaction logic for BoardPrintDialog.xaml
    /// </summary>
    public partial class BoardPrintDialog : BoardBindableUserControl, IDialogWithValidation, IDisposable
    {
        #region Fields
        private string m_primaryIconPath;
        private string m_fancyTitle;
        private string m_OKButtonText;
        private PrintType m_printTarget;
        /// <summary>
        /// Null when the dialog was built for a FrameworkElement without a screen; the handlers
        /// guard against this only where PrintTarget is not FrameworkElement.
        /// </summary>
        private Screen m_screenToPrint;
        /// <summary>
        /// Assigned only by the two FrameworkElement constructors and stays null for the
        /// screen-based one; only the FrameworkElement print and preview paths read it.
        /// </summary>
        private readonly FrameworkElement m_frameworkElement;
        private Visibility m_previewVisibility;
        private Visibility m_configureVisibility;
        #endregion

        #region Public Properties
        /// <summary>
        /// Exposes the XAML buttons so a hosting BoardModalWindow can be given them, in the same
        /// way ConfigurePrintDialog_Click passes the configure dialog's buttons to its window.
        /// </summary>
        public Button OKButton
        {
            get { return this._OKButton; }
        }

        public Button CancelButton
        {
            get { return this._CancelButton; }
        }
        #endregion

        #region Bindable Properties
        /// <summary>
        /// Each bindable setter raises NotifyPropertyChanged with a literal name, even when the
        /// value is unchanged, so renaming a property also means changing its string and the XAML
        /// bindings.
        /// </summary>
        public string PrimaryIconPath
        {
            get { return m_primaryIconPath; }
            set
            {
                m_primaryIconPath = value;
                NotifyPropertyChanged("PrimaryIconPath");
            }
        }

        public string FancyTitle
        {
            get { return m_fancyTitle; }
            set
            {
                m_fancyTitle = value;
                NotifyPropertyChanged("FancyTitle");
            }
        }

        public string OKButtonText
        {
            get { return m_OKButtonText; }
            set
            {
                m_OKButtonText = value;
                NotifyPropertyChanged("OKButtonText");
            }
        }

        public PrintType PrintTarget
        {
            get { return m_printTarget; }
            set
            {
                m_printTarget = value;
                NotifyPropertyChanged("PrintTarget");
            }
        }

        public Screen ScreenToPrint
        {
            get { return this.m_screenToPrint; }
            set
            {
                this.m_screenToPrint = value;
                NotifyPropertyChanged("ScreenToPrint");
            }
        }

        /// <summary>
        /// Collapsed for every file export and Visible for the three printer targets, so the
        /// preview handler is reachable only through those layouts.
        /// </summary>
        public Visibility PreviewVisibility
        {
            get { return m_previewVisibility; }
            set
            {
                m_previewVisibility = value;
                NotifyPropertyChanged("PreviewVisibility");
            }
        }

        public Visibility ConfigureVisibility
        {
            get { return m_configureVisibility; }
            set
            {
                m_configureVisibility = value;
                NotifyPropertyChanged("ConfigureVisibility");
            }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Delegates with a null screen, so the layout and later handlers must not touch
        /// ScreenToPrint for this target.
        /// </summary>
        public BoardPrintDialog(FrameworkElement element)
            : this(null, PrintType.FrameworkElement)
        {
            m_frameworkElement = element;
        }

        /// <summary>
        /// Same as the element-only constructor but keeps a screen; the OK handler then clears that
        /// screen's PrintSettings after printing.
        /// </summary>
        public BoardPrintDialog(FrameworkElement element, Screen screen)
            : this(screen, PrintType.FrameworkElement)
        {
            m_frameworkElement = element;
        }

        /// <summary>
        /// Throws before any property is set when the context denies printing and exporting, so no
        /// dialog can be built in that state.
        /// </summary>
        public BoardPrintDialog(Screen screenToPrint, PrintType printTarget)
        {
            if (BoardContext.Current.DenyExportAndPrint)
                throw new BoardClientException("Printing and exporting operations are denied", ExceptionTypeEnum.Security);

            ScreenToPrint = screenToPrint;
            PrintTarget = printTarget;
            // The print lists follow the screen's elements before the dialog and its configuration read them.
            if (PrintTarget != PrintType.FrameworkElement)
                ScreenToPrint.UpdatePrintLists();
            
            // Choose the layout depending on the destination
            if (PrintTarget == PrintType.WPF || PrintTarget == PrintType.Infragistics)
            {
                // WPF and Infragistics share this layout, which is the only one that shows both
                // the configure and the preview controls.
                PrimaryIconPath = "pack://application:,,,/TelriVio;component/Images/HeaderImages/HP-Printer_256.png";
                FancyTitle = Localize.Me("Print the current screen");
                OKButtonText = Localize.Me("Print");
                ConfigureVisibility = Visibility.Visible;
                PreviewVisibility = Visibility.Visible;
            }
            else if (PrintTarget == PrintType.DirectWPF)
            {
                PrimaryIconPath = "pack://application:,,,/TelriVio;component/Images/HeaderImages/HP-Printer_256.png";
                FancyTitle = Localize.Me("Print an hardcopy of the current screen");
                OKButtonText = Localize.Me("Print");
                ConfigureVisibility = Visibility.Collapsed;
                PreviewVisibility = Visibility.Visible;
            }
            else if (PrintTarget == PrintType.FrameworkElement)
            {
                PrimaryIconPath = "pack://application:,,,/TelriVio;component/Images/HeaderImages/HP-Printer_256.png";
                FancyTitle = Localize.Me("Print the selected element");
                OKButtonText = Localize.Me("Print");
                ConfigureVisibility = Visibility.Collapsed;
                PreviewVisibility = Visibility.Visible;
            }
            else if (printTarget == PrintType.PPT)
            {
                PrimaryIconPath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/128/ExportPowerPoint.png";
                FancyTitle = Localize.Me("Export the current screen to PowerPoint");
                OKButtonText = Localize.Me("Export");
                ConfigureVisibility = Visibility.Visible;
                PreviewVisibility = Visibility.Collapsed;
            }
            else if (printTarget == PrintType.RTF)
            {
                PrimaryIconPath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/128/ExportRTF.png";
                FancyTitle = Localize.Me("Export the current screen to an RTF document");
                OKButtonText = Localize.Me("Export");
                ConfigureVisibility = Visibility.Visible;
                PreviewVisibility = Visibility.Collapsed;
            }
            else if (printTarget == PrintType.XPS)
            {
                PrimaryIconPath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/128/ExportXPS.png";
                FancyTitle = Localize.Me("Export the current screen to a XPS document");
                OKButtonText = Localize.Me("Export");
                ConfigureVisibility = Visibility.Visible;
                PreviewVisibility = Visibility.Collapsed;
            }
            else if (printTarget == PrintType.PDF)
            {
                PrimaryIconPath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/128/ExportPDF.png";
                FancyTitle = Localize.Me("Export the current screen to a PDF document");
                OKButtonText = Localize.Me("Export");
                ConfigureVisibility = Visibility.Visible;
                PreviewVisibility = Visibility.Collapsed;
            }
            else if (printTarget == PrintType.Word)
            {
                PrimaryIconPath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/128/ExportWord.png";
                FancyTitle = Localize.Me("Export the current screen to Word");
                OKButtonText = Localize.Me("Export");
                ConfigureVisibility = Visibility.Visible;
                PreviewVisibility = Visibility.Collapsed;
            }

            // Runs after every bindable value is assigned, so the XAML loads with the header,
            // texts and visibilities already in place. A target that matches no branch leaves the
            // strings null and both visibilities at their default, Visible.
            InitializeComponent();
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Validates the chosen target, then prints or writes the file. Every cancel path returns
        /// before the final block that clears PrintSettings.
        /// </summary>
        private void _OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Asks only when the print list is empty but the page designer has content. For
            // example, 0 list entries and 3 children prompts, and No stops here, while 0 entries
            // and 0 children goes on without asking.
            if (PrintTarget != PrintType.FrameworkElement && ScreenToPrint.PrintList.Count == 0 && ScreenToPrint.PageDesigner.AllChildren.Count > 0 &&
                BoardMessageBox.Show("Your print list is empty!\r\nDo you want to continue anyway?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                e.Handled = true;
                return;
            }

            if (PrintTarget == PrintType.Word)
            {
                // Looked up before the template and overwrite checks and passed to GenerateWord on
                // both write paths.
                OfficeVersion version = ReportingUtilities.FindOfficeVersion(OfficeApplication.Word);

                // A template path that is set but points to no file is cleared before the
                // question, so it stays cleared even when the user aborts.
                if (!string.IsNullOrEmpty(ScreenToPrint.SaveTemplateDocFilePath) && !File.Exists(ScreenToPrint.SaveTemplateDocFilePath))
                {
                    ScreenToPrint.SaveTemplateDocFilePath = string.Empty;

                    if (BoardMessageBox.Show("The word template doesn't exist. Do you want to continue without template?", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        ExportAborted(e, "Word");
                        return;
                    }
                }

                // Unlike RTF and PowerPoint, no check is made here for an empty Word file path
                // before the overwrite test.
                if (File.Exists(ScreenToPrint.SaveDocFilePath))
                {
                    string filename = Path.GetFileName(ScreenToPrint.SaveDocFilePath);

                    if (BoardMessageBox.Show(string.Format(Localize.Me("'{0}' already exist.\r\nDo you want to overwrite the existing file?"), filename), Localize.Me("Overwrite"), MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                    {
                        DocumentGeneration.GenerateWord(ScreenToPrint, version, null);
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    DocumentGeneration.GenerateWord(ScreenToPrint, version, null);
                }
            }
            else if (PrintTarget == PrintType.RTF)
            {
                // An empty RTF path stops the export with a message, before any existence test on
                // the path.
                if (string.IsNullOrEmpty(ScreenToPrint.SaveRTFFilePath))
                {
                    BoardMessageBox.Show("Please specify a location for the RTF document.");
                    e.Handled = true;
                    return;
                }

                if (File.Exists(ScreenToPrint.SaveRTFFilePath))
                {
                    string filename = Path.GetFileName(ScreenToPrint.SaveRTFFilePath);

                    if (BoardMessageBox.Show(string.Format(Localize.Me("'{0}' already exist.\r\nDo you want to overwrite the existing file?"), filename), Localize.Me("Overwrite"), MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                    {
                        DocumentGeneration.GenerateRTF(ScreenToPrint, null);
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    DocumentGeneration.GenerateRTF(ScreenToPrint, null);
                }
            }
            else if (PrintTarget == PrintType.PPT)
            {
                // PowerPoint checks for a file name first, then the template, then overwrite, in
                // that order.
                if (!string.IsNullOrEmpty(ScreenToPrint.SavePPTFilePath))
                {
                    if (!string.IsNullOrEmpty(ScreenToPrint.SaveTemplatePPTFilePath) && !File.Exists(ScreenToPrint.SaveTemplatePPTFilePath))
                    {
                        ScreenToPrint.SaveTemplatePPTFilePath = string.Empty;

                        if (BoardMessageBox.Show("The PowerPoint template doesn't exist. Do you want to continue without template?", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            ExportAborted(e, "PowerPoint");
                            return;
                        }
                    }

                    if (File.Exists(ScreenToPrint.SavePPTFilePath))
                    {
                        string fileName = Path.GetFileName(ScreenToPrint.SavePPTFilePath);

                        if (BoardMessageBox.Show(string.Format(Localize.Me("'{0}' already exist.\r\nDo you want to overwrite the existing file?"), fileName), Localize.Me("Overwrite"), MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                        {
                            DocumentGeneration.GeneratePPT(ScreenToPrint, null);
                        }
                        else
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                    else
                    {
                        DocumentGeneration.GeneratePPT(ScreenToPrint, null);
                    }
                }
                else
                {
                    // This exit does not set e.Handled, unlike the other refusals in this handler.
                    BoardMessageBox.Show("In order to Export this screen to Power Point, please enter a valid file name.", "Power Point Reporting", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            else if (PrintTarget == PrintType.DirectWPF)
            {
                // Built from the screen's own PrintSettings, while the FrameworkElement paths use
                // a Clone of the client defaults.
                PrintManagerInfragistics printManager = new PrintManagerInfragistics(ScreenToPrint, ScreenToPrint.PrintSettings, null);

                // Prints the page designer's parent, cast to FrameworkElement. If the cast or the
                // print throws, it falls back to printing the page designer itself.
                try
                {
                    printManager.PrintFrameworkElement((FrameworkElement)ScreenToPrint.PageDesigner.Parent, false);
                }
                catch
                {
                    printManager.PrintFrameworkElement(ScreenToPrint.PageDesigner, false);
                }
            }
            else if (PrintTarget == PrintType.WPF)
            {
                PrintManagerInfragistics printManager = new PrintManagerInfragistics(ScreenToPrint, ScreenToPrint.PrintSettings, null);

                // WPF and the file formats all go through Print; PDF and XPS differ only by the
                // ElaborationType passed to the constructor.
                printManager.Print();
            }
            else if (PrintTarget == PrintType.PDF)
            {
                PrintManagerInfragistics printManager = new PrintManagerInfragistics(ScreenToPrint, ScreenToPrint.PrintSettings, null, PrintManagerInfragistics.ElaborationType.PDF);

                printManager.Print();
            }
            else if (PrintTarget == PrintType.XPS)
            {
                PrintManagerInfragistics printManager = new PrintManagerInfragistics(ScreenToPrint, ScreenToPrint.PrintSettings, null, PrintManagerInfragistics.ElaborationType.XPS);

                printManager.Print();
            }
            else if (PrintTarget == PrintType.FrameworkElement)
            {
                // Uses a Clone of ClientSettings.Default.PrintSettings rather than the screen's
                // settings, so this path works when ScreenToPrint is null.
                PrintManagerInfragistics printManager = new PrintManagerInfragistics(ScreenToPrint, ClientSettings.Default.PrintSettings.Clone<BoardPrintJobSettings>(), null);
                printManager.PrintFrameworkElement(m_frameworkElement, false);
            }

            // Reached after any target that did not return early, including FrameworkElement when
            // a screen was supplied; it clears the settings the managers above were given.
            if (ScreenToPrint != null)
            {
                ScreenToPrint.PrintSettings = null;
            }
        }

        /// <summary>
        /// Opens the configure dialog modally at 800 by 550 for the same screen and target, so its
        /// changes land on ScreenToPrint before OK or preview reads it.
        /// </summary>
        private void ConfigurePrintDialog_Click(object sender, RoutedEventArgs e)
        {
            BoardConfigurePrintDialog printDialog = new BoardConfigurePrintDialog(ScreenToPrint, PrintTarget);
            BoardModalWindow win = new BoardModalWindow(printDialog, printDialog.OKButton, printDialog.CancelButton);
            win.Title = Localize.Me("Configure");
            win.ShowDialog(800, 550, true);
        }

        /// <summary>
        /// Previews without writing anything, and refuses outright on an empty print list, where OK
        /// would only ask.
        /// </summary>
        private void _PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            // A missing screen ends the preview for every target except FrameworkElement, which
            // needs only m_frameworkElement.
            if (ScreenToPrint == null && PrintTarget != PrintType.FrameworkElement)
                return;

            if (PrintTarget != PrintType.FrameworkElement && ScreenToPrint != null && ScreenToPrint.PrintList.Count == 0)
            {
                BoardMessageBox.Show("Your print list is empty. Nothing to show.", "Nothing to show", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Screen-based targets preview with the screen's settings and annotations.
            // FrameworkElement and DirectWPF share one manager built from a Clone of the client
            // defaults, and passing true to PrintFrameworkElement selects preview mode.
            if (PrintTarget != PrintType.FrameworkElement && PrintTarget != PrintType.DirectWPF)
            {
                PrintManagerInfragistics printer = new PrintManagerInfragistics(ScreenToPrint, ScreenToPrint.PrintSettings, null);
                printer.PrintPreview(ScreenToPrint.PrintAnnotations);
            }
            else
            {
                PrintManagerInfragistics printManager = new PrintManagerInfragistics(ScreenToPrint, ClientSettings.Default.PrintSettings.Clone<BoardPrintJobSettings>(), null);

                if (PrintTarget == PrintType.FrameworkElement)
                {
                    printManager.PrintFrameworkElement(m_frameworkElement, true);
                }
                else if (PrintTarget == PrintType.DirectWPF)
                {
                    // Same parent-first, page-designer-fallback order as the DirectWPF print path,
                    // but in preview mode.
                    try
                    {
                        printManager.PrintFrameworkElement((FrameworkElement)ScreenToPrint.PageDesigner.Parent, true);
                    }
                    catch
                    {
                        printManager.PrintFrameworkElement(ScreenToPrint.PageDesigner, true);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Shows which export was cancelled, then marks the click handled so the caller can simply
        /// return.
        /// </summary>
        private void ExportAborted(RoutedEventArgs e, string exportTo)
        {
            BoardMessageBox.Show(string.Format(Localize.Me("Export to {0} aborted by the user."), exportTo),
                                 string.Format(Localize.Me("Export to {0}"), exportTo), MessageBoxButton.OK, MessageBoxImage.Information, false);

            e.Handled = true;
        }

        #region Form Validation
        /// <summary>
        /// Always returns true, so this dialog never blocks the host window's OK; every real check
        /// happens in _OKButton_Click.
        /// </summary>
        public bool IsDialogValid(Button sender, BoardModalWindow win)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Releases no fields of its own; it only asks the runtime for two collections, so objects
        /// freed by finalizers that run after the first pass can be reclaimed by the second.
        /// </summary>
        public void Dispose()
        {
            GC.Collect();
            GC.Collect();
        }
    }
}
