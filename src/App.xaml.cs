/*
 * Starts the client. After the base start-up it reads the command-line arguments, applies the
 * saved language and skin, and fills the ServiceLocator with the service instances the rest of the
 * client looks up. It also subscribes to the server's data-dictionary changes and to unhandled UI
 * exceptions. Only after all of that does it create and show the main window and open the login.
 * Errors that reach the dispatcher are logged to a file and shown in a crash report dialog rather
 * than ending the process.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using ActiproSoftware.Windows.Themes;
using BoardUtilities.Globalization;
using System.Windows.Threading;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSharedStructures.Security;

namespace TelriVio
{
    /// <summary>
    /// The start of the client: registers the services, shows the main window and asks the user to
    /// log in to a server.
    /// </summary>
    public partial class App : BoardBaseApplication
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            BoardContext.Current.StartupParameters = StartupParameters.Parse(e.Args);
            LocalizationManager.CurrentCulture = CultureInfo.GetCultureInfo(ClientSettings.Default.Language);
            // The thread cultures follow the chosen language, so formatting on the UI thread
            // matches the localized texts.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = LocalizationManager.CurrentCulture;
            if (!string.IsNullOrEmpty(ClientSettings.Default.Skin))
                ThemeManager.CurrentTheme = ClientSettings.Default.Skin;
            ServiceLocator.MessageBoxService = new MessageBoxService();
            ServiceLocator.SecurityService = new SecurityService();
            ServiceLocator.DataDictionaryService = BoardContext.Current;
            ServiceLocator.BoardServerService = new BoardServerService();
            ServiceLocator.DialogService = new DialogService();
            ServiceLocator.BackgroundWorkerService = new BackgroundWorkerService();
            LicenseUtils.CurrentLicense = () => BoardContext.Current.ClientLicense;
            // The handler fetches and stores the new dictionary on whatever thread raises the
            // event. Only the message is posted through the dispatcher, so its receivers run on
            // the UI thread.
            BoardServerInterface.BoardServerInterface.DataDictionaryChanged += db =>
            {
                var dd = BoardServerInterface.BoardServerInterface.AskDataDictionary(db);
                BoardContext.Current.SetDataDictionary(db, dd);
                Dispatcher.BeginInvoke(new Action(() => GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new UpdatedDataDictionaryMessage(dd))));
            };
            ValetUI.ServerCallService.Service = new DefaultValetServerService();
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            BoardContext.Current.MainWindow = mainWindow;
            mainWindow.Show();
            mainWindow.ShowLogin(true);
        }

        /// <summary>An error nothing else handled: the user may send a report, and the client goes on.</summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running after the dialog closes.
            e.Handled = true;
            try
            {
                Directory.CreateDirectory(BoardSettings.BasePath);
                // An IOException while writing the log is swallowed so that the report dialog
                // still appears.
                File.AppendAllText(Path.Combine(BoardSettings.BasePath, "ErrorLog.txt"), DateTime.Now + " " + e.Exception + Environment.NewLine);
            }
            catch (IOException)
            {
            }
            var report = new CrashReportDialog(e.Exception);
            new BoardModalWindow(report, report.ClosingButtons) { Title = "Error" }.ShowDialog(500, 400, true);
        }
    }
}
