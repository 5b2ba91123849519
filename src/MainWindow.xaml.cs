/*
 * Runs the application's main window and the workspace commands that any window can raise. The
 * static constructor binds each workspace command once on the Window class, and every binding
 * forwards to the MainWindow held in BoardContext.Current. The instance constructor builds the
 * ribbon and adds quick access menus to its buttons. Logging in runs OpenWorkspace, which loads
 * the server's databases and picks the first one, and that in turn fills the entity list used by
 * the selection tools. Disconnect and window closing both close the capsule before the connection
 * is dropped, and the selection dialogs write to the current screen's filters, or to the
 * workspace's filters when no screen is open.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;

namespace TelriVio
{
    /// <summary>
    /// The main window: the ribbon, the workspace where the opened documents and tools show as tabs,
    /// and the notification panel. It handles the workspace commands, from whichever window they come.
    /// </summary>
    public partial class MainWindow : RibbonWindow, IConfigurableWorkspace
    {
        /// <summary>
        /// A static constructor runs once, before the first MainWindow exists, so each class
        /// binding below is registered a single time for the whole process.
        /// </summary>
        static MainWindow()
        {
            // The parameter is cast with `as`, so a parameter that is not a Notification reaches
            // ShowNotification as null.
            Register(WorkspaceCommands.ShowNotification, (w, e) => w.NotificationPanel.ShowNotification(e.Parameter as Notification));
            Register(WorkspaceCommands.Disconnect, (w, e) => w.Disconnect());
            Register(WorkspaceCommands.CloseCapsule, (w, e) => w.CloseCapsule());
            RegisterCapsules();
            RegisterValetCommands();
            RegisterPrint();
            RegisterScreens();
        }

        /// <summary>Every window (the dialogs too) passes the command to the main window.</summary>
        private static void Register(RoutedCommand command, System.Action<MainWindow, ExecutedRoutedEventArgs> execute)
        {
            // The binding is on Window, so a dialog raising the command handles it too. The sender
            // is ignored and the work is done on the main window.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(command,
                (sender, e) =>
                {
                    var main = BoardContext.Current.MainWindow as MainWindow;
                    // When the main window is not a MainWindow, the event stays unhandled and
                    // routing goes on. The CanExecute handler below reports false in that same
                    // case.
                    if (main == null) return;
                    execute(main, e);
                    e.Handled = true;
                },
                (sender, e) => e.CanExecute = BoardContext.Current.MainWindow is MainWindow));
        }

        public MainWindow()
        {
            // InitializeComponent must come first, because InitializeScreens and the ribbon loop
            // use the elements the XAML creates.
            InitializeComponent();
            InitializeScreens();
            // Only the ribbon buttons that Ribbon.Children yields get the menu.
            foreach (var button in Ribbon.Children.OfType<ActiproSoftware.Windows.Controls.Ribbon.Controls.Button>())
                AddQuickAccessMenu(button);
            // Sets the first title and disables the "Connected" buttons while no connection exists
            // yet.
            UpdateConnectionState();
        }

        /// <summary>A ribbon button's context menu puts a copy of the button on the quick access toolbar.</summary>
        private void AddQuickAccessMenu(ActiproSoftware.Windows.Controls.Ribbon.Controls.Button button)
        {
            var add = new MenuItem { Header = "Add to Quick Access Toolbar" };
            add.Click += (s, e) =>
            {
                // The copy carries only the label. Clicking it raises Click on the original
                // button, so the original's handler does the work.
                var copy = new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button { Label = button.Label };
                copy.Click += (s2, e2) => button.RaiseEvent(new ExecuteRoutedEventArgs(ActiproSoftware.Windows.Controls.Ribbon.Controls.Button.ClickEvent, button));
                // Binding IsEnabled to the original lets the copy follow UpdateConnectionState
                // without being found by it.
                copy.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("IsEnabled") { Source = button });
                // Nothing checks for an existing copy, so choosing the item twice adds two copies.
                QuickAccessToolBar.Items.Add(copy);
            };
            // This replaces any context menu the button already had.
            button.ContextMenu = new System.Windows.Controls.ContextMenu { Items = { add } };
        }

        public void ResetQAT()
        {
            // Only the copies are removed. The ribbon buttons keep their menus, so they can be
            // added again.
            QuickAccessToolBar.Items.Clear();
        }

        public void ClearRecentDocuments()
        {
            ClientSettings.Default.RecentDocuments.Clear();
            ClientSettings.Default.Save(true);
        }

        /// <summary>Asks for a server to log in to (at start, the last host connects by itself when its Auto login is set); once connected the workspace opens.</summary>
        public void ShowLogin(bool autoConnect)
        {
            // The host is found by its title matching LastHost. If none matches, host is null and
            // auto connect is turned off.
            var host = ClientSettings.Default.Hosts.FirstOrDefault(h => h.Title == ClientSettings.Default.LastHost);
            // Auto connect happens only when the caller asks for it and the matching host has
            // IsDefault set.
            var login = new BoardLogin(ClientSettings.Default.LastHost, true, autoConnect && host != null && host.IsDefault);
            login.ConnectionCompleted += (s, e) =>
            {
                // Only a successful connection opens the workspace. A failed one leaves it closed.
                if (login.ConnectionSucceeded)
                    OpenWorkspace();
            };
            // An auto login on the windows' thread (SAML) has connected already, before the handler above was there.
            if (login.ConnectionSucceeded)
            {
                OpenWorkspace();
                login.Dispose();
                return;
            }
            // The dialog shows only when no connection exists yet, and the login is disposed after
            // the dialog returns.
            new BoardModalWindow(login, login.GetClosingButtons()) { Title = "Connect" }.ShowDialog(420, 380, false);
            login.Dispose();
        }

        private void OpenWorkspace()
        {
            var connection = BoardServerInterface.BoardServerInterface.Connection;
            // The server's list is copied into a new collection that replaces the context's one.
            BoardContext.Current.AvailableDatabases = new System.Collections.ObjectModel.ObservableCollection<string>(connection.AvailableDatabases);
            // Selecting index 0 raises DatabaseCombo_SelectionChanged when the selection changes,
            // and that handler fills EntityCombo for this database.
            DatabaseCombo.SelectedIndex = 0;
            UpdateConnectionState();
        }

        private void Disconnect()
        {
            // Nothing happens when there is no connection, or when CloseCapsule returns false. In
            // the second case the session stays connected.
            if (!BoardContext.Current.IsConnected || !CloseCapsule()) return;
            // The mailbox checker and the lock manager are stopped before the server connection is
            // dropped.
            BoardMailboxChecker.Current.Stop();
            LockManager.Current.ForceStop();
            BoardServerInterface.BoardServerInterface.Disconnect();
            // Clearing the databases, the cache and the workspace filters lets the next login
            // start from an empty client state.
            BoardContext.Current.AvailableDatabases.Clear();
            BoardContext.Current.ClearCache();
            BoardContext.Current.ClientFilters = new ClientFilters();
            // Resets the title and disables the "Connected" buttons.
            UpdateConnectionState();
        }

        private void UpdateConnectionState()
        {
            bool connected = BoardContext.Current.IsConnected;
            // For example, host "Main" with user "admin" gives "TelriVio - Main (admin)".
            Title = connected
                ? string.Format("TelriVio - {0} ({1})", BoardContext.Current.SelectedHost.Title, BoardServerInterface.BoardServerInterface.Connection.UserName)
                : "TelriVio";
            // The ribbon's buttons tagged "Connected" need a connection.
            foreach (var button in Ribbon.Children.OfType<FrameworkElement>().Where(b => "Connected".Equals(b.Tag)))
                button.IsEnabled = connected;
        }

        private void Connect_Click(object sender, ExecuteRoutedEventArgs e)
        {
            ShowLogin(false);
        }

        private void Disconnect_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // Going through the routed command runs the same registered handler that other windows
            // use, including its check on the main window.
            WorkspaceCommands.Disconnect.Execute(null, this);
        }

        private void ChangePassword_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var dialog = new ChangePasswordDialog();
            new BoardModalWindow(dialog, dialog.OkButton, dialog.CancelButton) { Title = "Change Password" }.ShowDialog(360, 220, false);
        }

        private void Options_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var options = new BoardOptions(this);
            var window = new BoardModalWindow(options, options.OkButton, options.CancelButton) { Title = "Options" };
            window.ShowDialog(800, 560, true);
            // The options' own DialogResult, read after the dialog closes, decides whether to save
            // the changes or discard them.
            if (options.DialogResult)
                options.SaveChanges();
            else
                options.DiscardChanges();
            options.Dispose();
        }

        private void AddInSettings_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var settings = new ExcelKeyFileLicense();
            new BoardModalWindow(settings, settings.OkButton, settings.CancelButton) { Title = "Add-in Settings" }.ShowDialog(560, 280, true);
            settings.Dispose();
        }

        private void TaskManager_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var taskManager = new TaskManager();
            new BoardModalWindow(taskManager, taskManager.ButtonClose) { Title = "Task Manager" }.ShowDialog(600, 400, true);
        }

        private void UserStats_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var stats = new ServerStatsDialog();
            new BoardModalWindow(stats, stats.OkButton) { Title = "User Statistics" }.ShowDialog(800, 400, true);
        }

        private void LicenseDetails_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var details = new ServerLicenseDetails();
            new BoardModalWindow(details, details.OkButton) { Title = "License Details" }.ShowDialog(500, 300, true);
        }

        private void SendMessage_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var message = new SendMessageWindow();
            var window = new BoardModalWindow(message, message.OkButton, message.CancelButton) { Title = "Send Message" };
            window.WindowClosed += (s, args) =>
            {
                // The message goes to the server only when OK closed the window, along with the
                // choice to disconnect users.
                if (args.ClickedClosingButton == message.OkButton)
                    BoardServerInterface.BoardServerInterface.SendMessage(message.Text, message.DisconnectUsers);
            };
            window.ShowDialog(400, 250, true);
        }

        private void ServerLogging_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // The current categories are read from the server before the dialog opens, and only OK
            // writes them back.
            var logging = new SetupServerLogging(BoardServerInterface.BoardServerInterface.GetLogCategories());
            var window = new BoardModalWindow(logging, logging.OkButton, logging.CancelButton) { Title = "Server Logging" };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton == logging.OkButton)
                    BoardServerInterface.BoardServerInterface.SetLogCategories(logging.Logs);
            };
            window.ShowDialog(false);
        }

        private string CurrentDatabase
        {
            get { return DatabaseCombo.SelectedItem as string; }
        }

        private void DatabaseCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no database selected the entity list is cleared. Otherwise it holds the
            // database's entities as a list, and the first one is selected.
            EntityCombo.ItemsSource = CurrentDatabase == null ? null : BoardContext.Current.GetDataDictionary(CurrentDatabase).GetEntityTreeAsList(entity => false).ToList();
            EntityCombo.SelectedIndex = 0;
        }

        /// <summary>Builds the selection on the current database; OK makes it the current screen's selection (the workspace's with no screen open).</summary>
        private void Selection_Click(object sender, ExecuteRoutedEventArgs e)
        {
            if (CurrentDatabase == null) return;
            var screen = BoardContext.Current.CurrentScreen;
            // The screen is captured now, so the handler below updates this screen even if another
            // screen becomes current while the dialog is open.
            var selection = new BoardSelectionConfigurator.SelectionConfigurationWindow(false, screen != null ? screen.Filters : BoardContext.Current.ClientFilters, CurrentDatabase);
            var window = new BoardModalWindow(selection, selection.OkButton, selection.CancelButton) { Title = "Selection" };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton != selection.OkButton)
                    return;
                // With no screen open the workspace filters are replaced, and no layout refresh is
                // needed.
                if (screen == null)
                    BoardContext.Current.ClientFilters = selection.ClientFilters;
                else
                {
                    screen.Filters = selection.ClientFilters;
                    // The screen's layouts are refreshed so that they show the new filters.
                    RefreshScreenLayouts(screen);
                }
            };
            window.ShowDialog(668, 700, true);
        }

        /// <summary>Selects or excludes elements of the chosen entity, replacing the current screen's selection on it (the workspace's with no screen open).</summary>
        private void SelectElements_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var entity = EntityCombo.SelectedItem as Entity;
            string database = CurrentDatabase;
            // Both an entity and a database are needed; without either the handler returns.
            if (entity == null || database == null) return;
            var screen = BoardContext.Current.CurrentScreen;
            var filters = screen != null ? screen.Filters : BoardContext.Current.ClientFilters;
            List<UserSelection> current;
            // When the database has no selections yet, current stays null.
            filters.Selections.TryGetValue(database, out current);
            // The server runs the current filters, and its selection for this database is passed
            // to the window together with the user's own selections.
            var response = BoardServerInterface.BoardServerInterface.ExecuteSelection(filters, database);
            var occurrences = new BoardSelectionConfigurator.OccurrencesConfigurationWindow(entity.Idx, current, response.ServerFilters.Selections[database], database);
            var window = new BoardModalWindow(occurrences, occurrences.ClosingButtons) { Title = "Select " + entity.Description };
            window.WindowClosed += (s, args) =>
            {
                // Cancel, or closing without a new selection, leaves the filters as they were.
                if (args.ClickedClosingButton == occurrences.Button_Cancel || occurrences.NewUserSelection == null) return;
                // Any earlier selection on this entity is replaced. For example, with selections
                // on entities 2 and 5 and entity 5 chosen, the one on 2 is kept and the new one is
                // added, giving two selections.
                var selections = (current ?? new List<UserSelection>()).Where(us => us.EntityIdx != entity.Idx).ToList();
                selections.Add(occurrences.NewUserSelection);
                filters.Selections[database] = selections;
                RefreshScreenLayouts(screen);
            };
            window.ShowDialog(700, 500, true);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The confirmation is asked only when the setting is on. Any answer but Yes cancels
            // the close.
            if (ClientSettings.Default.AskExitConfirmation)
            {
                var confirmation = new ExitConfirmationDialog();
                new BoardModalWindow(confirmation, confirmation.YesButton, confirmation.NoButton) { Title = "Exit" }.ShowDialog(360, 160, false);
                e.Cancel = confirmation.Result != MessageBoxResult.Yes;
            }
            if (!e.Cancel)
                e.Cancel = !CloseCapsule();
            if (!e.Cancel)
                Disconnect();
            // The base handler runs in every case and receives the final Cancel value.
            base.OnClosing(e);
        }
    }
}
