/*
 * Adds current-database handling to the manager panel. Setting CurrentDatabase calls
 * DatabaseChanged, which loads the data dictionary and calls UpdateWindow; that raises
 * WindowsUpdated and then runs the supplied callback. Before a switch, PreviewDatabaseChanged
 * disables the GUI and offers to save pending edits; when it allows the switch, the GUI stays
 * disabled for the following load, or DatabaseChangeCancelled re-enables it. CanClose reuses the
 * same prompt.
 */
using System;
using System.Windows;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardBaseClasses;

namespace TelriVio
{
    public abstract class AbstractDBManagerControlWithDBComboBox : AbstractDBManagerControl, IDisposable, ISaveAndClose
    {
        public abstract FrameworkElement ZoomableControl
        {
            get;
        }

        /// <summary>
        /// Backing delegate of WindowsUpdated; add and remove update it through a compare-and-swap
        /// loop.
        /// </summary>
        private SimpleEvent m_WindowsUpdatedEvent;

        // Summary:
        //     Occurs after the control reads the new data from the DBManager, but just
        //     before applying it to the GUI, allowing the control to interact with
        //     the new information as it comes in.  
        public event SimpleEvent WindowsUpdated
        {
            add
            {
                SimpleEvent oldEvent, privateEvent;
                // Reads the field, combines a new delegate and publishes it only if the field
                // still holds what was read; if another thread changed it in between, the loop
                // retries with the newer value.
                do
                {
                    oldEvent = m_WindowsUpdatedEvent;
                    privateEvent = oldEvent + value;
                }
                while (oldEvent !=
                  System.Threading.Interlocked.CompareExchange(ref m_WindowsUpdatedEvent, privateEvent, oldEvent));
            }
            remove
            {
                SimpleEvent oldEvent, privateEvent;
                do
                {
                    oldEvent = m_WindowsUpdatedEvent;
                    // Removing a handler that is not subscribed leaves the delegate as it was;
                    // removing the last one leaves null.
                    privateEvent = oldEvent - value;
                }
                while (oldEvent !=
                  System.Threading.Interlocked.CompareExchange<SimpleEvent>(ref m_WindowsUpdatedEvent, privateEvent, oldEvent));
            }
        }

        public bool IsCurrentDatabaseSet
        {
            // Null and empty names both count as unset.
            get { return !String.IsNullOrEmpty(m_CurrentDatabase); }
        }

        private string m_CurrentDatabase;
        public string CurrentDatabase
        {
            get
            {
                return m_CurrentDatabase;
            }
            set
            {
                // The field is stored first so DatabaseChanged loads the new name. There is no
                // equality check, so assigning the same name reloads.
                m_CurrentDatabase = value;
                DatabaseChanged();
                NotifyPropertyChanged("CurrentDatabase");
                NotifyPropertyChanged("BimonthVisibility");
            }
        }

        private DataDictionary _dataDictionary;

        public DataDictionary DataDictionary
        {
            // Lazily creates an empty dictionary, so the getter never returns null, even right
            // after the reset below.
            get { return _dataDictionary ?? (_dataDictionary = new DataDictionary()); }
            private set
            {
                _dataDictionary = value;
                NotifyPropertyChanged("DataDictionary");
            }
        }

        public AbstractDBManagerControlWithDBComboBox()
        {
            Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri(@"/TelriVio;component/DBManagerBaseWindow/DBManagerWindowStyle.xaml", UriKind.Relative)) as ResourceDictionary);

            Style = (Style)FindResource(typeof(AbstractDBManagerControlWithDBComboBox));
        }

        protected virtual void UpdateWindow(OperationCallback OnAfterUpdateDelegate)
        {
            if (m_WindowsUpdatedEvent != null)
            {
                m_WindowsUpdatedEvent(this, EventArgs.Empty);
            }
            OnAfterUpdate(OnAfterUpdateDelegate);
        }

        protected virtual void OnAfterUpdate(OperationCallback OnAfterUpdateDelegate)
        {
            if (OnAfterUpdateDelegate != null)
            {
                OnAfterUpdateDelegate();
            }
        }

        protected void UpdateDataDictionary(OperationCallback OnAfterUpdateDelegate)
        {
            // An unknown database returns without loading, without UpdateWindow and without
            // changing GUI or fault state.
            if (!BoardContext.Current.AvailableDatabases.Contains(CurrentDatabase))
            {
                return;
            }
            // Cleared first so a failed load does not leave the previous database's dictionary in
            // place.
            DataDictionary = null;
            try
            {
                DataDictionary = BoardContext.Current.GetDataDictionary(CurrentDatabase);
                m_FaultedState = false;
                // UpdateWindow runs inside the try, so an exception from a derived UpdateWindow
                // also disables the GUI, marks the fault and is rethrown.
                UpdateWindow(OnAfterUpdateDelegate);
            }
            catch (Exception)
            {
                DisableGUI();
                CleanUpOnError();
                m_FaultedState = true;
                throw;
            }
        }

        public virtual bool PreviewDatabaseChanged(string oldDBName)
        {
            DisableGUI();
            // Prompts only when a database is set, a save is needed and the context is not
            // faulted; otherwise it allows the switch with the GUI left disabled.
            if (!String.IsNullOrEmpty(CurrentDatabase) && SaveIsNeeded() && !BoardContext.Current.IsFaultedState)
            {
                switch (BoardMessageBox.Show(
                  String.Format(Localize.Me("Do you want to save the changes to {0}?"), oldDBName),
                  Localize.Me("Save Changes"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question, false))
                {
                    // Cancel and a failed save re-enable the GUI and refuse the switch; No falls
                    // through and allows it without saving.
                    case MessageBoxResult.Cancel:
                        EnableGUI();
                        return false;
                    case MessageBoxResult.Yes:
                        if (!Save())
                        {
                            EnableGUI();
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Enables the screen again when the switch that PreviewDatabaseChanged allowed does not happen.
        /// </summary>
        public void DatabaseChangeCancelled()
        {
            EnableGUI();
        }

        public virtual void DatabaseChanged()
        {
            UpdateDataDictionary(null);
            NotifyPropertyChanged("IsCurrentDatabaseSet");
        }

        public virtual bool SaveIsNeeded()
        {
            // With this default a derived class that does not override it always gets the save
            // prompt.
            return true;
        }

        public abstract bool Save();

        protected override void EnableGUI()
        {
            base.EnableGUI();
        }

        protected override void DisableGUI()
        {
            base.DisableGUI();
        }


        #region ISaveAndClose implementation

        public virtual bool CanClose()
        {
            // The current name is passed as the old name, so the prompt names the database being
            // closed.
            return PreviewDatabaseChanged(CurrentDatabase);
        }

        public virtual void Close()
        { }

        #endregion

        #region Implementation of IDisposable

        public virtual void Dispose()
        {
            // Drops every WindowsUpdated subscriber.
            m_WindowsUpdatedEvent = null;
        }

        #endregion
    }
}
