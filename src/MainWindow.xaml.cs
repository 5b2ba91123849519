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
    public partial class MainWindow : RibbonWindow
    {
        static MainWindow()
        {
            Register(WorkspaceCommands.ShowNotification, (w, e) => w.NotificationPanel.ShowNotification(e.Parameter as Notification));
            Register(WorkspaceCommands.Disconnect, (w, e) => w.Disconnect());
            Register(WorkspaceCommands.CloseCapsule, (w, e) => w.WorkspaceTabs.Items.Clear());
        }

        /// <summary>Every window (the dialogs too) passes the command to the main window.</summary>
        private static void Register(RoutedCommand command, System.Action<MainWindow, ExecutedRoutedEventArgs> execute)
        {
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(command,
                (sender, e) =>
                {
                    var main = BoardContext.Current.MainWindow as MainWindow;
                    if (main == null) return;
                    execute(main, e);
                    e.Handled = true;
                },
                (sender, e) => e.CanExecute = BoardContext.Current.MainWindow is MainWindow));
        }

        public MainWindow()
        {
            InitializeComponent();
            UpdateConnectionState();
        }

        /// <summary>Asks for a server to log in to; once connected the workspace opens.</summary>
        public void ShowLogin()
        {
            var login = new BoardLogin(ClientSettings.Default.LastHost, true);
            login.ConnectionCompleted += (s, e) =>
            {
                if (login.ConnectionSucceeded)
                    OpenWorkspace();
            };
            new BoardModalWindow(login) { Title = "Connect" }.ShowDialog(420, 380, false);
            login.Dispose();
        }

        private void OpenWorkspace()
        {
            var connection = BoardServerInterface.BoardServerInterface.Connection;
            BoardContext.Current.AvailableDatabases = new System.Collections.ObjectModel.ObservableCollection<string>(connection.AvailableDatabases);
            UpdateConnectionState();
        }

        private void Disconnect()
        {
            if (!BoardContext.Current.IsConnected) return;
            WorkspaceTabs.Items.Clear();
            BoardMailboxChecker.Current.Stop();
            LockManager.Current.ForceStop();
            BoardServerInterface.BoardServerInterface.Disconnect();
            BoardContext.Current.AvailableDatabases.Clear();
            UpdateConnectionState();
        }

        private void UpdateConnectionState()
        {
            bool connected = BoardContext.Current.IsConnected;
            Title = connected
                ? string.Format("TelriVio - {0} ({1})", BoardContext.Current.SelectedHost.Title, BoardServerInterface.BoardServerInterface.Connection.UserName)
                : "TelriVio";
            DisconnectButton.IsEnabled = connected;
            ChangePasswordButton.IsEnabled = connected;
        }

        private void Connect_Click(object sender, ExecuteRoutedEventArgs e)
        {
            ShowLogin();
        }

        private void Disconnect_Click(object sender, ExecuteRoutedEventArgs e)
        {
            WorkspaceCommands.Disconnect.Execute(null, this);
        }

        private void ChangePassword_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var dialog = new ChangePasswordDialog();
            new BoardModalWindow(dialog, dialog.OkButton, dialog.CancelButton) { Title = "Change Password" }.ShowDialog(360, 220, false);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (ClientSettings.Default.AskExitConfirmation)
            {
                var confirmation = new ExitConfirmationDialog();
                new BoardModalWindow(confirmation, confirmation.YesButton, confirmation.NoButton) { Title = "Exit" }.ShowDialog(360, 160, false);
                e.Cancel = confirmation.Result != MessageBoxResult.Yes;
            }
            if (!e.Cancel)
                Disconnect();
            base.OnClosing(e);
        }
    }
}
