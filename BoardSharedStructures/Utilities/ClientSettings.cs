using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BoardUtilities;

namespace BoardSharedStructures
{
    /// <summary>The client's own settings, kept for the user between runs.</summary>
    public partial class ClientSettings : BoardSettings<ClientSettings>
    {
        private static ClientSettings _default;

        public static ClientSettings Default
        {
            get { return _default ?? (_default = Load()); }
        }

        public HostDescription[] Hosts { get; set; } =
        {
            new HostDescription { Title = "localhost", Host = "localhost", IsDefault = true }
        };

        public string LastHost { get; set; }

        public string UpdaterHostTitle { get; set; }

        public bool AskExitConfirmation { get; set; } = true;

        /// <summary>The address the crash report dialog posts its reports to.</summary>
        public string CrashReportUri { get; set; } = "http://crashreports.example/reportTest.php";

        /// <summary>Set from the server's answer at each connection, so it is not kept.</summary>
        [XmlIgnore]
        public TimeSpan OperationTimeout { get; set; }

        private string _licenseFile;

        public string LicenseFile
        {
            get { return _licenseFile; }
            set { _licenseFile = value; NotifyPropertyChanged("LicenseFile"); }
        }

        /// <summary>The culture name the client runs in from its next start, e.g. "en-US".</summary>
        public string Language { get; set; } = "en-US";

        /// <summary>Whether Language was changed since the client started.</summary>
        public bool LanguageChanged { get; set; }

        /// <summary>The theme name of the ribbon.</summary>
        public string Skin { get; set; }

        public string SlidingPanelSettings { get; set; }

        private BoardPrintJobSettings _printSettings;

        /// <summary>The printer and page set-up for printing; null for the system's default printer.</summary>
        public BoardPrintJobSettings PrintSettings
        {
            get { return _printSettings; }
            set { _printSettings = value; NotifyPropertyChanged("PrintSettings"); }
        }

        public string BroadcastingPassword { get; set; }

        /// <summary>Seconds between two refreshes of the task manager.</summary>
        public int TaskManagerRefreshSpeed { get; set; } = 2;

        /// <summary>The capsule passwords the user chose to save, each encrypted with Utils.Encrypt.</summary>
        public List<string> ScreensUserData { get; set; } = new List<string>();

        /// <summary>Whether the member picker shows only the active members.</summary>
        public bool SelectWindowHideInactiveElements { get; set; }

        /// <summary>Whether the member picker's selection area is open.</summary>
        public bool SelectSelectionAreaExpanded { get; set; } = true;

        /// <summary>Whether the selection shows the entities as a hierarchy graph.</summary>
        public bool ShowGraphicalSelect { get; set; }

        /// <summary>The capsules opened last, newest first.</summary>
        public List<string> RecentDocuments { get; set; } = new List<string>();
    }

    /// <summary>The settings of the engine that runs in the client's own process, and of the Office add-in.</summary>
    public partial class ServerSettings : BoardSettings<ServerSettings>
    {
        private static ServerSettings _default;

        public static ServerSettings Default
        {
            get { return _default ?? (_default = Load()); }
        }

        private string _licenseFile;

        public string LicenseFile
        {
            get { return _licenseFile; }
            set { _licenseFile = value; NotifyPropertyChanged("LicenseFile"); }
        }

        private string _boardPath;

        /// <summary>The folder that holds the local engine's databases.</summary>
        public string BoardPath
        {
            get { return _boardPath; }
            set { _boardPath = value; NotifyPropertyChanged("BoardPath"); }
        }

        /// <summary>The most rows the add-in reads into a sheet.</summary>
        public int MaxRowsUpperLimit { get; set; } = 65536;

        /// <summary>Whether capsule passwords are hashed with SHA-1 only, as older servers do.</summary>
        public bool ForceSHA1 { get; set; }

        /// <summary>The databases the local engine loads when it starts.</summary>
        public List<string> PreloadedDatabases { get; set; } = new List<string>();
    }

    public enum LoggingLevelEnum
    {
        None,
        Errors,
        Warnings,
        Verbose
    }

    /// <summary>The Office add-in's settings.</summary>
    public class ExcelSettings : BoardSettings<ExcelSettings>
    {
        private static ExcelSettings _default;

        public static ExcelSettings Default
        {
            get { return _default ?? (_default = Load()); }
        }

        /// <summary>How much the add-in writes to its trace log.</summary>
        public LoggingLevelEnum LoggingLevel { get; set; } = LoggingLevelEnum.Errors;
    }
}
