using System;
using System.Windows.Documents;
using System.Windows.Markup;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardBaseClasses
{
    public partial class ControlConfigurationProperties
    {
        /// <summary>The screen's notes, as the XAML of a text block.</summary>
        public string Annotation { get; set; }
    }
}

namespace BoardCapsuleManager
{
    /// <summary>Draws screens of capsules that are not open.</summary>
    public static class ScreenManager
    {
        /// <summary>
        /// The screen of the capsule at the capsule's path (a local file, else the server's tree) drawn, its
        /// description as its notes; with openNow it is laid out as if shown.
        /// </summary>
        public static LoadedScreen Load(Capsule capsule, Guid screenId, bool openNow)
        {
            var stored = CapsuleManager.OpenCapsule(capsule.Path, capsule.Location == LocationEnum.Local ? LocationEnum.Local : LocationEnum.Remote);
            var screen = stored.Screens[screenId];
            var page = new BoardPageDesigner(screen);
            if (!string.IsNullOrEmpty(screen.Description))
                page.ConfigurationProperties.Annotation = XamlWriter.Save(new Paragraph(new Run(screen.Description)));
            screen.PageDesigner = page;
            if (openNow)
                Utils.InitializeScreenForImageGeneration(screen);
            return new LoadedScreen(screen, page);
        }
    }

    /// <summary>A screen drawn for a look at it; Dispose lets the drawing go.</summary>
    public class LoadedScreen : IDisposable
    {
        private readonly Screen _screen;

        public LoadedScreen(Screen screen, BoardPageDesigner page)
        {
            _screen = screen;
            PageDesigner = page;
        }

        public BoardPageDesigner PageDesigner { get; private set; }

        public void Dispose()
        {
            PageDesigner.Dispose();
            _screen.Dispose();
        }
    }
}
