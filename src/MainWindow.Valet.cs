using System;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardCapsuleManager;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardUtilities.Globalization;
using ValetUI;

namespace TelriVio
{
    public partial class MainWindow
    {
        /// <summary>The workspace commands the Valet wizard's Discover runs to make screens.</summary>
        private static void RegisterValetCommands()
        {
            Register(WorkspaceCommands.DesignMode, (w, e) =>
            {
                // Design mode is editing: a capsule with an edit password asks for it, as Save Capsule does.
                var capsule = BoardContext.Current.CurrentCapsule;
                if (BoardContext.Current.IsDesignMode || capsule == null || CanEdit(capsule))
                    BoardContext.Current.IsDesignMode = !BoardContext.Current.IsDesignMode;
            });
            Register(WorkspaceCommands.NewScreenWithParameters, (w, e) => w.NewScreen((TemporaryScreen)e.Parameter));
            Register(WorkspaceCommands.RefreshScreen, (w, e) =>
            {
                w.ShowScreen(BoardContext.Current.CurrentScreen);
                w.RefreshScreenLayouts(BoardContext.Current.CurrentScreen);
            });
        }

        private void Valet_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var valet = new ValetWindow();
            new BoardModalWindow(valet, valet.ClosingButtons) { Title = "Valet" }.ShowDialog(1000, 700, true);
            valet.Dispose();
        }

        /// <summary>Adds a screen to the open capsule (a new one when none is open) and shows it.</summary>
        private void NewScreen(TemporaryScreen parameters)
        {
            var context = BoardContext.Current;
            if (context.CurrentCapsule == null)
            {
                var capsule = new Capsule { Name = Localize.Me("New Capsule") };
                capsule.SiteMapDefinition.Root.Name = capsule.Name;
                ShowCapsule(capsule);
            }
            var screen = CapsuleManager.AddScreen(context.CurrentCapsule, Guid.NewGuid(), parameters.Name, parameters.Db, parameters.Mask);
            ShowScreen(screen);
        }

        /// <summary>Shows the screen in its workspace tab, as its page is now.</summary>
        private void ShowScreen(Screen screen)
        {
            if (screen == null)
                return;
            OpenScreenTab(screen.Guid);
            BoardContext.Current.CurrentScreen = screen;
        }
    }
}
