/*
 * Modal window that shows the progress of the current user's server task. When the window is
 * loaded, a background worker calls BoardServerInterface.GetAllTasks every 1.5 seconds and stores
 * the result in Tasks. That setter raises change notifications for the derived Progress,
 * CurrentTask and TaskDescription values. Each of these re-runs GetTheRightTask to pick the first
 * matching task. When no task matches, the poll asks BoardMailboxChecker to check now. Show can
 * register the window in BoardContext before opening it in a BoardModalWindow. Closing goes
 * through the context or through Close, and unloading aborts the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;
using System.ComponentModel;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardServerInterface;
using BoardSilverlightSharedStructures;
using BoardClientLibrary;
using TelriVio;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Procedures.Action;

namespace EvvaRex.BoardProcedures
{
    /// <summary>
    /// Interaction logic for ProcedureRunningWindow.xaml
    /// </summary>
    public partial class ProcedureRunningWindow : UserControl, INotifyPropertyChanged, IProcedureRunningWindow
    {
        #region Fields (3)

        /// <summary>
        /// Replaced as a whole on each successful poll.
        /// </summary>
        private List<BoardTaskInfo> _tasks = null;
        private BoardBackgroundWorker<object, object> pollingThread = null;
        /// <summary>
        /// With EndProcedureMustNotClose the close button does nothing.
        /// </summary>
        private readonly Procedures.ProcedureWindowEnum m_ProcedureWindowEnum;
        private BoardModalWindow m_ModalWindow;
        private bool _checkOnlyForProcedures;
        private bool _setProcedureWindowInContext;

        #endregion Fields

        public void Close()
        {
            if (m_ModalWindow != null)
            {
                m_ModalWindow.Close(this.Button_Close, false);
                // Cleared so a second Close call is a no-op.
                m_ModalWindow = null;
            }
        }

        public bool UserCanClose
        {
            get
            {
                return m_ProcedureWindowEnum != Procedures.ProcedureWindowEnum.EndProcedureMustNotClose;
            }
        }

        #region Properties (4)

        public List<BoardTaskInfo> Tasks
        {
            get
            {
                return _tasks ?? (_tasks = new List<BoardTaskInfo>());
            }
            set
            {
                // Called from the polling loop, so these notifications are raised on the worker's
                // thread.
                _tasks = value;
                NotifyPropertyChanged("Tasks");
                NotifyPropertyChanged("Progress");
                NotifyPropertyChanged("IsIndeterminate");
                NotifyPropertyChanged("CurrentTask");
                NotifyPropertyChanged("TaskDescription");

            }
        }

        public bool IsIndeterminate
        {
            get
            {
                // Progress is 0 only when no task matches, because 0 percent is reported as 1, so
                // this means "no task found".
                return Progress == 0;
            }
        }

        private BoardTaskInfo GetTheRightTask()
        {
            // Returns the first match in list order.
            foreach (BoardTaskInfo t in Tasks)
            {
                if (t.UserName == BoardContext.Current.GetCurrentUsername())
                {
                    // With _checkOnlyForProcedures false, any task of the user matches; otherwise
                    // FullMethodName must contain "FLW", compared case-sensitively.
                    if (!_checkOnlyForProcedures || t.FullMethodName.Contains("FLW"))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        public byte Progress
        {
            get
            {
                var task = GetTheRightTask();
                if (task != null)
                {
                    if (task.PercentCompleted == 0)
                    {
                        // A task at 0 percent reports 1, so the bar becomes determinate as soon as
                        // the task exists; a task at 40 percent reports 40.
                        return 1;
                    }

                    return task.PercentCompleted;
                }

                return 0;
            }
        }

        public string CurrentTask
        {
            get
            {
                var task = GetTheRightTask();
                if (task == null)
                {
                    return string.Empty;
                }

                return task.TaskDescription;
            }
        }

        public string TaskDescription
        {
            get
            {
                var task = GetTheRightTask();
                if (task == null)
                {
                    return string.Empty;
                }

                return task.CurrentOperationDescription;

            }
        }

        #endregion Properties

        #region Constructors (1)

        public ProcedureRunningWindow(Procedures.ProcedureWindowEnum procedureWindowEnum)
        {
            this.Unloaded += new RoutedEventHandler(TaskManager_Unloaded);
            this.Loaded += new RoutedEventHandler(ProcedureRunningWindow_Loaded);

            m_ProcedureWindowEnum = procedureWindowEnum;

            InitializeComponent();
        }

        void ProcedureRunningWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached on first load so a later reload starts no second worker.
            this.Loaded -= new RoutedEventHandler(ProcedureRunningWindow_Loaded);

            pollingThread = new BoardBackgroundWorker<object, object>();
            pollingThread.WorkerSupportsCancellation = true;
            pollingThread.DoWork += pollingThread_DoWork;
            // Empty handlers; completion and failure are ignored.
            pollingThread.RunWorkerCompleted += delegate { };
            pollingThread.RunWorkerFailed += delegate { };
            pollingThread.RunWorkerAsync();
        }

        #endregion Constructors

        #region Methods (5)

        // Private Methods (3) 

        void TaskManager_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= new RoutedEventHandler(TaskManager_Unloaded);

            if (pollingThread != null)
            {
                // Stops polling once the window leaves the tree.
                pollingThread.AbortImmediately();
            }
        }
        void pollingThread_DoWork(object sender, DoWorkEventArgs<object, object> e)
        {
            // Each pass fetches tasks, sleeps 1.5 seconds and checks for cancellation again.
            while (!pollingThread.CancellationPending)
            {
                try
                {
                    Tasks = BoardServerInterface.BoardServerInterface.GetAllTasks();
                }
                catch (Exception)
                {
                    // A failed call is retried on the next poll instead of ending the loop.
                    Thread.Sleep(1500);
                    continue;
                }

                // Runs only after a successful fetch. While the user has no matching task, the
                // mailbox is checked on every pass.
                BoardTaskInfo t = GetTheRightTask();
                if (t == null)
                {
                    BoardClientLibrary.BoardMailboxChecker.Current.CheckNow();
                }
                Thread.Sleep(1500);
            }
        }

        #endregion Methods

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region IShowDialog Members

        public void Show()
        {
            // Defaults to registering in the context and matching only tasks whose method name
            // contains "FLW".
            Show(true, true);
        }

        public void Show(bool setProcedureWindowInContext, bool checkOnlyForProcedures)
        {
            // Stored before the registration check, so both flags apply even when the window is
            // not shown.
            _setProcedureWindowInContext = setProcedureWindowInContext;
            _checkOnlyForProcedures = checkOnlyForProcedures;
            if (setProcedureWindowInContext)
            {
                // If the context refuses the registration, nothing is shown.
                if (!BoardContext.Current.SetProcedureRunningWindow(this))
                {
                    return;
                }
            }

            // Button_Close is the window's only closing button.
            var tempModalWindow = new BoardModalWindow(this, new Button[] { this.Button_Close });
            tempModalWindow.HideApplicationName = true;
            // Closed with its X too, the window's registration in the context is cleared.
            tempModalWindow.WindowClosed += (s, a) =>
            {
                m_ModalWindow = null;
                if (_setProcedureWindowInContext)
                    BoardContext.Current.CloseProcedureRunningWindow();
            };
            m_ModalWindow = tempModalWindow;
            m_ModalWindow.ShowDialog(0, 0, 0, 0, false, true, false);
        }
        #endregion

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            if (UserCanClose)
            {
                // A registered window is closed by asking the context, not by closing the modal
                // window directly.
                if (_setProcedureWindowInContext)
                {
                    BoardContext.Current.CloseProcedureRunningWindow();
                }
                else
                {
                    Close();
                }
            }
            // Marked handled even when closing is not allowed.
            e.Handled = true;
        }
    }
}
