using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.Net.Mail;
using System.Diagnostics;
using System.Reflection;
using BoardUtilities;
using System.Collections.Specialized;
using System.Security.Principal;
using BoardUtilities.Globalization;
using BoardSharedStructures;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for CrashReportDialog.xaml
    /// </summary>
    public partial class CrashReportDialog : UserControl
    {
        /// <summary>
        /// Complete report body. This string is cached once generated.
        /// </summary>
        private string reportBody = null;

        /// <summary>
        /// Subject of the error report.
        /// </summary>
        private string Subject = "Unknown exception";

        /// <summary>
        /// Details provided by the user.
        /// </summary>
        public string UserDetails { get; set; }

        /// <summary>
        /// Reference to the exception object that was thrown.
        /// </summary>
        private Exception ThrownException { get; set; }

        /// <summary>
        /// Web client object that uploads the report.
        /// </summary>
        private WebClient client = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="thrownException">The exception which crashed the program.</param>
        public CrashReportDialog(Exception thrownException)
        {
            // InitializeComponent runs first so the named buttons exist before any other setup.
            InitializeComponent();

            this.ThrownException = thrownException;
            if (ThrownException != null)
            {
                // Gives a subject like "System.NullReferenceException at MyAssembly"; with a null
                // exception it stays "Unknown exception".
                Subject = ThrownException.GetType().FullName + " at " + ThrownException.Source;
            }
        }

        /// <summary>
        /// Buttons that can be used to close the window.
        /// </summary>
        public Button[] ClosingButtons { get { return new Button[] { CloseButton }; } }

        /// <summary>
        /// Prepares the report body, than uploads it.
        /// </summary>
        private void SendReport()
        {
            // Compile report body if hasn't been done so far
            if (reportBody == null)
            {
                // The system part is built once and cached, so the report that is sent matches the
                // one the user may already have viewed, including its incident date.
                reportBody = CollectSystemData();
            }

            // Disable all commands
            ViewReportButton.IsEnabled = false;
            // Every input is locked while the upload is running so the report can't be sent twice
            // or the dialog closed midway; the error branch of the completion handler re-enables
            // them.
            ViewReportButton.Visibility = Visibility.Collapsed;
            SendButton.IsEnabled = false;
            CloseButton.IsEnabled = false;
            userDetailsTextBox.IsEnabled = false;

            // Show progress
            progressBar.Visibility = Visibility.Visible;

            // Upload report asynchronously
            NameValueCollection data = new NameValueCollection();
            data.Add("subject", Subject);
            // GetReport adds the user's current description to the cached system data.
            data.Add("body", GetReport());
            client = new WebClient();
            client.Encoding = System.Text.Encoding.UTF8;
            // Sends a browser-like user agent string with the request.
            client.Headers.Add("User-agent", "Mozilla/5.0");
            client.UploadValuesCompleted += new UploadValuesCompletedEventHandler(client_UploadValuesCompleted);
            // Starts the upload without blocking the UI; client_UploadValuesCompleted runs when it
            // finishes, either successfully or with an error.
            client.UploadValuesAsync(new Uri(ClientSettings.Default.CrashReportUri), "POST", data);
        }

        /// <summary>
        /// Hides progress bar and displayes a message to the user depending on wether the upload has been successful or not.
        /// </summary>
        private void client_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            // Remove event handler and clean-up
            client.UploadValuesCompleted -= client_UploadValuesCompleted;
            // The handler is detached and the client disposed on both outcomes, so a retry creates
            // a new client.
            client.Dispose();
            client = null;

            // Hide progress bar
            progressBar.Visibility = Visibility.Collapsed;

            // On failure the dialog stays open with its inputs restored so the user can try again.
            if (e.Error != null)
            {
                // Failure
                BoardMessageBox.Show(string.Format(Localize.Me("Cannot send report ({0})."), e.Error.Message),
                    Localize.Me("Cannot Send Report"), MessageBoxButton.OK, MessageBoxImage.Exclamation, false);

                // Restore buttons to their previous state
                ViewReportButton.IsEnabled = true;
                ViewReportButton.Visibility = Visibility.Visible;
                SendButton.IsEnabled = true;
                CloseButton.IsEnabled = true;
                userDetailsTextBox.IsEnabled = true;
            }
            else
            {
                // On success the Close button's click is raised, so whatever closes the window on
                // that button also closes it here.
                BoardMessageBox.Show("Thanks for your feedback!",
                    "Report Sent", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // Close dialog
                CloseButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this));
            }
        }

        /// <summary>
        /// If the user provided a description, it will call to build the report and start sending it (see SendReport method).
        /// </summary>
        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            // Check if the user has provided a description
            if (string.IsNullOrEmpty(UserDetails))
            {
                // A null or empty description blocks sending, but text made only of spaces is
                // accepted.
                BoardMessageBox.Show("Please provide a short description of what you were doing when the error occurred.",
                    "Error Description", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Start sending report
            SendReport();
        }

        /// <summary>
        /// Shows report in a new dialog.
        /// </summary>
        private void SeeReport_Click(object sender, RoutedEventArgs e)
        {
            CrashReportContentsDialog dialog = new CrashReportContentsDialog(GetReport());
            var win = new BoardModalWindow(dialog, dialog.ClosingButtons);
            win.Title = Localize.Me("Report Contents");
            // Opens a modal 620x510 window, and this dialog waits until it is closed.
            win.ShowDialog(620, 510, true);
        }

        /// <summary>
        /// Generates a human-readable full report and returns it as a string.
        /// </summary>
        /// <returns>String containing the full report.</returns>
        private string GetReport()
        {
            if (reportBody == null)
            {
                reportBody = CollectSystemData();
            }

            StringBuilder content = new StringBuilder(reportBody);

            // Without a description the marker goes on the same line; otherwise the text starts on
            // a new line.
            content.Append(@"Provided description: ");
            if (string.IsNullOrEmpty(UserDetails))
            {
                content.AppendLine(@"<no user input>");
            }
            else
            {
                content.AppendLine();
                content.AppendLine(UserDetails);
            }
            content.AppendLine();

            return content.ToString();
        }

        /// <summary>
        /// Gathers exception informations from the system
        /// </summary>
        /// <returns>A string with all the required information.</returns>
        private string CollectSystemData()
        {
            StringBuilder sb = new StringBuilder();

            // Build.
            Assembly board = Assembly.GetEntryAssembly();
            sb.Append(@"Board version: " +
                (board == null ? @"n/a" : Assembly.GetEntryAssembly().GetName().Version.ToString(4)));
            sb.AppendLine(@" (release)");
            // Local time in the current culture's format, fixed when the cached body is first
            // built.
            sb.AppendLine(@"Incident date: " + DateTime.Now.ToString());
            sb.AppendLine();

            // Exceptions
            if (ThrownException == null)
            {
                sb.AppendLine(@"Exception: n/a");
                sb.AppendLine();
            }
            else
            {
                // Exception
                sb.AppendLine(@"Exception");
                AppendExceptionInfo(sb, ThrownException);
                sb.AppendLine();

                // Innermost Exception
                // Cycle inside until no deeper inner exception is found
                Exception innerEx;
                // Follows InnerException to the end of the chain; the loop has an empty body.
                // innerEx starts as the non-null ThrownException, so it ends non-null.
                for (innerEx = ThrownException; innerEx.InnerException != null; innerEx = innerEx.InnerException) ;

                // If there are no inner exceptions, innerEx is ThrownException itself and nothing
                // more is written, so the same exception isn't listed twice.
                if (innerEx == null)
                {
                    sb.AppendLine(@"Innermost Exception: -");
                }
                else if (innerEx != ThrownException)
                {
                    sb.AppendLine(@"Innermost Exception");
                    AppendExceptionInfo(sb, innerEx);
                }
                sb.AppendLine();
            }

            // Environment
            sb.AppendLine(@"Environment");
            sb.AppendLine(@" - OS version: " + GetOS());
            sb.AppendLine(@" - .NET runtime: " + GetRuntimeVersion());
            sb.AppendLine(@" - Is administrator: " + IsAdmin());
            sb.AppendLine(@" - Available physical memory: " + GetFreeRam() + @" Mb");
            sb.AppendLine();

            // Process
            AppendProcessInfo(sb);
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Appends exception details to the report.
        /// </summary>
        /// <param name="sb">StringBuilder to write to.</param>
        /// <param name="ex">Exception to retrieve informations from.</param>
        private void AppendExceptionInfo(StringBuilder sb, Exception ex)
        {
            sb.AppendLine(@" - Type: " + ex.GetType().FullName);
            sb.AppendLine(@" - Message: " + ex.Message);
            // TargetSite and its parts can be null, for example when the exception was never
            // thrown, so each line is written only when its value exists.
            if (ex.TargetSite != null)
            {
                if (ex.TargetSite.Module != null)
                {
                    sb.AppendLine(@" - Module: " + ex.TargetSite.Module.Name);
                }
                if (ex.TargetSite.ReflectedType != null)
                {
                    sb.AppendLine(@" - Location: " + ex.TargetSite.ReflectedType.FullName + "." + ex.TargetSite.Name);
                }
            }
            sb.AppendLine(@" - Stacktrace:");
            // StackTrace is null for an exception that was never thrown, and then this writes an
            // empty line.
            sb.AppendLine(ex.StackTrace);
        }

        /// <summary>
        /// Appends informations about the Board process to the report.
        /// </summary>
        /// <param name="sb">StringBuilder to write to.</param>
        private void AppendProcessInfo(StringBuilder sb)
        {
            // Reading process data can throw, for example on access rights; the report still
            // completes and shows n/a.
            try
            {
                Process p = Process.GetCurrentProcess();
                string processName = p.ProcessName;
                TimeSpan ts = DateTime.Now.Subtract(p.StartTime);
                // Only hours, minutes and seconds are shown, so a run of 1 day 2 h 3 min 4 s
                // appears as "2:03:04".
                string processRunningTime = string.Format("{0:0}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
                Int64 physicalMemory = p.WorkingSet64;
                Int64 peakPhysicalMemory = p.PeakWorkingSet64;

                sb.AppendLine(@"Board Process");
                sb.AppendLine(@" - Name: " + processName);
                sb.AppendLine(@" - Running time: " + processRunningTime);
                // Bytes to megabytes, rounded: 157286400 bytes gives 150.
                sb.AppendLine(@" - Allocated pyhsical memory: " + Math.Round((double)physicalMemory / 1024 / 1024) + @"Mb");
                sb.AppendLine(@" - Allocated physical memory (peak): " + Math.Round((double)peakPhysicalMemory / 1024 / 1024) + @" Mb");
            }
            catch
            {
                sb.AppendLine(@"Board Process: n/a");
            }
        }

        /// <summary>
        /// Returns wether the process is running under admin elevation.
        /// </summary>
        /// <returns>True is running under administrator elevation, false otherwise.</returns>
        private string IsAdmin()
        {
            // Returned as the text "True" or "False" so that a failure can return "n/a" in the
            // same field.
            try
            {
                return (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)).ToString();
            }
            catch
            {
                return @"n/a";
            }
        }

        /// <summary>
        /// Returns OS Version as a string.
        /// </summary>
        /// <returns>Operating System Version as a string.</returns>
        private string GetOS()
        {
            // OS
            try
            {
                return Environment.OSVersion.VersionString;
            }
            catch
            {
                return @"n/a";
            }
        }

        /// <summary>
        /// Returns .NET Runtime Version as a string.
        /// </summary>
        /// <returns>.NET Runtime Version as a string.</returns>
        private string GetRuntimeVersion()
        {
            // .NET runtime
            try
            {
                return Environment.Version.ToString(4);
            }
            catch
            {
                return @"n/a";
            }
        }

        /// <summary>
        /// Returns total available Physical RAM as a string.
        /// </summary>
        /// <returns>Total available Physical RAM.</returns>
        private string GetFreeRam()
        {
            // Available Physical Ram
            try
            {
                // Reading the counter can fail when the counter isn't available, and then "n/a" is
                // returned.
                PerformanceCounter pc = new PerformanceCounter(@"Memory", @"Available MBytes");
                return pc.NextValue().ToString();
            }
            catch
            {
                return @"n/a";
            }
        }
    }
}
