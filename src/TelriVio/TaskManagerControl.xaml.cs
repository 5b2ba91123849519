/*
 * Shows the tasks currently running on the server and lets the user stop one. A background worker
 * started in the constructor fetches the task list, assigns it to Tasks and sleeps for
 * UpdateInterval seconds, repeating until the control is unloaded. The Tasks setter filters out
 * technical tasks and raises PropertyChanged, in this case from the worker thread.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BoardServerInterface;
using BoardSharedStructures;
using System.ComponentModel;
using System.Threading;

namespace TelriVio {
    public partial class TaskManager :UserControl , INotifyPropertyChanged
    {
        public int[] UpdateIntervals {
            get {
                // Returns a fresh array on each read, listing the refresh choices in seconds.
                return new int[] { 1, 2, 5, 60 };
            }
        }

        private List<BoardTaskInfo> _tasks;
        private BackgroundWorker pollingThread;

        /// <summary>
        /// List of tasks running on the server at the moment
        /// </summary>
        public List<BoardTaskInfo> Tasks { 
            get{
                return _tasks;
            }
            set {
                _tasks = value;
                //filter the list and reomove technical tasks.
                _tasks.RemoveAll(m => {
                    string name = m.FullMethodName.ToLower();
                    return name.Contains("tsk") || name.Contains("lock") || name.Contains("pro_");
                    });
                NotifyPropertyChanged("Tasks");
            }
        }

        public int UpdateInterval {
            get {
                // Values below 1 are reset to 2 in the settings before being returned, so the poll
                // sleep is never zero or negative.
                if (ClientSettings.Default.TaskManagerRefreshSpeed < 1)
                        ClientSettings.Default.TaskManagerRefreshSpeed = 2;

                return ClientSettings.Default.TaskManagerRefreshSpeed;
            }
            set {
                ClientSettings.Default.TaskManagerRefreshSpeed = value;
                NotifyPropertyChanged("UpdateInterval");
            }
        }

        public Button ButtonClose {
            get{
                return this.Button_Close;
            }
        }

        public TaskManager() {
            InitializeComponent();
            this.Unloaded += new RoutedEventHandler(TaskManager_Unloaded);
            pollingThread = new BackgroundWorker();
            pollingThread.WorkerSupportsCancellation = true;
            pollingThread.DoWork += new DoWorkEventHandler(pollingThread_DoWork);
            pollingThread.RunWorkerAsync();
        }

        void TaskManager_Unloaded(object sender, RoutedEventArgs e) {
            if (pollingThread != null) {
                // Only requests cancellation; the loop checks for it after its current sleep, so
                // polling can run on for up to one interval.
                pollingThread.CancelAsync();
            }
        }

        void pollingThread_DoWork(object sender, DoWorkEventArgs e) {
            while (!pollingThread.CancellationPending) {
                try {
                    this.Tasks = BoardServerInterface.BoardServerInterface.GetAllTasks();
                }
                catch {
                    // A failed call is retried on the next poll instead of ending the loop.
                }
                // Converts seconds to milliseconds: an interval of 5 sleeps 5000 ms.
                Thread.Sleep(UpdateInterval * 1000);
            }
        }

        private void BreakButton_Click(object sender, RoutedEventArgs e) {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null) return;
            // Each break button carries its task in Tag; buttons without a BoardTaskInfo there are
            // ignored.
            BoardTaskInfo bti = fe.Tag as BoardTaskInfo;
            if (bti == null) return;

            BoardServerInterface.BoardServerInterface.StopTask(bti.TaskGuid);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
