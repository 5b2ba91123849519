using System.Windows;
using System.Windows.Threading;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;

namespace TelriVio
{
    /// <summary>
    /// The start of the client: registers the services, shows the main window and asks the user to
    /// log in to a server.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            BoardContext.Current.StartupParameters = StartupParameters.Parse(e.Args);
            ServiceLocator.MessageBoxService = new MessageBoxService();
            ServiceLocator.SecurityService = new SecurityService();
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            BoardContext.Current.MainWindow = mainWindow;
            mainWindow.Show();
            mainWindow.ShowLogin();
        }

        /// <summary>An error nothing else handled: the user may send a report, and the client goes on.</summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            var report = new CrashReportDialog(e.Exception);
            new BoardModalWindow(report, report.ClosingButtons) { Title = "Error" }.ShowDialog(500, 400, true);
        }
    }
}
