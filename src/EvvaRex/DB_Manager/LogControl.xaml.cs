/*
 * Read-only view of a database's server log. On initialization, and again on each window update,
 * it asks the server for the current database's log on a background worker and disables the GUI
 * while the request runs. Each returned header/text pair becomes a LogItem shown as a tab. Every
 * completion path re-enables the GUI, whether the request succeeds, returns a short result or
 * fails. The bindable text properties raise change notifications and are cleared on error, on
 * failure and on update; nothing can be saved, so the footer is empty and Save reports success.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TelriVio;
using TelriVio.EvvaRex.DB_Manager.Log;
using System.Collections.ObjectModel;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardClientLibrary.Managers.LogManager;
using BoardServerInterface;
using BoardSilverlightSharedStructures;
using BoardBaseClasses;

namespace EvvaRex.DB_Manager
{
	public partial class LogControl : AbstractDBManagerControlWithDBComboBox
    {
        #region properties

        /// <summary>
        /// Zooming applies to the tab control that holds the log items.
        /// </summary>
        public override FrameworkElement ZoomableControl
        {
            get
            {
                return _tabControl;
            }
        }

        #endregion

        #region Public Properties

        private string m_LogText = string.Empty;
        public string LogHeader
        {
            get
            {
                return m_LogHeader;
            }
            set
            {
                m_LogHeader = value;
                NotifyPropertyChanged("LogHeader");
            }
        }

        private string m_LogHeader = string.Empty;
        public string LogText
        {
            get
            {
                return m_LogText;
            }
            set
            {
                m_LogText = value;
                NotifyPropertyChanged("LogText");
            }
        }

        private string m_ErrorText = string.Empty;
        public string ErrorText
        {
            get
            {
                return m_ErrorText;
            }
            set
            {
                m_ErrorText = value;
                NotifyPropertyChanged("ErrorText");
            }
        }

        private string m_FederatorText = string.Empty;
         public string FederatorText
        {
            get
            {
                return m_FederatorText;
            }
            set
            {
                m_FederatorText = value;
                NotifyPropertyChanged("FederatorText");
            }
        }

        /// <summary>
        /// Unlike the other text properties, this one starts as null, not as an empty string.
        /// </summary>
        private string m_PendingChangesText;

        public string PendingChangesText
        {
            get { return m_PendingChangesText; }
            set {
                m_PendingChangesText = value;
                NotifyPropertyChanged("PendingChangesText");
            }
        }

        #endregion
        
        public LogControl()
        {
            // The control is its own DataContext, so the XAML binds directly to the notifying
            // properties above.
            DataContext = this;
			// Attached before InitializeComponent runs. The handler removes itself on its first
			// call, so this initial fetch happens once per instance.
			this.Initialized += new System.EventHandler(LogControl_Loaded);
            InitializeComponent();
        }

        void LogControl_Loaded(object sender, System.EventArgs e)
        {
			// Removal works with a new delegate instance because delegates for the same method and
			// target compare equal.
			this.Initialized -= new System.EventHandler(LogControl_Loaded);
            this.GetLog(CurrentDatabase);
        }

        protected override void CleanUpOnError()
        {
            base.CleanUpOnError();
            LogText = string.Empty; ;
            LogHeader = string.Empty;
        }

        /// <summary>
        /// Inserting each item at position 0 reverses the key enumeration order, so the last key
        /// enumerated becomes the first tab.
        /// </summary>
        private ObservableCollection<LogItem> CreateItems(GenericSerializableHashtable<string, string> result)
        {
            ObservableCollection<LogItem> items = new ObservableCollection<LogItem>();
            foreach (string header in result.Keys)
            {
                items.Insert(0, new LogItem()
                {
                    Header = header,
                    LogText = result[header]
                });
            }

            return items;
        }

        private void GetLog(string dbname)
        {
            // A null or empty database name does nothing: the GUI stays as it is and no request is
            // sent.
            if (!string.IsNullOrEmpty(dbname))
            {
                DisableGUI();
                BoardBackgroundWorker<string, GenericSerializableHashtable<string, string>> bw = new BoardBackgroundWorker<string, GenericSerializableHashtable<string, string>>();
                bw.DoWork += delegate(object o, DoWorkEventArgs<string, GenericSerializableHashtable<string, string>> workEvents)
                {
                    workEvents.Result = BoardServerInterface.BoardServerInterface.GetLog(dbname, false);
                };

                bw.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs<GenericSerializableHashtable<string, string>> workEvents)
                {
                    // A missing result, or one with fewer than three entries, leaves the previous
                    // tabs in place and only re-enables the GUI.
                    if(workEvents.Result == null || workEvents.Result.Count<3)
                    {
                        EnableGUI();
                        return;
                    }
                    _tabControl.ItemsSource = this.CreateItems(workEvents.Result);
                    // Index 0 is the item built from the last enumerated key.
                    _tabControl.SelectedIndex = 0;
                    EnableGUI();
                };

                bw.RunWorkerFailed += delegate(object param0, RunWorkerCompletedEventArgs<GenericSerializableHashtable<string, string>> param1)
                {
                    // A failed request clears every text property but leaves the tabs showing
                    // whatever they last held.
                    LogHeader = string.Empty;
                    LogText = string.Empty;
                    ErrorText = string.Empty;
                    FederatorText = string.Empty;
                    PendingChangesText = string.Empty;
                    EnableGUI();
                };

                bw.RunWorkerAsync();
            }
        }

        public override Button[] GetFooterButtons()
        {
            return new Button[] { };
        }

        public override Button[] GetClosingButtons()
        {
            return new Button[] { };
        }

        private Button _okButton;

        protected override void InitializeButtons()
        {
            _okButton = new Button();
            _okButton.Content = Localize.Me("OK");
        }

        protected override void DisableGUI()
        {
            base.DisableGUI();
            // The footer is disabled as well, in addition to whatever the base class disables.
            FooterControl.IsEnabled = false;
        }

        protected override void EnableGUI()
        {
            base.EnableGUI();
            FooterControl.IsEnabled = true;
        }

        /// <summary>
        /// Viewing the log edits nothing, so no save is ever pending and Save succeeds without
        /// doing any work.
        /// </summary>
        public override bool SaveIsNeeded()
        {
            return false;
        }

        public override bool Save()
        {
            return true;
        }
        
        protected override void UpdateWindow(OperationCallback OnAfterUpdateDelegate)
        {
            // Header and text are cleared first so stale values are not shown during the new
            // fetch. GetLog returns as soon as the worker starts, so the base update runs before
            // the log arrives.
            LogHeader = string.Empty;
            LogText = string.Empty;
            this.GetLog(CurrentDatabase);
            base.UpdateWindow(OnAfterUpdateDelegate);
        }
    }
}
