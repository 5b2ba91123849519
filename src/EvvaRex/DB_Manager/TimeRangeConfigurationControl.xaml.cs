/*
 * Lets the user view and edit a database's time range (start year, end year and first-week rule),
 * either for an existing database or for a new one being created. UpdateWindow starts
 * GetTimeRange, which loads the range on a background worker into Properties and stores
 * Cloner.Clone of the same result in OriginalProperties. Properties holds the edits and
 * OriginalProperties is the baseline for SaveIsNeeded and for CanSave's rule that years may only
 * move later. Save validates through CanSave, then either creates the database through SaveNewDb,
 * which waits by pumping UI events, or merges the edits through the asynchronous SetTimeRange.
 * ClearDB wipes the range on the server, then saves a new range chosen in a dialog. Two value
 * converters turn the first-week rule into enabled states for the week controls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardSharedStructures.Security;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using TelriVio;
using System.Windows.Data;
using System.Linq;



namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Logica di interazione per TimeRangeConfigurationControl.xaml
    /// </summary>
    public partial class TimeRangeConfigurationControl : AbstractDBManagerControlWithDBComboBox
    {
        public override FrameworkElement ZoomableControl
        {
            get { return MainContent; }
        }

        /// <summary>
        /// Created lazily by the getter, so bindings and the AvailableYears lists never read null
        /// before the first load completes.
        /// </summary>
        DBManager_TimeProperties m_properties;
        public DBManager_TimeProperties Properties
        {
            get
            {
              if (m_properties == null)
                {
                    m_properties = new DBManager_TimeProperties();
                }
                return m_properties;
            }
            set
            {
                m_properties = value;
                NotifyPropertyChanged("Properties");
            }
        }

        DBManager_TimeProperties m_originalProperties;
        public DBManager_TimeProperties OriginalProperties
        {
            get
            {
                return m_originalProperties;
            }
            set
            {
                m_originalProperties = value;
                NotifyPropertyChanged("OriginalProperties");
                // The year lists depend on Properties, but they are re-announced here because
                // GetTimeRange, ClearDB and Save each assign this after Properties, so the lists
                // refresh once both are current.
                NotifyPropertyChanged("AvailableYearsFrom");
                NotifyPropertyChanged("AvailableYearsTo");

            }
        }

        /// <summary>
        /// True while the control is creating a database; cleared after a successful SaveNewDb or
        /// when UpdateWindow runs with a non-null CurrentDatabase.
        /// </summary>
        private bool m_IsNewDB;
        private string m_NewDatabaseName;


        public string NewDatabaseName
        {
            get
            {
                return m_NewDatabaseName;
            }
            set
            {
                m_NewDatabaseName = value;
                NotifyPropertyChanged("NewDatabaseName");
            }
        }

        public bool IsNewDb
        {
            get
            {
                return m_IsNewDB;
            }
            set
            {
                m_IsNewDB = value;
                NotifyPropertyChanged("IsNewDb");
            }
        }

        /// <summary>
        /// The choices depend on IsNewDb. This property raises no notification of its own, so the
        /// view re-reads it only when OriginalProperties is set or Save runs.
        /// </summary>
        public List<short> AvailableYearsFrom
        {
            get
            {
                return Properties.GetAvailableYearsFrom(IsNewDb);
            }
        }

        public List<short> AvailableYearsTo
        {
            get
            {
                return Properties.GetAvailableYearsTo(IsNewDb);
            }
        }

        /// <summary>
        /// A new list of the four rules is built on each read, in display order; NoWeeks is the one
        /// value that IsWeekMaskEnabled maps to false.
        /// </summary>
        public List<FirstWeekOfTheYearEnum> FirstWeeks
        {
            get
            {
                List<FirstWeekOfTheYearEnum> allweeks = new List<FirstWeekOfTheYearEnum>()
            {
                FirstWeekOfTheYearEnum.FourDayContingent,
                FirstWeekOfTheYearEnum.AddToPreviousWeek,
                FirstWeekOfTheYearEnum.ContainingFirstJanuary,
                FirstWeekOfTheYearEnum.NoWeeks,
            };
                return allweeks;
            }
        }

        /// <summary>
        /// Collapsed for a new database. For an existing one it is Visible only when the data
        /// dictionary reports a version below 740, so 730 shows it and 740 hides it; Visible also
        /// when no data dictionary is returned.
        /// </summary>
        public Visibility BimonthVisibility
        {
            get
            {
                    if (this.IsNewDb)
                        return Visibility.Collapsed;
                    DataDictionary dd = BoardContext.Current.GetDataDictionary(this.CurrentDatabase);
                    if (dd != null)
                    {
                        if (dd.DBVersion < 740)
                            return Visibility.Visible;
                        else
                            return Visibility.Collapsed;
                    }
                
                return Visibility.Visible;
                

            }
        }

        /// <summary>
        /// Defaults to new-database mode; the empty name and the mode are set before
        /// InitializeComponent so they are in place when the XAML content is built.
        /// </summary>
        public TimeRangeConfigurationControl() : base ()
        {
            base.CurrentDatabase = string.Empty;
            this.IsNewDb = true;
            InitializeComponent();
        }

        public TimeRangeConfigurationControl(bool newDb) : base()
        {
            base.CurrentDatabase = string.Empty;
            this.IsNewDb = newDb;
            InitializeComponent();
        }

        

        /// <summary>
        /// A null or empty name returns at once and leaves Properties as they were. The request
        /// runs on a background worker with the GUI disabled; on success Properties takes the
        /// result and OriginalProperties takes Cloner.Clone of it, while a failure only re-enables
        /// the GUI, with no message shown.
        /// </summary>
        void GetTimeRange(string DBname)
        {
            if (string.IsNullOrEmpty(DBname))
                return;

            var worker = new BoardBackgroundWorker<string, DBManager_TimeProperties>();
            worker.DoWork += (o, workEvents) =>
                workEvents.Result = BoardServerInterface.BoardServerInterface.GetTimeRange(workEvents.Argument);
            worker.RunWorkerCompleted += (o, workEvents) =>
            {
                EnableGUI();
                this.Properties = workEvents.Result;
                this.OriginalProperties = Cloner.Clone (workEvents.Result);
            };
            worker.RunWorkerFailed += (o, workEvents) =>
            {
                EnableGUI();
            };

            // Disabled before the worker starts so no edits are made while the request is in
            // flight.
            DisableGUI();
            worker.RunWorkerAsync(DBname);
        }

        /// <summary>
        /// Sends the current Properties object and the name to MergeTimeRange on a background
        /// worker, with a wait cursor and the GUI disabled until a handler runs. The call returns
        /// before the server answers, so callers cannot learn the outcome from it.
        /// </summary>
        void SetTimeRange(string DBName)
        {
            var worker = new BoardBackgroundWorker<TimeRangeArgs, object>();
            worker.DoWork += (o, workEvents) =>
                BoardServerInterface.BoardServerInterface.MergeTimeRange(workEvents.Argument.tp, workEvents.Argument.dbName);
            worker.RunWorkerCompleted += (o, workEvents) =>
                                             {
                                                 EnableGUI();
                                                 MouseManager.SetToNull();
                                             };
            worker.RunWorkerFailed += (o, workEvents) =>
                                          {
                                              MouseManager.SetToNull();
                                              string message = null;
                                              // Uses the error's own text when there is one,
                                              // otherwise a localized generic message.
                                              if (workEvents != null && workEvents.Error != null)
                                                  message = workEvents.Error.Message;
                                              else
                                                  message = Localize.Me("Unable to save changes.");

                                              BoardMessageBox.Show(message, Localize.Me("Internal Error"),
                                                                   MessageBoxButton.OK, MessageBoxImage.Error);

                                              EnableGUI();
                                          };


            MouseManager.SetWait();
            DisableGUI();
            worker.RunWorkerAsync(new TimeRangeArgs() { dbName = DBName, tp = this.Properties });

        }

        /// <summary>
        /// Runs CreateNewTimeRange on a worker but waits for it by pumping UI events, so Save can
        /// get a true/false result synchronously. The worker gets no argument; its lambda reads
        /// Properties and NewDatabaseName directly.
        /// </summary>
        private bool SaveNewDb()
        {
            DisableGUI();
            MouseManager.SetWait();
            bool finished = false;
            Exception exception = null;
            bool ret = false;

            var worker = new BoardBackgroundWorker<TimeRangeArgs, object>();
            worker.DoWork += (o, workEvents) =>
                BoardServerInterface.BoardServerInterface.CreateNewTimeRange(Properties, NewDatabaseName);
            worker.RunWorkerCompleted += (o, workEvents) =>
                                             {
                                                 ret = true;
                                                 finished = true;
                                             };
            worker.RunWorkerFailed += (o, workEvents) =>
                                          {
                                              exception = workEvents.Error;
                                              ret = false;
                                              finished = true;
                                          };

            worker.RunWorkerAsync();

            // Pumps pending UI messages until one of the two handlers has set finished.
            while (!finished)
                BoardContext.DoEvents();

            MouseManager.SetToNull();
            EnableGUI();

            // On success the database list is rebuilt as a new sorted collection, e.g. Alpha and
            // Sales plus Budget gives Alpha, Budget, Sales. The new database gets profile-based
            // access with profile-manager rights. The control then switches to editing it, and the
            // admin database change and a notification are issued.
            if (ret)
            {
                var newList = new List<string>(BoardContext.Current.AvailableDatabases);
                newList.Add(NewDatabaseName);
                newList.Sort();
                BoardContext.Current.AvailableDatabases = new System.Collections.ObjectModel.ObservableCollection<string>(newList);
                BoardContext.Current.SetDbSecuritySettings(NewDatabaseName,
                    new DbSecuritySettings()
                        {
                            DbAccessMode = DatabaseAccessMode.ProfileBased,
                            IsProfileManager = true,
                            HasSelectOnProfile = false
                        });
                CurrentDatabase = NewDatabaseName;
                IsNewDb = false;
                var param = new ObjectValueCommandParameter() { Value = NewDatabaseName };
                WorkspaceCommands.ChangeAdminDb.Execute(param, BoardContext.Current.MainWindow);
                WorkspaceCommands.ShowNotification.Execute(
                    new Notification("The database has been created."), BoardContext.Current.MainWindow);
            }
            else
            {
                string message = Localize.Me("Cannot create database");
                // Only a BoardServerException adds its text ("Cannot create database: reason");
                // any other failure shows "Cannot create database.".
                if (exception != null && exception is BoardServerException)
                {
                    message = message + ": " + exception.Message;
                }
                else
                {
                    message += ".";
                }
                BoardMessageBox.Show(message, Localize.Me("Server Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return ret;
        }


        /// <summary>
        /// Also disables the parent when it is a FrameworkElement, so the hosting container is
        /// blocked too; EnableGUI undoes both, and every call here is paired with one there.
        /// </summary>
        protected override void DisableGUI()
        {
            base.DisableGUI();
            if (Parent != null && Parent is FrameworkElement)
            {
                ((FrameworkElement)Parent).IsEnabled = false;
            }
            IsEnabled = false;
        }

        protected override void EnableGUI()
        {
            base.EnableGUI();
            if (Parent != null && Parent is FrameworkElement)
            {
                ((FrameworkElement)Parent).IsEnabled = true;
            }
            IsEnabled = true;
        }


        /// <summary>
        /// Does nothing for an empty name or in new-database mode. After confirmation, a
        /// ClearDatabase dialog seeded with the current years asks for the new range, and
        /// cancelling it leaves everything untouched.
        /// </summary>
        private void ClearDB(object sender, RoutedEventArgs e)
        {
            if (this.CurrentDatabase.Equals(string.Empty))
                return;

            if (this.IsNewDb)
                return;

            if (MessageBoxResult.Yes != BoardMessageBox.Show("Any data in this database will be lost.\r\nDo you want to proceed?",
                                                             "Clear Database", MessageBoxButton.YesNo,
                                                             MessageBoxImage.Question))
                return;

            var db = new ClearDatabase(this.Properties.YearFrom, this.Properties.YearTo);
            var bmw = new BoardModalWindow(db, db.ButtonOk, db.ButtonCancel)
                          {
                              Title = Localize.Me("New Time Range")
                          };
            bmw.ShowDialog();

            if (db.Result == false)
                return;

            try
            {
                // The cleared range is merged synchronously on the UI thread first; if that
                // throws, the range is put back from OriginalProperties and the exception is
                // rethrown, so the new years are never applied.
                this.Properties.ClearRange();
                BoardServerInterface.BoardServerInterface.MergeTimeRange(this.Properties, this.CurrentDatabase);
            }
            catch (Exception)
            {
                this.Properties.RestoreRange(this.OriginalProperties);
                throw;
            }

            // Only after the clear succeeds are the chosen years applied, the baseline re-taken,
            // and the new range sent by the asynchronous SetTimeRange.
            this.Properties.UpdateRange(db.FromYear, db.ToYear);
            this.OriginalProperties = Cloner.Clone(this.Properties);
            SetTimeRange(this.CurrentDatabase);
        }

        /// <summary>
        /// GetTimeRange only starts the load, so IsNewDb is switched and the base update runs
        /// before the data arrives. Any non-null name, including an empty one, turns off
        /// new-database mode.
        /// </summary>
        protected override void UpdateWindow(OperationCallback OnAfterUpdateDelegate)
        {
            GetTimeRange(this.CurrentDatabase);
            if (this.CurrentDatabase != null)
                this.IsNewDb = false;

            base.UpdateWindow(OnAfterUpdateDelegate);
        }

        /// <summary>
        /// Returns false when validation fails, and true without any server call when an existing
        /// database has no changes.
        /// </summary>
        public override bool Save()
        {
            if (!CanSave())
            {
                return false;
            }
            else if (!this.IsNewDb && this.Properties.Equals(this.OriginalProperties))
            {
                return true;
            }


            bool result = true;

            if (this.IsNewDb)
            {

                result = SaveNewDb();

            }
            else
            {
                // SetTimeRange is asynchronous, so result stays true and the baseline below is
                // re-taken as soon as the request starts, not when the server confirms.
                SetTimeRange(this.CurrentDatabase);
            }

            if (result)
            {
                this.OriginalProperties = Cloner.Clone(this.Properties);
            }
            // Refreshed on every path past validation, including a failed new-database save.
            NotifyPropertyChanged("AvailableYearsFrom");
            NotifyPropertyChanged("AvailableYearsTo");
            return result;
        }

        /// <summary>
        /// Returns false silently in the faulted state; otherwise every failing check shows a
        /// message box and stops at the first failure. Checks run in order: name present and unused
        /// (new databases only), both years within 1900 to 2100, no move earlier than the baseline
        /// (existing only), then start not after end. For example, 1899 fails the first year check
        /// and 2010 to 2005 fails the last.
        /// </summary>
        public bool CanSave()
        {
            if (m_FaultedState)
                return false;



            if (this.IsNewDb)
            {
                if (string.IsNullOrEmpty(this.NewDatabaseName))
                {
                    BoardMessageBox.Show("Please enter a name for the database.", "New Database", MessageBoxButton.OK,
                                         MessageBoxImage.Asterisk);
                    return false;
                }
                else if (BoardContext.Current.AvailableDatabases.Contains(this.NewDatabaseName))
                {
                    BoardMessageBox.Show("A database with this name already exists.", "New Database",
                                         MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }


            if (this.Properties.YearFrom < 1900 || this.Properties.YearFrom > 2100)
            {
                BoardMessageBox.Show("Please select a starting year between 1900 and 2100.", "Invalid Field", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            if (this.Properties.YearTo < 1900 || this.Properties.YearTo > 2100)
            {
                BoardMessageBox.Show("Please select an ending year between 1900 and 2100.", "Invalid Field", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            // For an existing database the start year and the end year may each only stay or move
            // later: a start year of 2000 may move to 2005 but not to 1995.
            if (!this.IsNewDb)
            {
                if (this.Properties.YearFrom < this.OriginalProperties.YearFrom)
                {
                    BoardMessageBox.Show(string.Format(Localize.Me("Starting year must be at least {0}."), this.OriginalProperties.YearFrom),
                                         Localize.Me("Invalid Field"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (this.Properties.YearTo < this.OriginalProperties.YearTo)
                {
                    BoardMessageBox.Show(string.Format(Localize.Me("Ending year must be at least {0}."), this.OriginalProperties.YearTo),
                                         Localize.Me("Invalid Field"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }

            // Equal years pass, so a single-year range such as 2020 to 2020 is accepted.
            if (this.Properties.YearFrom > this.Properties.YearTo)
            {
                BoardMessageBox.Show("Starting year cannot be more recent than ending year.", "Invalid Field", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            return true;
        }

        public override bool PreviewDatabaseChanged(string oldDBName)
        {
            return base.PreviewDatabaseChanged(oldDBName);
        }

        /// <summary>
        /// Nothing is reported as unsaved in the faulted state; otherwise any difference from the
        /// baseline, as judged by DBManager_TimeProperties.Equals, counts.
        /// </summary>
        public override bool SaveIsNeeded()
        {
            if (m_FaultedState)
                return false;

            return !this.Properties.Equals(this.OriginalProperties);
        }

        /// <summary>
        /// Opens the custom entities editor for the current database in an 800 by 700 modal window.
        /// </summary>
        private void Entities_Click(object sender, RoutedEventArgs e)
        {
            var control = new CustomEntities();
            control.DbName = this.CurrentDatabase;
            var bmw = new BoardModalWindow(control, control.ButtonOk, control.ButtonCancel)
                          {
                              Title = Localize.Me("Custom Entities")
                          };
            bmw.ShowDialog(800.0, 700.0, true);
        }

        /// <summary>
        /// Opens the temporal relations editor for the current database in an 800 by 700 modal
        /// window.
        /// </summary>
        private void Relationships_Click(object sender, RoutedEventArgs e)
        {
            var control = new CustomRelations();
            control.DbName = this.CurrentDatabase;
            var bmw = new BoardModalWindow(control, control.ButtonOk, control.ButtonCancel)
                          {
                              Title = Localize.Me("Temporal Relations")
                          };
            bmw.ShowDialog(800.0, 700.0, true);
        }
        protected override void InitializeButtons()
        {
        }

        /// <summary>
        /// The control contributes no closing or footer buttons; both methods return empty arrays.
        /// </summary>
        public override Button[] GetClosingButtons()
        {
            return new Button[] { };
        }

        public override Button[] GetFooterButtons()
        {
            return new Button[] { };
        }


        /// <summary>
        /// Focuses the name box for a new database, then unsubscribes so this runs only on the
        /// first load; any exception is swallowed, which also skips the unsubscribe.
        /// </summary>
        private void AbstractDBManagerControlWithDBComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if(this.IsNewDb)
                    TextBoxDBName.Focus();
                this.Loaded -= AbstractDBManagerControlWithDBComboBox_Loaded;
            }
            catch
            {

            }
        }

    }

    /// <summary>
    /// Carries the properties and the database name into SetTimeRange's worker as one argument.
    /// </summary>
    internal sealed class TimeRangeArgs
    {
        public DBManager_TimeProperties tp;
        public string dbName;
    }

    /// <summary>
    /// True for the three rules that number weeks, false for NoWeeks, for unknown values and for
    /// null or non-enum input; one-way only.
    /// </summary>
    public class IsWeekMaskEnabled : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is FirstWeekOfTheYearEnum))
                return false;

            switch ((FirstWeekOfTheYearEnum)value)
            {
                case FirstWeekOfTheYearEnum.FourDayContingent:
                    return true;
                case FirstWeekOfTheYearEnum.AddToPreviousWeek:
                    return true;
                case FirstWeekOfTheYearEnum.ContainingFirstJanuary:
                    return true;
                case FirstWeekOfTheYearEnum.NoWeeks:
                    return false;
                default:
                    return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Inverse of IsWeekMaskEnabled, so NoWeeks or null input gives true and FourDayContingent
    /// gives false.
    /// </summary>
    public class IsWeekOptionsEnabled : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)new IsWeekMaskEnabled().Convert(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
