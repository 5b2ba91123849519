/*
 * Holds a file name for editing, shown through bindings under LayoutRoot, exposes OK and Cancel to
 * the host, gives the text box focus with all text selected shortly after start-up, and turns
 * Result true only when OK is clicked.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace TelriVio.FastTrack.View
{
    /// <summary>
    /// Interaction logic for SaveConfigurationControl.xaml
    /// </summary>
    public partial class SaveConfigurationControl
    {
        #region Public Properties

        public string FileName { get; set; }

        public Button OkButton { get { return _okButton; } }

        public Button CancelButton { get { return _cancelButton; } }

        public bool Result { get; private set; } //OK pressed?
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Without a starting name FileName stays null.
        /// </summary>
        public SaveConfigurationControl()
        {
            Result = false;
            InitializeComponent();

            LayoutRoot.DataContext = this;
        }

        public SaveConfigurationControl(string originalFileName)
        {
            Result = false;
            FileName = originalFileName;
            InitializeComponent();

            LayoutRoot.DataContext = this;
        }
        #endregion Public Methods

        #region Protected methods
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // A 10 ms pause on a worker thread lets RunWorkerCompleted run on the UI thread after
            // OnInitialized returns, where focus and selection are applied.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, er) => { Thread.Sleep(10); };
            worker.RunWorkerCompleted += (s, er) =>
            {
                mainTxt.Focus();
                mainTxt.SelectAll();
            };

            worker.RunWorkerAsync();
        }

        #endregion Protected methods

        #region Handler
        private void _okButton_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
        }
        #endregion Handler
    }
}
