/*
 * These tests run capsules and server data through full round trips: build a capsule, save it into
 * a temporary folder or onto the server, open it again and compare. The constructor clears
 * Server.Data and connects to localhost as the administrator; Dispose disconnects and deletes the
 * folder. The class is in the xunit collection named Server, so its tests do not run in parallel
 * with other tests in that collection, which use the same static server connection.
 */
using System;
using System.IO;
using System.Linq;
using BoardCapsuleManager;
using BoardSharedStructures;
using BoardUtilities;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>The capsules: new, open, save, the server's capsule tree, passwords and the capsule's parts.</summary>
    [Collection("Server")]
    public class CapsuleTests : IDisposable
    {
        /// <summary>
        /// xunit builds a new instance for each test, so each test gets its own folder named by a
        /// fresh GUID under the temp path.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public CapsuleTests()
        {
            Directory.CreateDirectory(_folder);
            Server.Data = null;
            var host = new HostDescription { Title = "localhost", Host = "localhost", Username = "Admin" };
            host.SetPassword("admin123");
            Server.Connect(false, host);
        }

        public void Dispose()
        {
            Server.Disconnect();
            // Deleting recursively also removes the capsules and media the test wrote; without
            // true, a non-empty folder would throw.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void NewCapsuleSavedAndOpenedAgainHasItsScreensAndTemplate()
        {
            // Going by the asserts, a new capsule has one screen named "Screen 1" that follows the
            // named template. The opened capsule is named "Sales" after the file name without its
            // extension. capsule.Path holds the saved path afterwards.
            var capsule = CapsuleManager.NewCapsule("Google");
            Assert.True(CapsuleManager.SaveCapsuleAs(capsule, Path.Combine(_folder, "Sales.cpsx"), LocationEnum.Local));

            var opened = CapsuleManager.OpenCapsule(capsule.Path, LocationEnum.Local);
            var screen = opened.ScreenList.Single();
            Assert.Equal("Sales", opened.Name);
            Assert.Equal("Screen 1", screen.Value);
            // TemplatesMapping maps a screen's GUID to its template's GUID, boxed, hence the cast;
            // ScreenTemplateList maps that GUID to the template's name.
            Assert.Equal("Google", opened.ScreenTemplateList[(Guid)opened.TemplatesMapping[screen.Key]]);
            Assert.Equal("Screen 1", opened.Screens[screen.Key].ScreenName);
            Assert.NotNull(opened.Screens[screen.Key].TemplateXaml);
        }

        [Fact]
        public void CapsuleSavedOnTheServerIsOpenedFromItsTree()
        {
            var capsule = CapsuleManager.NewCapsule("Blank");
            // Remote paths are relative to the server's capsule root and use backslashes; the
            // capsule tree lists them in the same form.
            Assert.True(CapsuleManager.SaveCapsuleAs(capsule, "Sales\\Budget.cpsx", LocationEnum.Remote));

            Assert.Contains("Sales\\Budget.cpsx", Server.GetCapsulesTree().GetFiles());
            var opened = CapsuleManager.OpenCapsule("Sales\\Budget.cpsx", LocationEnum.Remote);
            Assert.Equal("Budget", opened.Name);
            Assert.Equal(capsule.ScreenList.Keys, opened.ScreenList.Keys);
            // A capsule made from "Blank" lists no templates.
            Assert.Empty(opened.ScreenTemplateList);
        }

        [Fact]
        public void FolderTreeFollowsMakeRenameAndDelete()
        {
            // Both the leading-backslash form and the plain relative form are accepted as folder
            // paths.
            Server.MakeDirectory("\\Plans");
            Server.MakeDirectory("Plans\\2026");
            Server.SaveCapsule("Plans\\2026\\Q1.cpsx", CapsuleManager.NewCapsule("Blank"));
            Server.RenameCapsule("Plans\\2026\\Q1.cpsx", "Plans\\2026\\Q2.cpsx");
            var tree = Server.RenameDirectory("Plans\\2026", "Plans\\2027");
            Assert.Equal(new[] { "Plans\\2027\\Q2.cpsx" }, tree.GetFiles());
            // The server's data already holds the Finance and Sales folders; the children come
            // back sorted by name.
            Assert.Equal(new[] { "Finance", "Plans", "Sales" }, tree.Children.Select(c => c.Name));

            Assert.Empty(Server.DeleteCapsule("Plans\\2027\\Q2.cpsx").GetFiles());
            Assert.DoesNotContain(Server.DeleteDirectory("Plans").Children, c => c.Name == "Plans");
            // Making a folder that already exists, or reading a capsule that does not exist, fails
            // with BoardClientException.
            Assert.Throws<BoardClientException>(() => Server.MakeDirectory("Sales"));
            Assert.Throws<BoardClientException>(() => Server.GetCapsule("Sales\\Missing.cpsx"));
        }

        [Fact]
        public void ProtectedCapsuleKeepsItsPasswordAndChecksIt()
        {
            var capsule = CapsuleManager.NewCapsule("Blank");
            // Only a hash of the password is stored. isPwdOk hashes the typed text and returns
            // SameCapsuleHash when it matches and PwdKO when it does not.
            capsule.OpeningSecurityToken = Utils.ComputeHash("secret");
            CapsuleManager.SaveCapsuleAs(capsule, Path.Combine(_folder, "Locked.cpsx"), LocationEnum.Local);

            var opened = CapsuleManager.OpenCapsule(capsule.Path, LocationEnum.Local);
            Assert.Equal(BoardSharedStructures.Security.CheckPasswordResult.SameCapsuleHash, Utils.isPwdOk("secret", opened.OpeningSecurityToken));
            Assert.Equal(BoardSharedStructures.Security.CheckPasswordResult.PwdKO, Utils.isPwdOk("guess", opened.OpeningSecurityToken));
        }

        [Fact]
        public void SlidingPanelTabsAreKeptWithTheCapsule()
        {
            var capsule = CapsuleManager.NewCapsule("Blank");
            capsule.SlidingPanelSettings.IsCrawlerTabVisible = false;
            capsule.SlidingPanelSettings.IsCartTabVisible = false;
            CapsuleManager.SaveCapsuleAs(capsule, Path.Combine(_folder, "Panel.cpsx"), LocationEnum.Local);

            var settings = CapsuleManager.OpenCapsule(capsule.Path, LocationEnum.Local).SlidingPanelSettings;
            // Only the crawler and cart tabs were turned off, so the layout and menu tabs show
            // that tabs are visible by default.
            Assert.True(settings.IsLayoutTabVisible && settings.IsMenuTabVisible);
            Assert.False(settings.IsCrawlerTabVisible || settings.IsCartTabVisible);
        }

        [Fact]
        public void ScreensFollowTheirTemplateUntilItIsRemoved()
        {
            var capsule = CapsuleManager.NewCapsule("Mike1");
            CapsuleManager.SaveCapsuleAs(capsule, Path.Combine(_folder, "Templates.cpsx"), LocationEnum.Local);
            // Templates are kept in capsule.Screens too; GetKey finds a template's GUID by its
            // name.
            var template = capsule.Screens[capsule.ScreenTemplateList.GetKey("Mike1")];
            var screen = capsule.Screens[capsule.ScreenList.Keys.Single()];
            // Guid.Empty as the template gives a screen that follows no template, so its
            // TemplateXaml stays null.
            var other = CapsuleManager.AddScreen(capsule, Guid.NewGuid(), "Other", "Sales", Guid.Empty);

            template.ControlsXaml.Add("<Label Content=\"Logo\" />");
            // Saving a template copies its ControlsXaml into the TemplateXaml of every screen
            // mapped to it.
            Assert.True(CapsuleManager.SaveScreen(capsule, template, null));
            Assert.Equal(template.ControlsXaml, screen.TemplateXaml);
            Assert.Null(other.TemplateXaml);

            // Removing the template clears TemplateXaml on its screens, drops their mappings and
            // removes the template itself from Screens.
            CapsuleManager.DeleteScreenTemplate(capsule, template.Guid);
            Assert.Null(screen.TemplateXaml);
            Assert.Empty(capsule.TemplatesMapping);
            Assert.False(capsule.Screens.ContainsKey(template.Guid));
        }

        [Fact]
        public void MediaTravelWithTheCapsuleAndAreCachedForDrawing()
        {
            var image = Path.Combine(_folder, "logo.png");
            // Three known bytes are enough to check that the media come back unchanged.
            File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
            var capsule = CapsuleManager.NewCapsule("Blank");
            var guid = CapsuleManager.AddMedia(capsule, image);
            CapsuleManager.SaveCapsuleAs(capsule, Path.Combine(_folder, "Media.cpsx"), LocationEnum.Local);

            var opened = CapsuleManager.OpenCapsule(capsule.Path, LocationEnum.Local);
            Assert.Equal(guid, MediaMetaDataManager.FindGuidFromFileName(opened, "logo.png"));
            Assert.Equal("logo.png", MediaMetaDataManager.FindFileNameFromGuid(opened, guid));
            // The cached copy is deleted first, so WriteToCache has to take the bytes from the
            // opened capsule and not from the earlier cache.
            File.Delete(BoardCapsuleManager.BoardCapsuleManager.TMP_MEDIA_DIRECTORY + guid);
            Assert.True(MediaMetaDataManager.WriteToCache(opened, guid));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(BoardCapsuleManager.BoardCapsuleManager.TMP_MEDIA_DIRECTORY + guid));

            CapsuleManager.DeleteMedia(opened, guid);
            Assert.Null(MediaMetaDataManager.FindFileNameFromGuid(opened, guid));
            // A GUID that the capsule does not hold gives false.
            Assert.False(MediaMetaDataManager.WriteToCache(opened, Guid.NewGuid()));
        }

        [Fact]
        public void SiteMapGroupsAndScreensAreKeptWithTheCapsule()
        {
            var capsule = CapsuleManager.NewCapsule("Blank");
            var screen = capsule.ScreenList.Single();
            // A folder made without a parent gets one when it is added under the root; "Regions"
            // is given its parent in the constructor.
            var sales = new SiteMapFolder("Sales");
            capsule.SiteMapDefinition.Root.AddContainer(sales);
            sales.AddContainer(new SiteMapNode(screen.Key.ToString()) { Name = screen.Value });
            sales.AddContainer(new SiteMapFolder("Regions", sales));
            CapsuleManager.SaveCapsuleAs(capsule, Path.Combine(_folder, "Menu.cpsx"), LocationEnum.Local);

            var root = CapsuleManager.OpenCapsule(capsule.Path, LocationEnum.Local).SiteMapDefinition.Root;
            var folder = (SiteMapFolder)root.Folders.Single();
            // Folders holds screen nodes and subfolders together in the order they were added, so
            // index 0 is the screen and index 1 is "Regions".
            var node = (SiteMapNode)folder.Folders[0];
            Assert.Equal(new[] { "Sales", sales.ID }, new[] { folder.Name, folder.ID });
            // The Name set on a node reads back as RealName, and the node's ID is the screen's
            // GUID as a string.
            Assert.Equal(screen.Value, node.RealName);
            Assert.Equal(screen.Key.ToString(), node.ID);
            Assert.Same(folder, node.Parent);
            Assert.Equal("Regions", folder.Folders[1].Name);

            folder.RemoveContainer(node);
            // RemoveContainer also clears the removed node's Parent.
            Assert.Null(node.Parent);
            Assert.Single(folder.Folders);
        }

        [Fact]
        public void CorporateToolboxSavedByTheAdministratorIsReadBack()
        {
            var tools = new BoardToolbox.ToolBoxUtils().LoadDefaultBoardToolbox().Groups[0].Tools;
            // The second default tool is turned off for the Windows client; the read-back list
            // must show 0 in that place and 1 elsewhere.
            tools[1].AvailableInWinClient = 0;
            string customization = SerializationHelper.SerializeToXmlString(tools.Select(t => new ToolModel { Tool = t, Layout = "<Layout />" }).ToList());
            Server.SaveToolboxCustomization(customization);
            Server.SaveColorCustomization("<CorporateColorConfigurations />");

            var read = new BoardToolbox.ToolBoxUtils().LoadToolModels(Server.GetToolboxCustomization());
            Assert.Equal(new[] { "Label", "Shape", "Data View", "Chart", "Pager" }, read.Select(m => m.Tool.ToolName));
            Assert.Equal(new[] { 1, 0, 1, 1, 1 }, read.Select(m => m.Tool.AvailableInWinClient));
            Assert.Equal("<Layout />", read[0].Layout);
            Assert.Equal("<CorporateColorConfigurations />", Server.GetColorCustomization());

            // Reconnected as the Analyst user, the saved toolbox string is read back unchanged,
            // but saving colours fails with BoardClientException.
            Server.Disconnect();
            var analyst = new HostDescription { Title = "localhost", Host = "localhost", Username = "Analyst" };
            analyst.SetPassword("analyst123");
            Server.Connect(false, analyst);
            Assert.Equal(customization, Server.GetToolboxCustomization());
            Assert.Throws<BoardClientException>(() => Server.SaveColorCustomization(null));
        }

        [Fact]
        public void ToolXamlKeepsTheTextAfterADroppedId()
        {
            var text = new StringWriter();
            // With "Label" in the set, the writer drops the ID attribute of Label elements but
            // keeps the text written after it. The expected output also has no XML declaration.
            using (var writer = new TelriVio.CustomTextWriter(text, new System.Collections.Generic.HashSet<string> { "Label" }))
            {
                writer.WriteStartElement("Label");
                writer.WriteAttributeString("ID", "1");
                writer.WriteString("Sales");
                writer.WriteEndElement();
            }
            Assert.Equal("<Label>Sales</Label>", text.ToString());
        }

        [Fact]
        public void FavouriteFoldersAndLastDatabasesAreKeptBetweenRuns()
        {
            string basePath = BoardSettings.BasePath;
            // Settings are loaded from and saved under BasePath, so it points at the temporary
            // folder and is restored in finally even if an assert fails.
            BoardSettings.BasePath = _folder;
            try
            {
                var settings = new ClientSettings { FavoriteRemoteFolders = new StringStringHashtable { { "srv1", "Sales\\2026" } } };
                settings.SetLastDatabase("Finance", "srv1");
                // A null server keeps its own last database, separate from "srv1"; a server with
                // none recorded gives null.
                settings.SetLastDatabase("Sales", null);
                settings.Save(false);

                var read = ClientSettings.Load();
                Assert.Equal("Sales\\2026", read.FavoriteRemoteFolders["srv1"]);
                Assert.Equal("Finance", read.GetLastDatabase("srv1"));
                Assert.Equal("Sales", read.GetLastDatabase(null));
                Assert.Null(read.GetLastDatabase("srv2"));
            }
            finally
            {
                BoardSettings.BasePath = basePath;
            }
        }

        [Fact]
        public void ScreenNamesAreFoundByNameAndListedAsEntries()
        {
            var capsule = CapsuleManager.NewCapsule("Blank");
            // GetFreshScreenName appends the first free number to the prefix: "Screen 1" is taken,
            // so it gives "Screen 2".
            var second = CapsuleManager.AddScreen(capsule, Guid.NewGuid(), capsule.GetFreshScreenName(capsule.ScreenList.Values.ToList(), "Screen"), "Sales", Guid.Empty);
            Assert.Equal("Screen 2", second.ScreenName);
            Assert.Equal(second.Guid, capsule.ScreenList.GetKey("Screen 2"));
            // A name that is not in the list gives Guid.Empty, not an exception.
            Assert.Equal(Guid.Empty, capsule.ScreenList.GetKey("Missing"));
            var names = new System.Collections.Generic.List<string>();
            // Enumerating ScreenList yields DictionaryEntry pairs whose values are the names. The
            // names are sorted before comparing, so the enumeration order is not tested.
            foreach (System.Collections.DictionaryEntry entry in capsule.ScreenList)
                names.Add((string)entry.Value);
            Assert.Equal(new[] { "Screen 1", "Screen 2" }, names.OrderBy(n => n));
        }
    }
}
