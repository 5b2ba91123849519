using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using BoardBaseClasses;
using BoardCapsuleManager;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace BoardClientLibrary
{
    /// <summary>
    /// Prints a screen (the elements of its print list, in order, one a page, under the capsule's print
    /// template) or one element: to the printer, a preview, an XPS or a PDF file.
    /// </summary>
    public class PrintManagerInfragistics
    {
        public enum ElaborationType
        {
            Printer,
            PDF,
            XPS
        }

        private static readonly Size A4 = new Size(793.7, 1122.5);

        private readonly Screen _screen;
        private readonly BoardPrintJobSettings _settings;
        private readonly string _filePath;
        private readonly ElaborationType _elaboration;

        /// <param name="settings">The printer; null for the client's.</param>
        /// <param name="filePath">The file to write; null for the screen's path of the type.</param>
        public PrintManagerInfragistics(Screen screen, BoardPrintJobSettings settings, string filePath, ElaborationType elaboration = ElaborationType.Printer)
        {
            _screen = screen;
            _settings = settings ?? ClientSettings.Default.PrintSettings;
            _filePath = filePath;
            _elaboration = elaboration;
        }

        public void Print()
        {
            Output(BuildPages(PrintElements(_screen), _screen.PrintAnnotations), false);
        }

        public void PrintPreview(bool printAnnotations)
        {
            Output(BuildPages(PrintElements(_screen), printAnnotations), true);
        }

        /// <summary>Prints the element alone on a page, as it is drawn.</summary>
        public void PrintFrameworkElement(FrameworkElement element, bool preview)
        {
            Output(BuildPages(new[] { element }, false), preview);
        }

        /// <summary>Prints the drawn screen as it is.</summary>
        public void PrintFrameworkElement(IBoardPageDesigner pageDesigner, bool preview)
        {
            PrintFrameworkElement((FrameworkElement)pageDesigner, preview);
        }

        /// <summary>The elements of the screen's print list, in its order.</summary>
        public static List<FrameworkElement> PrintElements(Screen screen)
        {
            screen.UpdatePrintLists();
            return screen.PrintList.Cast<Guid>().Select(id => screen.GetElementFromID(id, true)).OfType<FrameworkElement>().Where(e => !(e is INotPrintable)).ToList();
        }

        /// <summary>The pages, drawn at the screen's resolution, as the Word, RTF, PowerPoint and PDF files take them.</summary>
        public static List<PrintPage> RenderPages(Screen screen)
        {
            var manager = new PrintManagerInfragistics(screen, screen.PrintSettings, null);
            return manager.BuildPages(PrintElements(screen), screen.PrintAnnotations).Select(manager.Rasterize).ToList();
        }

        private PrintTicket Ticket
        {
            get
            {
                if (_settings == null || string.IsNullOrEmpty(_settings.PrinterSettings.XMLPrintTicket))
                    return null;
                return new PrintTicket(new MemoryStream(Convert.FromBase64String(_settings.PrinterSettings.XMLPrintTicket)));
            }
        }

        private bool IsLandscape
        {
            get
            {
                if (_screen != null && (_screen.IsLandscapeDocument || _screen.IsPortraitDocument))
                    return _screen.IsLandscapeDocument;
                var ticket = Ticket;
                return ticket != null && ticket.PageOrientation == PageOrientation.Landscape;
            }
        }

        private Size PageSize
        {
            get
            {
                var ticket = Ticket;
                var size = ticket != null && ticket.PageMediaSize != null && ticket.PageMediaSize.Width.HasValue
                    ? new Size(ticket.PageMediaSize.Width.Value, ticket.PageMediaSize.Height.Value) : A4;
                bool wide = size.Width > size.Height;
                return wide == IsLandscape ? size : new Size(size.Height, size.Width);
            }
        }

        private Thickness Margins
        {
            get
            {
                var margins = IsLandscape ? Utils.DefaultPrintMarginsLandscape : Utils.DefaultPrintMarginsPortrait;
                if (_screen == null)
                    return margins;
                return new Thickness(Margin(_screen.MarginLeftStr, margins.Left), Margin(_screen.MarginTopStr, margins.Top),
                    Margin(_screen.MarginRightStr, margins.Right), Margin(_screen.MarginBottomStr, margins.Bottom));
            }
        }

        private static double Margin(string text, double otherwise)
        {
            double value;
            return double.TryParse(text, out value) ? value : otherwise;
        }

        /// <summary>A page for each element (after the cover page, when the screen has one), under the template when asked.</summary>
        private List<FixedPage> BuildPages(IEnumerable<FrameworkElement> elements, bool withTemplate)
        {
            var capsule = BoardContext.Current.CurrentCapsule;
            var template = withTemplate && capsule != null ? PrintTemplateManager.GetPrintTemplate(capsule, capsule.SelectedPrintTemplate) : null;
            var pages = new List<FixedPage>();
            if (_screen != null && _screen.PrintCoverPage)
            {
                var cover = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                foreach (var line in new[] { capsule == null ? null : capsule.Name, _screen.ScreenName, DateTime.Now.ToString("D") })
                    cover.Children.Add(new TextBlock { Text = line, FontSize = 24, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(8) });
                pages.Add(NewPage(cover, null, 1));
            }
            bool fit = _screen != null && _screen.FitDataViewToPage;
            foreach (var element in elements)
            {
                var size = new Size(Math.Max(element.ActualWidth, 1), Math.Max(element.ActualHeight, 1));
                var picture = new System.Windows.Shapes.Rectangle { Width = size.Width, Height = size.Height, Fill = new VisualBrush(element) { Stretch = Stretch.Fill } };
                var box = new Viewbox { Child = picture, StretchDirection = fit ? StretchDirection.Both : StretchDirection.DownOnly };
                pages.Add(NewPage(box, template, pages.Count + 1));
            }
            return pages;
        }

        private FixedPage NewPage(UIElement content, PrintTemplateData template, int pageNumber)
        {
            var size = PageSize;
            var page = new FixedPage { Width = size.Width, Height = size.Height, Background = Brushes.White };
            var body = new DockPanel { Margin = Margins, LastChildFill = true };
            if (template != null)
            {
                page.Background = Utils.ConvertStringToBrush(template.TemplatePage.PageBackgroundString) ?? Brushes.White;
                var cells = template.TemplateCells;
                AddBand(body, Dock.Top, cells.Where(c => c.TemplateCellPosition <= TemplateCellPositionEnum.HeaderRight), pageNumber);
                AddBand(body, Dock.Bottom, cells.Where(c => c.TemplateCellPosition >= TemplateCellPositionEnum.FooterLeft), pageNumber);
            }
            body.Children.Add(content);
            body.Width = size.Width - body.Margin.Left - body.Margin.Right;
            body.Height = size.Height - body.Margin.Top - body.Margin.Bottom;
            page.Children.Add(body);
            page.Measure(size);
            page.Arrange(new Rect(size));
            page.UpdateLayout();
            return page;
        }

        /// <summary>A header or footer: its three cells side by side.</summary>
        private void AddBand(DockPanel body, Dock dock, IEnumerable<TemplateCellContent> cells, int pageNumber)
        {
            var band = new UniformGrid { Rows = 1, Columns = 3, Margin = dock == Dock.Top ? new Thickness(0, 0, 0, 8) : new Thickness(0, 8, 0, 0) };
            foreach (var cell in cells.OrderBy(c => c.TemplateCellPosition))
            {
                var text = new TextBlock
                {
                    Text = BoardClientUtils.ParseSubtitutionString(cell.CellTextContent, _screen, pageNumber),
                    FontSize = cell.CellFontSize,
                    FontFamily = new FontFamily(cell.CellFontFamilyName),
                    FontWeight = cell.CellFontWeight,
                    FontStyle = cell.CellFontStyle,
                    Foreground = Utils.ConvertStringToBrush(cell.CellForegroundString) ?? Brushes.Black,
                    HorizontalAlignment = cell.CellHorizontalAlign,
                    VerticalAlignment = cell.CellVerticalAlign,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(2)
                };
                band.Children.Add(new Border
                {
                    Child = text,
                    MinHeight = 24,
                    Background = Utils.ConvertStringToBrush(cell.ImageBackgroundGuid) ?? Utils.ConvertStringToBrush(cell.CellBackgroundString),
                    BorderBrush = Utils.ConvertStringToBrush(cell.CellBorderBrushString),
                    BorderThickness = cell.CellThickness
                });
            }
            DockPanel.SetDock(band, dock);
            body.Children.Add(band);
        }

        private double Dpi
        {
            get { return _screen != null && _screen.DPIResolution > 0 ? _screen.DPIResolution : 600; }
        }

        private PrintPage Rasterize(FixedPage page)
        {
            double scale = Dpi / 96;
            var bitmap = new RenderTargetBitmap((int)(page.Width * scale), (int)(page.Height * scale), Dpi, Dpi, PixelFormats.Pbgra32);
            bitmap.Render(page);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return new PrintPage { Png = stream.ToArray(), WidthPoints = page.Width * 72 / 96, HeightPoints = page.Height * 72 / 96 };
            }
        }

        private void Output(List<FixedPage> pages, bool preview)
        {
            if (pages.Count == 0)
            {
                BoardMessageBox.Show(Localize.Me("There is nothing to print."), Localize.Me("Print"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = PageSize;
            foreach (var page in pages)
            {
                var content = new PageContent();
                ((System.Windows.Markup.IAddChild)content).AddChild(page);
                document.Pages.Add(content);
            }
            string title = _screen == null ? Localize.Me("Element") : _screen.ScreenName;
            if (preview)
            {
                new Window { Title = Localize.Me("Print Preview") + " - " + title, Width = 900, Height = 700, Content = new DocumentViewer { Document = document } }.ShowDialog();
                return;
            }
            if (_elaboration == ElaborationType.Printer)
            {
                var dialog = new PrintDialog();
                if (Ticket != null)
                {
                    dialog.PrintQueue = new PrintQueue(new PrintServer(_settings.PrinterSettings.PrintServerName), _settings.PrinterSettings.PrinterName);
                    dialog.PrintTicket = Ticket;
                }
                dialog.PrintTicket.PageOrientation = IsLandscape ? PageOrientation.Landscape : PageOrientation.Portrait;
                dialog.PrintDocument(document.DocumentPaginator, title);
                return;
            }
            string path = FilePath();
            if (path == null)
                return;
            if (_elaboration == ElaborationType.XPS)
            {
                File.Delete(path);
                using (var xps = new XpsDocument(path, FileAccess.ReadWrite))
                    XpsDocument.CreateXpsDocumentWriter(xps).Write(document);
            }
            else
                DocumentGeneration.WritePdf(path, pages.Select(Rasterize).ToList());
            WorkspaceCommands.ShowNotification.Execute(new Notification(string.Format(Localize.Me("'{0}' written."), path)), BoardContext.Current.MainWindow);
        }

        /// <summary>The file to write; asked for when none is set (and then kept with the screen). Null when the user cancels.</summary>
        private string FilePath()
        {
            bool pdf = _elaboration == ElaborationType.PDF;
            string path = _filePath ?? (_screen == null ? null : pdf ? _screen.SavePDFFilePath : _screen.SaveXPSFilePath);
            if (!string.IsNullOrEmpty(path))
                return path;
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = pdf ? ReportingUtilities.GetPDFDialogFilter() : ReportingUtilities.GetXPSDialogFilter(), FileName = _screen == null ? null : _screen.FileName };
            if (dialog.ShowDialog() != true)
                return null;
            if (_screen != null && pdf)
                _screen.SavePDFFilePath = dialog.FileName;
            else if (_screen != null)
                _screen.SaveXPSFilePath = dialog.FileName;
            return dialog.FileName;
        }
    }
}
