/*
 * Turns a screen's rendered pages, each a PNG with its size in points, into Word, RTF, PowerPoint
 * or PDF files. Each Generate method first settles the target path through Target, then renders
 * the pages, hands them to the matching Write method and shows a notice. Word and PowerPoint can
 * start from a template copied over the target, while RTF is built as text with the pictures
 * hex-encoded. Every writer scales each picture into its page or slide with Fit, keeping its
 * proportions, except PDF, which sizes each page to its own picture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardUtilities.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using P = DocumentFormat.OpenXml.Presentation;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace BoardClientLibrary
{
    /// <summary>A page as the documents take it: its picture (PNG) and its size in points.</summary>
    public class PrintPage
    {
        /// <summary>
        /// The PNG bytes of one page; Pixels reads its header, WriteRtf hex-encodes it, and the
        /// other writers embed it unchanged.
        /// </summary>
        public byte[] Png { get; set; }
        /// <summary>
        /// Points are 1/72 inch; Word and RTF multiply them by 20 for twips, and PowerPoint by
        /// EmuPerPoint for EMUs.
        /// </summary>
        public double WidthPoints { get; set; }
        public double HeightPoints { get; set; }

        /// <summary>Width and height of the picture in pixels, from its PNG header.</summary>
        public int[] Pixels
        {
            // A PNG starts with an 8-byte signature, then the IHDR chunk's 4-byte length and
            // 4-byte type, so width sits at bytes 16 to 19 and height at 20 to 23, both
            // big-endian; each is rebuilt by shifting its four bytes together. Fewer than 24 bytes
            // throws.
            get { return new[] { 16, 20 }.Select(i => (Png[i] << 24) | (Png[i + 1] << 16) | (Png[i + 2] << 8) | Png[i + 3]).ToArray(); }
        }
    }

    /// <summary>Writes a screen's pages (PrintManagerInfragistics draws them) as Word, RTF, PowerPoint and PDF files.</summary>
    public static class DocumentGeneration
    {
        /// <summary>
        /// Declares the DrawingML (a) and relationship (r) prefixes and ends in a space, so other
        /// declarations can follow it inside the same tag.
        /// </summary>
        private const string Ns = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" ";
        /// <summary>
        /// Adds the PresentationML (p) prefix for the slide, master, layout and presentation parts.
        /// </summary>
        private const string PresentationNs = Ns + "xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";
        /// <summary>
        /// The non-visual and group properties that open each shape tree written here; id 1 belongs
        /// to the tree itself, so the picture on a slide takes id 2.
        /// </summary>
        private const string EmptyTree = "<p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>";
        /// <summary>
        /// 914400 EMUs per inch divided by 72 points per inch; Word extents and PowerPoint sizes
        /// are both in EMUs.
        /// </summary>
        private const long EmuPerPoint = 12700;

        /// <param name="filePath">The file to write; null for the screen's.</param>
        public static void GenerateWord(Screen screen, OfficeVersion version, string filePath)
        {
            // An explicit path wins, then the screen's SaveDocFilePath; only when both are empty
            // is the user asked, and the lambda stores the chosen name on the screen.
            string path = Target(filePath ?? screen.SaveDocFilePath, ReportingUtilities.GetWordDialogFilter(false), screen, p => screen.SaveDocFilePath = p);
            if (path == null)
                return;
            // Pages are rendered only after the path is settled, so a cancelled dialog renders
            // nothing.
            WriteWord(path, PrintManagerInfragistics.RenderPages(screen), screen.SaveTemplateDocFilePath);
            Written(path);
            // The Office that opens Word documents prints it.
            if (screen.AutoPrintDocFile && version != OfficeVersion.NoOffice)
                Process.Start(new ProcessStartInfo(path) { Verb = "print", UseShellExecute = true });
        }

        public static void GenerateRTF(Screen screen, string filePath)
        {
            // Same path resolution as Word, with SaveRTFFilePath and the RTF filter; RTF takes no
            // template.
            string path = Target(filePath ?? screen.SaveRTFFilePath, ReportingUtilities.GetRTFDialogFilter(), screen, p => screen.SaveRTFFilePath = p);
            if (path == null)
                return;
            WriteRtf(path, PrintManagerInfragistics.RenderPages(screen));
            Written(path);
        }

        public static void GeneratePPT(Screen screen, string filePath)
        {
            // Uses SavePPTFilePath, may start from SaveTemplatePPTFilePath, and is never printed.
            string path = Target(filePath ?? screen.SavePPTFilePath, ReportingUtilities.GetPowerPointDialogFilter(false), screen, p => screen.SavePPTFilePath = p);
            if (path == null)
                return;
            WritePowerPoint(path, PrintManagerInfragistics.RenderPages(screen), screen.SaveTemplatePPTFilePath);
            Written(path);
        }

        /// <summary>The file to write; asked for when none is set (and then kept with the screen). Null when the user cancels.</summary>
        private static string Target(string path, string filter, Screen screen, Action<string> keep)
        {
            // An empty string counts as unset, the same as null.
            if (!string.IsNullOrEmpty(path))
                return path;
            // The dialog proposes the screen's FileName; ShowDialog returns a nullable bool, so a
            // dialog closed without an answer (null) cancels just as false does.
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = filter, FileName = screen.FileName };
            if (dialog.ShowDialog() != true)
                return null;
            // The name is stored through the caller's setter, so the next export of that format
            // reuses it without asking.
            keep(dialog.FileName);
            return dialog.FileName;
        }

        private static void Written(string path)
        {
            // The message is localized before the path goes in; the main window is the command's
            // target.
            WorkspaceCommands.ShowNotification.Execute(new Notification(string.Format(Localize.Me("'{0}' written."), path)), BoardContext.Current.MainWindow);
        }

        /// <summary>Scales w x h into the box, keeping its proportions.</summary>
        private static long[] Fit(double width, double height, double boxWidth, double boxHeight)
        {
            // The smaller ratio wins, so neither side overflows: a 600x800 page in a 400x400 box
            // gives min(0.667, 0.5) = 0.5 and 300x400.
            double scale = Math.Min(boxWidth / width, boxHeight / height);
            // Truncated to whole units; Word passes points and converts afterwards, PowerPoint
            // passes EMUs directly.
            return new[] { (long)(width * scale), (long)(height * scale) };
        }

        /// <summary>A page a picture; after the template's content when there is one (its page set-up stays).</summary>
        public static void WriteWord(string path, List<PrintPage> pages, string templatePath)
        {
            // An empty template path, or one naming no file, falls back to a new document.
            bool fromTemplate = !string.IsNullOrEmpty(templatePath) && File.Exists(templatePath);
            // The target is overwritten with a copy, and only the copy is opened for writing.
            if (fromTemplate)
                File.Copy(templatePath, path, true);
            using (var document = fromTemplate ? WordprocessingDocument.Open(path, true) : WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                // A copied template still carries the template type; switching it makes the saved
                // file an ordinary document.
                if (document.DocumentType == WordprocessingDocumentType.Template)
                    document.ChangeDocumentType(WordprocessingDocumentType.Document);
                // Only a new document lacks these parts; an opened template keeps its own.
                var main = document.MainDocumentPart ?? document.AddMainDocumentPart();
                if (main.Document == null)
                    main.Document = new W.Document(new W.Body());
                var body = main.Document.Body;
                // The body's last section properties hold the page set-up of the final section;
                // the pictures go before them so they fall in that section. A new document needs
                // at least one page here.
                var section = body.Elements<W.SectionProperties>().LastOrDefault();
                if (section == null)
                {
                    // The first page's size, no margins.
                    section = new W.SectionProperties(new W.PageSize { Width = (UInt32Value)(uint)(pages[0].WidthPoints * 20), Height = (UInt32Value)(uint)(pages[0].HeightPoints * 20) },
                        new W.PageMargin { Top = 0, Bottom = 0, Left = 0U, Right = 0U, Header = 0U, Footer = 0U });
                    // Twips are points times 20: a 595x842 point page gives 11900x16840.
                    body.Append(section);
                }
                var size = section.GetFirstChild<W.PageSize>();
                // A section without margins counts as zero margins; Top and Bottom are signed
                // values, Left and Right unsigned.
                var margin = section.GetFirstChild<W.PageMargin>() ?? new W.PageMargin { Top = 0, Bottom = 0, Left = 0U, Right = 0U };
                // Twips to points; a little room is left so that a picture does not push the next page.
                double boxWidth = ((double)size.Width.Value - margin.Left.Value - margin.Right.Value) / 20 * 0.98;
                // With zero margins on an 11900x16840 twip page the box is 595 x 0.98 = 583.1 by
                // 842 x 0.98 = 825.16 points.
                double boxHeight = ((double)size.Height.Value - margin.Top.Value - margin.Bottom.Value) / 20 * 0.98;
                for (int i = 0; i < pages.Count; i++)
                {
                    // Each page gets its own image part, whose relationship id is read back
                    // through GetIdOfPart for r:embed.
                    var image = main.AddImagePart(ImagePartType.Png);
                    using (var stream = new MemoryStream(pages[i].Png))
                        image.FeedData(stream);
                    // Fitted in points, then turned into the EMUs that wp:extent and a:ext expect.
                    var extent = Fit(pages[i].WidthPoints, pages[i].HeightPoints, boxWidth, boxHeight).Select(v => v * EmuPerPoint).ToArray();
                    // A centred paragraph without spacing holding one inline picture, whose ids
                    // are the page number i + 1; all but the first picture of a new document start
                    // with a page break, so template content and each earlier picture end their
                    // page.
                    var paragraph = new W.Paragraph(string.Format(
                        "<w:p xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" {0}>" +
                        "<w:pPr><w:spacing w:before=\"0\" w:after=\"0\"/><w:jc w:val=\"center\"/></w:pPr><w:r>{1}<w:drawing><wp:inline><wp:extent cx=\"{2}\" cy=\"{3}\"/><wp:docPr id=\"{4}\" name=\"Page {4}\"/>" +
                        "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic><pic:nvPicPr><pic:cNvPr id=\"{4}\" name=\"Page {4}.png\"/><pic:cNvPicPr/></pic:nvPicPr>" +
                        "<pic:blipFill><a:blip r:embed=\"{5}\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill><pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{2}\" cy=\"{3}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing></w:r></w:p>",
                        Ns, i == 0 && !fromTemplate ? "" : "<w:br w:type=\"page\"/>", extent[0], extent[1], i + 1, main.GetIdOfPart(image)));
                    // Inserting each paragraph before the section properties keeps the pages in
                    // order.
                    body.InsertBefore(paragraph, section);
                }
                // Saves the main part; the package is written out when the using block disposes
                // the document.
                main.Document.Save();
            }
        }

        /// <summary>A page a picture (PNG), pages of the first page's size.</summary>
        public static void WriteRtf(string path, List<PrintPage> pages)
        {
            // Built in memory and written as ASCII; the hex-encoded pictures need nothing beyond
            // it.
            var rtf = new StringBuilder();
            // Paper size in twips from the first page, zero margins, and \landscape when it is
            // wider than tall; the doubled braces are literal braces in AppendFormat. Needs at
            // least one page.
            rtf.AppendFormat("{{\\rtf1\\ansi\\deff0\\paperw{0}\\paperh{1}\\margl0\\margr0\\margt0\\margb0{2}\n", (int)(pages[0].WidthPoints * 20), (int)(pages[0].HeightPoints * 20), pages[0].WidthPoints > pages[0].HeightPoints ? "\\landscape" : "");
            for (int i = 0; i < pages.Count; i++)
            {
                // \picw and \pich take the picture's pixel size from its PNG header.
                var pixels = pages[i].Pixels;
                // Every page is fitted into 98% of the first page's size, so a later, larger page
                // shrinks onto the shared paper.
                var goal = Fit(pages[i].WidthPoints, pages[i].HeightPoints, pages[0].WidthPoints * 0.98, pages[0].HeightPoints * 0.98);
                // \picwgoal and \pichgoal are in twips, hence x 20; \page before all but the first
                // picture starts a new page, and \qc centres it.
                rtf.AppendFormat("{0}\\pard\\qc{{\\pict\\pngblip\\picw{1}\\pich{2}\\picwgoal{3}\\pichgoal{4}\n", i == 0 ? "" : "\\page", pixels[0], pixels[1], goal[0] * 20, goal[1] * 20);
                // BitConverter gives "AB-CD-..."; dropping the dashes leaves plain hex, two
                // characters per byte, then the picture group closes.
                rtf.Append(BitConverter.ToString(pages[i].Png).Replace("-", "")).Append("}\\par\n");
            }
            // The final brace closes the group opened by {\rtf1.
            File.WriteAllText(path, rtf.Append("}").ToString(), Encoding.ASCII);
        }

        /// <summary>A slide a page; after the template's slides, on its first layout, when there is one.</summary>
        public static void WritePowerPoint(string path, List<PrintPage> pages, string templatePath)
        {
            // Same template handling as Word: a missing or empty template path creates a new
            // presentation.
            bool fromTemplate = !string.IsNullOrEmpty(templatePath) && File.Exists(templatePath);
            if (fromTemplate)
                File.Copy(templatePath, path, true);
            using (var document = fromTemplate ? PresentationDocument.Open(path, true) : PresentationDocument.Create(path, PresentationDocumentType.Presentation))
            {
                if (document.DocumentType == PresentationDocumentType.Template)
                    document.ChangeDocumentType(PresentationDocumentType.Presentation);
                // A new presentation takes its slide size from the first page; a template keeps
                // its own size and master.
                var presentation = fromTemplate ? document.PresentationPart : NewPresentation(document, pages[0]);
                // Slides use the first layout of the first master; First throws when there is
                // none.
                var layout = presentation.SlideMasterParts.First().SlideLayoutParts.First();
                // A template without a slide id list gets one right after the master id list.
                var slideList = presentation.Presentation.SlideIdList ?? presentation.Presentation.InsertAfter(new P.SlideIdList(), presentation.Presentation.SlideMasterIdList);
                // The highest slide id present, or 255 when there is none, so the first added
                // slide gets 256 and ids never repeat.
                uint id = slideList.Elements<P.SlideId>().Select(s => s.Id.Value).DefaultIfEmpty(255U).Max();
                var slideSize = presentation.Presentation.SlideSize;
                foreach (var page in pages)
                {
                    // The slide part is related to the presentation, then linked to the layout and
                    // given its picture.
                    var slide = presentation.AddNewPart<SlidePart>();
                    slide.AddPart(layout);
                    var image = slide.AddImagePart(ImagePartType.Png);
                    using (var stream = new MemoryStream(page.Png))
                        image.FeedData(stream);
                    // Fitted directly in EMUs against the slide size, then centred: each offset is
                    // half the room left over.
                    var extent = Fit(page.WidthPoints, page.HeightPoints, slideSize.Cx.Value, slideSize.Cy.Value);
                    // The picture takes id 2 after the tree's 1, is stretched over the fitted
                    // rectangle, and the slide keeps the master's colours.
                    Feed(slide, string.Format("<p:sld {0}><p:cSld><p:spTree>{1}<p:pic><p:nvPicPr><p:cNvPr id=\"2\" name=\"Page\"/><p:cNvPicPr/><p:nvPr/></p:nvPicPr>" +
                        "<p:blipFill><a:blip r:embed=\"{2}\"/><a:stretch><a:fillRect/></a:stretch></p:blipFill><p:spPr><a:xfrm><a:off x=\"{3}\" y=\"{4}\"/><a:ext cx=\"{5}\" cy=\"{6}\"/></a:xfrm>" +
                        "<a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr></p:pic></p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>",
                        PresentationNs, EmptyTree, slide.GetIdOfPart(image), (slideSize.Cx - extent[0]) / 2, (slideSize.Cy - extent[1]) / 2, extent[0], extent[1]));
                    // Appending the id with the slide's relationship id sets the slide order; ++id
                    // makes each new id one above the last.
                    slideList.Append(new P.SlideId { Id = ++id, RelationshipId = presentation.GetIdOfPart(slide) });
                }
                // Saves the presentation part; disposal writes the package.
                presentation.Presentation.Save();
            }
        }

        /// <summary>A presentation with slides of the page's size and a blank layout over a plain theme.</summary>
        private static PresentationPart NewPresentation(PresentationDocument document, PrintPage page)
        {
            var presentation = document.AddPresentationPart();
            // Fixed relationship ids: rId1 on the presentation matches the r:id of sldMasterIdLst
            // below, and rId1 on the master matches its sldLayoutIdLst.
            var master = presentation.AddNewPart<SlideMasterPart>("rId1");
            var layout = master.AddNewPart<SlideLayoutPart>("rId1");
            // The layout also relates back to its master.
            layout.AddPart(master);
            var theme = master.AddNewPart<ThemePart>("rId2");
            // The theme is related to both the master and the presentation, under rId2 on each.
            presentation.AddPart(theme, "rId2");
            // Twelve scheme colours; lt1 and lt2 (indexes 1 and 3) are white, all others black.
            string colours = string.Concat(new[] { "dk1", "lt1", "dk2", "lt2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hlink", "folHlink" }
                .Select((name, i) => string.Format("<a:{0}><a:srgbClr val=\"{1}\"/></a:{0}>", name, i == 1 || i == 3 ? "FFFFFF" : "000000")));
            string font = "<a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/>";
            string fill = "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";
            // Three fill, line and effect styles each, filled with the placeholder colour; the
            // same fills serve as background fills.
            Feed(theme, string.Format("<a:theme {0} name=\"Plain\"><a:themeElements><a:clrScheme name=\"Plain\">{1}</a:clrScheme><a:fontScheme name=\"Plain\"><a:majorFont>{2}</a:majorFont><a:minorFont>{2}</a:minorFont></a:fontScheme>" +
                "<a:fmtScheme name=\"Plain\"><a:fillStyleLst>{3}</a:fillStyleLst><a:lnStyleLst>{4}</a:lnStyleLst><a:effectStyleLst>{5}</a:effectStyleLst><a:bgFillStyleLst>{3}</a:bgFillStyleLst></a:fmtScheme></a:themeElements></a:theme>",
                Ns, colours, font, string.Concat(Enumerable.Repeat(fill, 3)), string.Concat(Enumerable.Repeat("<a:ln>" + fill + "</a:ln>", 3)), string.Concat(Enumerable.Repeat("<a:effectStyle><a:effectLst/></a:effectStyle>", 3))));
            // The colour map points backgrounds at the light colours and text at the dark ones.
            Feed(master, string.Format("<p:sldMaster {0}><p:cSld><p:spTree>{1}</p:spTree></p:cSld><p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>" +
                "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/></p:sldLayoutIdLst></p:sldMaster>", PresentationNs, EmptyTree));
            Feed(layout, string.Format("<p:sldLayout {0} type=\"blank\"><p:cSld name=\"Blank\"><p:spTree>{1}</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>", PresentationNs, EmptyTree));
            // Slide size is the page's size in EMUs: an 842x595 point page gives 10693400x7556500.
            presentation.Presentation = new P.Presentation(string.Format("<p:presentation {0}><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId1\"/></p:sldMasterIdLst><p:sldIdLst/>" +
                "<p:sldSz cx=\"{1}\" cy=\"{2}\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>", PresentationNs, (long)(page.WidthPoints * EmuPerPoint), (long)(page.HeightPoints * EmuPerPoint)));
            return presentation;
        }

        /// <summary>
        /// Replaces the part's content with the XML string's UTF-8 bytes.
        /// </summary>
        private static void Feed(OpenXmlPart part, string xml)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                part.FeedData(stream);
        }

        /// <summary>A page a picture, each page of its own size.</summary>
        public static void WritePdf(string path, List<PrintPage> pages)
        {
            // Disposed after saving.
            using (var document = new PdfDocument())
            {
                foreach (var page in pages)
                {
                    var pdfPage = document.AddPage();
                    // Each PDF page takes its own picture's size, so pages of mixed sizes stay as
                    // they are.
                    pdfPage.Width = XUnit.FromPoint(page.WidthPoints);
                    pdfPage.Height = XUnit.FromPoint(page.HeightPoints);
                    // The picture covers the whole page from its top-left corner.
                    using (var graphics = XGraphics.FromPdfPage(pdfPage))
                    using (var image = XImage.FromStream(new MemoryStream(page.Png)))
                        graphics.DrawImage(image, 0, 0, page.WidthPoints, page.HeightPoints);
                }
                // Writes the file at path.
                document.Save(path);
            }
        }
    }
}
