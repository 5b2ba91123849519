/*
 * Covers printing and export: the print list and page settings a screen keeps in its capsule,
 * print templates and placeholder text, the share-link file, mailbox procedure messages, the
 * export permission and the document writers. The constructor creates a private temporary folder,
 * reloads the server data and connects as Admin. Dispose clears the current capsule, disconnects
 * and deletes the folder. The Control and Page stubs stand in for a screen's designer, so the
 * print lists can be driven without a window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using BoardBaseClasses;
using BoardCapsuleManager;
using BoardClientLibrary;
using BoardServerInterface;
using BoardSharedStructures;
using BoardUtilities;
using DocumentFormat.OpenXml.Packaging;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>Print and export: the documents, templates, links and mailbox messages.</summary>
    [Collection("Server")]
    public class PrintTests : IDisposable
    {
        /// <summary>
        /// A unique folder for each test instance; the constructor creates it and Dispose deletes
        /// it with its contents.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        // A page drawn as a 2 x 1 pixel picture.
        private static readonly List<PrintPage> Pages = new List<PrintPage>
        {
            new PrintPage { Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAIAAAB7QOjdAAAADUlEQVR4nGP4zwAE/wEHAAH/4iOeWQAAAABJRU5ErkJggg=="), WidthPoints = 842, HeightPoints = 595 }
        };

        public PrintTests()
        {
            Directory.CreateDirectory(_folder);
            Server.Data = null;
            var host = new HostDescription { Title = "localhost", Host = "localhost", Username = "Admin" };
            host.SetPassword("admin123");
            Server.Connect(false, host);
        }

        public void Dispose()
        {
            // Tests that make a capsule current leave it set, so it is cleared here before the
            // next test.
            BoardContext.Current.CurrentCapsule = null;
            Server.Disconnect();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Minimal toolbox control; each instance gets a new Guid, which is the value the print
        /// lists store.
        /// </summary>
        private class Control : IBoardToolboxControl
        {
            public Guid ID { get; set; } = Guid.NewGuid();
            public Guid OwnerScreen { get; set; }
        }

        /// <summary>An open screen holding the controls.</summary>
        private class Page : IBoardPageDesigner
        {
            /// <summary>
            /// Children returns the same list as AllChildren, so adding or removing through
            /// AllChildren changes what the screen sees.
            /// </summary>
            public IList Children { get { return AllChildren; } }
            public List<IBoardToolboxControl> AllChildren { get; } = new List<IBoardToolboxControl>();
            public System.Windows.DependencyObject Parent { get { return null; } }
        }

        [Fact]
        public void PrintListFollowsTheScreenAndKeepsItsOrderAndSettingsInTheCapsule()
        {
            var capsule = CapsuleManager.NewCapsule("Blank");
            var screen = capsule.Screens.Values.Single();
            var page = new Page();
            var controls = Enumerable.Range(0, 3).Select(i => new Control()).ToList();
            page.AllChildren.AddRange(controls);
            screen.PageDesigner = page;
            // With no lists set yet, UpdatePrintLists puts every child in PrintList, in page
            // order.
            screen.UpdatePrintLists();
            Assert.Equal(controls.Select(c => c.ID), screen.PrintList.Cast<Guid>());

            // The configuration dialog's OK keeps the lists as ordered; the margins that are no numbers fall back to the defaults.
            screen.PrintList = new ArrayList { controls[2].ID, controls[0].ID };
            screen.NotToPrintList = new ArrayList { controls[1].ID };
            // Removing control 0 and adding a new control checks how the lists follow changes to
            // the page.
            page.AllChildren.Remove(controls[0]);
            page.AllChildren.Add(new Control());
            screen.UpdatePrintLists();
            // Trace: PrintList was [2, 0]. Control 0 is gone from the page and is dropped, the new
            // control is appended after 2, and control 1 stays only in NotToPrintList.
            Assert.Equal(new[] { controls[2].ID, page.AllChildren[2].ID }, screen.PrintList.Cast<Guid>());
            Assert.Equal(new[] { controls[1].ID }, screen.NotToPrintList.Cast<Guid>());
            // Margins are left, top, right and bottom. 20 is kept, while x, -3 and the empty
            // string are all saved as empty, as the read-back check shows.
            screen.SetScreenPrintingMargin("20", "x", "-3", "");
            screen.SavePDFFilePath = Path.Combine(_folder, "s.pdf");
            screen.IsLandscapeDocument = true;
            screen.PageDesigner = null;

            Assert.True(CapsuleManager.SaveCapsuleAs(capsule, Path.Combine(_folder, "c.cpsx"), LocationEnum.Local));
            var saved = CapsuleManager.OpenCapsule(capsule.Path, LocationEnum.Local).Screens[screen.Guid];
            // The reopened screen is found by its Guid and must keep the same print list, margins,
            // PDF path and orientation.
            Assert.Equal(screen.PrintList, saved.PrintList);
            Assert.Equal(new[] { "20", "", "", "" }, new[] { saved.MarginLeftStr, saved.MarginTopStr, saved.MarginRightStr, saved.MarginBottomStr });
            Assert.Equal(screen.SavePDFFilePath, saved.SavePDFFilePath);
            Assert.True(saved.IsLandscapeDocument);
            // Word and DOC are two names for the same PrintType value.
            Assert.Equal(PrintType.Word, PrintType.DOC);
        }

        [Fact]
        public void TemplateCellPlaceholdersAreFilledForTheScreenAndTheTemplateIsSavedInTheCapsule()
        {
            var capsule = CapsuleManager.NewCapsule("Blank");
            var screen = capsule.Screens.Values.Single();
            screen.DefaultDatabase = "Sales";
            // A Sales selection on entity 3 that includes elements 1 and 2; it prints as City:
            // Milan, Rome.
            screen.Filters.Selections["Sales"] = new List<UserSelection> { new UserSelection(3, UserSelectionMode.Include) { ElementsList = { new UserSelectionElement(1), new UserSelectionElement(2) } } };
            BoardContext.Current.CurrentCapsule = capsule;
            // Trace of the substitution: @Capsule gives New Capsule, @Screen gives Screen 1,
            // @DataBase the screen's default database, @PageNumber the 4 passed in, @UserName the
            // connected Admin, and @Selection the screen's selection.
            Assert.Equal("New Capsule / Screen 1 / Sales / page 4 / Admin / City: Milan, Rome",
                BoardClientUtils.ParseSubtitutionString("@Capsule / @Screen / @DataBase / page @PageNumber / @UserName / @Selection", screen, 4));

            var guid = Guid.NewGuid();
            var cell = new TemplateCellContent { TemplateCellPosition = TemplateCellPositionEnum.FooterRight, CellTextContent = "@PageNumber" };
            // The template is stored under the caller's Guid, and SelectedPrintTemplate is then
            // set to that Guid.
            PrintTemplateManager.AddPrintTemplate(capsule, new TemplatePageContent { PageBackgroundString = "#FFFFFFFF" }, new List<TemplateCellContent> { cell }, guid);
            capsule.SelectedPrintTemplate = guid;
            Assert.True(CapsuleManager.SaveCapsuleAs(capsule, Path.Combine(_folder, "t.cpsx"), LocationEnum.Local));
            var saved = CapsuleManager.OpenCapsule(capsule.Path, LocationEnum.Local);
            var template = PrintTemplateManager.GetPrintTemplate(saved, saved.SelectedPrintTemplate);
            // The saved template keeps the placeholder as written; it is not replaced when the
            // capsule is saved.
            Assert.Equal("@PageNumber", template.TemplateCells.Single(c => c.TemplateCellPosition == TemplateCellPositionEnum.FooterRight).CellTextContent);
            Assert.Equal("#FFFFFFFF", template.TemplatePage.PageBackgroundString);

            PrintTemplateManager.DeletePrintTemplate(saved, guid);
            // After deletion, looking up the same Guid returns null.
            Assert.Null(PrintTemplateManager.GetPrintTemplate(saved, guid));
        }

        [Fact]
        public void ShareLinkFileIsWrittenAndReadBackWithItsSelection()
        {
            var filters = new ClientFilters();
            filters.Selections["Sales"] = new List<UserSelection> { new UserSelection(3, UserSelectionMode.Include) { ElementsList = { new UserSelectionElement(2) } } };
            string path = Path.Combine(_folder, "Board", "BoardAttachment.board");
            // The link stores capsule, host and screen as plain text, and the selection as the
            // string returned by EncodeFilters.
            SerializationHelper.SerializeToXmlFile(new BoardActivationParams { Capsule = "Sales\\Budget.cpsx", Host = "srv:9700", Screen = "Screen 1", Selection = filters.EncodeFilters() }, path, true);

            var link = SerializationHelper.DeserializeFromXmlString<BoardActivationParams>(File.ReadAllText(path));
            Assert.Equal(new[] { "Sales\\Budget.cpsx", "srv:9700", "Screen 1" }, new[] { link.Capsule, link.Host, link.Screen });
            // The Selection field is decoded as base64 holding a ClientFilters written by
            // DataContractSerializer, and element 2 of entity 3 must come back.
            var selection = (ClientFilters)new DataContractSerializer(typeof(ClientFilters)).ReadObject(new MemoryStream(Convert.FromBase64String(link.Selection)));
            Assert.Equal(2, selection.GetClientSelection("Sales", 3).ElementsList.Single().ElementIdx);
        }

        [Fact]
        public void MailboxProcedureMessagesAreDeletedOrExecutedWithTheirProcedure()
        {
            // Admin's mailbox in the server data holds exactly one checkpointed and one frozen
            // procedure message, plus the plain message checked at the end.
            var messages = Server.GetMailboxMessages();
            var checkpointed = messages.OfType<CheckpointedProcedureMessage>().Single();
            var frozen = messages.OfType<FrozenProcedureMessage>().Single();

            // As the message viewer removes a message: the procedure's context first, then the message.
            Assert.Equal("Load budget", Server.GetCheckpointProcedure(checkpointed.ContextID));
            // Both effects are checked: the message is gone from the mailbox, and its context ID
            // no longer resolves to a procedure.
            MessaggeHelper.DeleteMessage(checkpointed.Guid);
            Assert.DoesNotContain(Server.GetMailboxMessages(), m => m.Guid == checkpointed.Guid);
            Assert.Null(Server.GetCheckpointProcedure(checkpointed.ContextID));

            // Executed, the frozen message runs its database procedure, Close month, which clears Balance, as a task that ends with it.
            ServiceLocator.ProcedureSerializer = new Procedures.ProcedureSerializer();
            MessaggeHelper.ExecuteMessage(frozen);
            Assert.DoesNotContain(Server.GetMailboxMessages(), m => m.Guid == frozen.Guid);
            // After the run, Finance's Balance cube has no cells and no FLW.Procedure task is
            // left.
            Assert.Empty(Server.Data.Databases.Single(d => d.Name == "Finance").Cubes.Single(c => c.Name == "Balance").Cells);
            Assert.DoesNotContain(Server.GetAllTasks(), t => t.FullMethodName == "FLW.Procedure");
            // With both procedure messages gone, the plain MailboxMessage is the only one left.
            Assert.IsType<MailboxMessage>(Server.GetMailboxMessages().Single());
        }

        [Fact]
        public void ExportAndPrintAreDeniedByTheUsersSecurityProfile()
        {
            // The flag follows Admin's Administrators profile. Changing the profile in the server
            // data flips it without reconnecting, and disconnecting makes it false again.
            Assert.False(BoardContext.Current.DenyExportAndPrint);
            Server.Data.SecurityProfiles.Single(p => p.ProfileName == "Administrators").DenyExportAndPrint = true;
            Assert.True(BoardContext.Current.DenyExportAndPrint);
            Server.Disconnect();
            Assert.False(BoardContext.Current.DenyExportAndPrint);
        }

        [Fact]
        public void ExportsWriteDocumentsOfTheirFormat()
        {
            string word = Path.Combine(_folder, "s.docx"), slides = Path.Combine(_folder, "s.pptx"), rtf = Path.Combine(_folder, "s.rtf"), pdf = Path.Combine(_folder, "s.pdf");
            DocumentGeneration.WriteWord(word, Pages, null);
            DocumentGeneration.WritePowerPoint(slides, Pages, null);
            DocumentGeneration.WriteRtf(rtf, Pages);
            DocumentGeneration.WritePdf(pdf, Pages);

            // The Word document must hold one image part, and the PowerPoint file one slide with
            // one image, matching the single page.
            using (var document = WordprocessingDocument.Open(word, false))
                Assert.Single(document.MainDocumentPart.ImageParts);
            using (var document = PresentationDocument.Open(slides, false))
                Assert.Single(document.PresentationPart.SlideParts.Single().ImageParts);
            Assert.StartsWith("{\\rtf1", File.ReadAllText(rtf));
            // The RTF embeds the picture as PNG with a width of 2 and a height of 1, the picture's
            // pixel size.
            Assert.Contains("\\pngblip\\picw2\\pich1", File.ReadAllText(rtf));
            // The PDF page is 842 points wide, the page's WidthPoints; Assert.Equal with precision
            // 0 compares the values rounded to whole points.
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                Assert.Equal(842, document.Pages[0].Width.Point, 0);
        }
    }
}
