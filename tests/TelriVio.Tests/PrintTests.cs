using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BoardClientLibrary;
using DocumentFormat.OpenXml.Packaging;
using Xunit;

namespace TelriVio.Tests
{
    /// <summary>Print and export (jobs 26 to 30): the documents, templates, links and mailbox messages.</summary>
    [Collection("Server")]
    public class PrintTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        // A page drawn as a 2 x 1 pixel picture.
        private static readonly List<PrintPage> Pages = new List<PrintPage>
        {
            new PrintPage { Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAIAAAB7QOjdAAAADUlEQVR4nGP4zwAE/wEHAAH/4iOeWQAAAABJRU5ErkJggg=="), WidthPoints = 842, HeightPoints = 595 }
        };

        public PrintTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ExportsWriteDocumentsOfTheirFormat()
        {
            string word = Path.Combine(_folder, "s.docx"), slides = Path.Combine(_folder, "s.pptx"), rtf = Path.Combine(_folder, "s.rtf"), pdf = Path.Combine(_folder, "s.pdf");
            DocumentGeneration.WriteWord(word, Pages, null);
            DocumentGeneration.WritePowerPoint(slides, Pages, null);
            DocumentGeneration.WriteRtf(rtf, Pages);
            DocumentGeneration.WritePdf(pdf, Pages);

            using (var document = WordprocessingDocument.Open(word, false))
                Assert.Single(document.MainDocumentPart.ImageParts);
            using (var document = PresentationDocument.Open(slides, false))
                Assert.Single(document.PresentationPart.SlideParts.Single().ImageParts);
            Assert.StartsWith("{\\rtf1", File.ReadAllText(rtf));
            Assert.Contains("\\pngblip\\picw2\\pich1", File.ReadAllText(rtf));
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                Assert.Equal(842, document.Pages[0].Width.Point, 0);
        }
    }
}
