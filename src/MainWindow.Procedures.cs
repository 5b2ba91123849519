using System;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardClientLibrary.ProcedureActions;
using BoardSelectionConfigurator;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using EvvaRex.BoardProcedures;
using GalaSoft.MvvmLight.Messaging;
using Procedures;
using ViewModelUtils;
using Button = System.Windows.Controls.Button;

namespace TelriVio
{
    /// <summary>The procedures: their workspace tab, the windows of running and paused procedures, and the screens' triggers.</summary>
    public partial class MainWindow
    {
        /// <summary>The page designer each screen was last opened with: a screen opens when it shows with another one.</summary>
        private static readonly ConditionalWeakTable<Screen, object> OpenedScreens = new ConditionalWeakTable<Screen, object>();

        /// <summary>After OpenedScreens, which receives the point and click windows' message.</summary>
        private static readonly bool ProceduresRegistered = RegisterProcedures();

        private static bool RegisterProcedures()
        {
            ServiceLocator.ProcedureSerializer = new ProcedureSerializer();
            Register(WorkspaceCommands.OpenSelectWindowForProcedures, (w, e) => SelectForProcedure((ProcedureCommandsArgs)e.Parameter));
            Register(WorkspaceCommands.RunDebugLayout, (w, e) => ShowLayoutResponse(((ExecuteCustomDebugLayout)e.Parameter).Layout.CoreLayout.Title, ((ExecuteCustomDebugLayout)e.Parameter).Response));
            Register(WorkspaceCommands.DebugProcedure, (w, e) => DebugProcedure((DebugProcedureCommandsArgs)e.Parameter));
            Register(WorkspaceCommands.ShowProcedureRunning, (w, e) => new ProcedureRunningWindow((ProcedureWindowEnum)e.Parameter).Show());
            Register(WorkspaceCommands.GoToCapsule, (w, e) => w.OpenCapsule((string)e.Parameter, LocationEnum.Remote));
            Messenger.Default.Register<ShowPointAndClickWindowMessage>(OpenedScreens, m => ShowLayoutResponse(m.Title, m.Response));
            BoardContext.Current.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CurrentScreen")
                    RunOnOpenProcedure(BoardContext.Current.CurrentScreen);
            };
            return true;
        }

        /// <summary>Runs the screen's procedure when it opens: before the layouts are drawn it runs at once, after them in the background.</summary>
        private static void RunOnOpenProcedure(Screen screen)
        {
            if (screen == null || screen.PageDesigner == null)
                return;
            object designer;
            if (OpenedScreens.TryGetValue(screen, out designer) && designer == screen.PageDesigner)
                return;
            OpenedScreens.Remove(screen);
            OpenedScreens.Add(screen, screen.PageDesigner);
            if (screen.OnOpenProcedure == null)
                return;
            try
            {
                ClientProcedureRunner.RunProcedure(screen.OnOpenProcedure, BoardContext.Current.ClientFilters, null, !screen.OnOpenProcedure.ExecuteBeforeLayouts);
            }
            catch (BoardClientException ex)
            {
                BoardMessageBox.Show(ex.Message, Localize.Me("Procedure Error"), MessageBoxButton.OK, MessageBoxImage.Exclamation, false);
            }
        }

        /// <summary>The procedures' workspace tab, opened once.</summary>
        private void Procedures_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var tab = WorkspaceTabs.Items.OfType<BoardProcedureTabItem>().FirstOrDefault();
            if (tab == null)
            {
                ProcedureConfigurationWindow window;
                try
                {
                    window = new ProcedureConfigurationWindow(BoardContext.Current.CurrentCapsule) { ShowBottomButtons = false };
                }
                catch (BoardSecurityException ex)
                {
                    BoardMessageBox.Show(ex.Message, Localize.Me("Procedures"), MessageBoxButton.OK, MessageBoxImage.Warning, false);
                    return;
                }
                tab = new BoardProcedureTabItem { Header = Localize.Me("Procedures"), Content = window, Style = WorkspaceTabStyle };
                WorkspaceTabs.Items.Add(tab);
            }
            tab.IsSelected = true;
        }

        private void RunningProcedures_Click(object sender, ExecuteRoutedEventArgs e)
        {
            new ProcedureRunningWindow(ProcedureWindowEnum.OpenWindow).Show();
        }

        /// <summary>The procedures the current screen runs when it opens and when it closes.</summary>
        private void ScreenTriggers_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var screen = BoardContext.Current.CurrentScreen;
            if (screen == null)
            {
                BoardMessageBox.Show(Localize.Me("Please open a screen first."));
                return;
            }
            var triggers = new ScreenTriggersControl(screen);
            var window = new BoardModalWindow(triggers, triggers.OKButton, triggers.CancelButton) { Title = Localize.Me("Screen Triggers") };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton != triggers.OKButton)
                    return;
                screen.OnOpenProcedure = triggers.TempOnOpenProcedure;
                screen.OnCloseProcedure = triggers.TempOnCloseProcedure;
                screen.IsChanged = true;
            };
            window.ShowDialog(500, 480, true);
        }

        /// <summary>The procedure a pager of the current screen runs when a member is selected on it.</summary>
        private void PagerTrigger_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var pager = ScreenControl<IPagerWithTrigger>(Localize.Me("The screen has no pager."));
            if (pager == null)
                return;
            var trigger = new PagerTriggerControl(pager);
            var window = new BoardModalWindow(trigger, trigger.OKButton, trigger.CancelButton) { Title = Localize.Me("Pager Trigger") };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton != trigger.OKButton)
                    return;
                pager.OnSelectCoreProcedure = trigger.TempOnSelectProcedure;
                BoardContext.Current.CurrentScreen.IsChanged = true;
            };
            window.ShowDialog(500, 340, true);
        }

        /// <summary>The procedure a data view of the current screen runs when it opens.</summary>
        private void DataViewTrigger_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var dataView = ScreenControl<IDataViewWithTrigger>(Localize.Me("The screen has no data view."));
            if (dataView == null)
                return;
            var trigger = new DataViewTriggerControl(dataView.OnOpenCoreProcedure);
            var window = new BoardModalWindow(trigger, trigger.OKButton, trigger.CancelButton) { Title = Localize.Me("Data View Trigger") };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton != trigger.OKButton)
                    return;
                dataView.OnOpenCoreProcedure = trigger.TempOnOpenProcedure;
                BoardContext.Current.CurrentScreen.IsChanged = true;
            };
            window.ShowDialog(500, 300, true);
        }

        /// <summary>The first control of the kind on the current screen; null, after saying so, when there is none.</summary>
        private static T ScreenControl<T>(string noneMessage) where T : class
        {
            var screen = BoardContext.Current.CurrentScreen;
            var control = screen == null || screen.PageDesigner == null ? null : screen.PageDesigner.AllChildren.OfType<T>().FirstOrDefault();
            if (control == null)
                BoardMessageBox.Show(screen == null ? Localize.Me("Please open a screen first.") : noneMessage);
            return control;
        }

        /// <summary>Lets the user change the selection of a running procedure, on the database of its step.</summary>
        private static void SelectForProcedure(ProcedureCommandsArgs args)
        {
            var database = args.CurrentAction != null && !string.IsNullOrEmpty(args.CurrentAction.DatabaseName) ? args.CurrentAction.DatabaseName : args.Context.Procedure.DefaultDatabase;
            var select = new SelectionConfigurationWindow(false, args.Context.Filters, database);
            var window = new BoardModalWindow(select, select.Button_Ok, select.Button_Cancel) { Title = Localize.Me("Select Configurator") };
            window.WindowClosed += (s, e) =>
            {
                if (e.ClickedClosingButton == select.Button_Ok)
                    args.Context.Filters = BoardServerInterface.BoardServerInterface.ExecuteSelection(select.ClientFilters, database).ClientFilters;
            };
            window.ShowDialog(668, 700, true);
        }

        /// <summary>Shows the debug window of the paused procedure until the user continues, steps or stops; the mailbox waits meanwhile.</summary>
        private static void DebugProcedure(DebugProcedureCommandsArgs args)
        {
            BoardMailboxChecker.Current.PollingDelay = 60;
            var debug = new DebugProcedureWindow(args);
            var window = new BoardModalWindow(debug, debug.ButtonContinue, debug.ButtonNext, debug.ButtonStop)
            {
                Title = string.Format(Localize.Me("Debug: {0}"), args.Context.Procedure.Description)
            };
            window.ShowDialog(1024, 760, true);
            BoardMailboxChecker.Current.PollingDelay = 1;
        }

        /// <summary>Shows what a layout computed, a row per line.</summary>
        private static void ShowLayoutResponse(string title, LayoutResponse response)
        {
            var table = new DataTable();
            foreach (var heading in response.Headings)
                table.Columns.Add(new DataColumn { Caption = heading, ColumnName = "c" + table.Columns.Count });
            foreach (var row in response.Rows)
                table.Rows.Add(row.Headings.Cast<object>().Concat(row.Values.Select(v => v.HasValue ? (object)v.Value.ToString("N2") : string.Empty)).ToArray());
            var grid = new DataGrid { ItemsSource = table.DefaultView, IsReadOnly = true, AutoGenerateColumns = true };
            grid.AutoGeneratingColumn += (s, e) => e.Column.Header = table.Columns[e.PropertyName].Caption;
            var close = new Button { Content = Localize.Me("Close"), IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 75, Margin = new Thickness(4) };
            var panel = new DockPanel();
            DockPanel.SetDock(close, Dock.Bottom);
            panel.Children.Add(close);
            panel.Children.Add(grid);
            new BoardModalWindow(panel, close) { Title = string.IsNullOrEmpty(title) ? Localize.Me("Layout") : title }.ShowDialog(700, 500, true);
        }
    }
}
