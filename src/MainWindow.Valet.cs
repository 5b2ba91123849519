using System;
using System.Linq;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using ValetUI;

namespace TelriVio
{
    public partial class MainWindow
    {
        private static readonly bool ValetCommandsRegistered = RegisterValetCommands();

        /// <summary>The workspace commands the Valet wizard's Discover runs to make screens.</summary>
        private static bool RegisterValetCommands()
        {
            Register(WorkspaceCommands.DesignMode, (w, e) => BoardContext.Current.IsDesignMode = !BoardContext.Current.IsDesignMode);
            Register(WorkspaceCommands.NewScreenWithParameters, (w, e) => w.NewScreen((TemporaryScreen)e.Parameter));
            Register(WorkspaceCommands.RefreshScreen, (w, e) => w.ShowScreen(BoardContext.Current.CurrentScreen));
            return true;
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
                context.CurrentCapsule = new Capsule();
            var screen = new Screen { Guid = Guid.NewGuid(), ScreenName = parameters.Name, DefaultDatabase = parameters.Db, PageDesigner = new ScreenPage() };
            context.CurrentCapsule.Screens[screen.Guid] = screen;
            context.CurrentCapsule.ScreenList[screen.Guid] = screen.ScreenName;
            context.CurrentScreen = screen;
            ShowScreen(screen);
        }

        /// <summary>Shows the screen in its workspace tab, with its name and page as they are now.</summary>
        private void ShowScreen(Screen screen)
        {
            if (screen == null)
                return;
            var tab = WorkspaceTabs.Items.OfType<TabItem>().FirstOrDefault(t => t.Tag == screen);
            if (tab == null)
                WorkspaceTabs.Items.Add(tab = new TabItem { Tag = screen });
            tab.Header = screen.ScreenName;
            tab.Content = screen.PageDesigner;
            WorkspaceTabs.SelectedItem = tab;
        }
    }
}
