/*
 * Holds a name for editing, bound under LayoutRoot, exposes the OK and Cancel buttons to a host,
 * selects the text box's text shortly after start-up, and records whether OK was clicked.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace TelriVio.FastTrack.View
{
    /// <summary>
    /// Interaction logic for RenameQueryControl.xaml
    /// </summary>
    public partial class RenameQueryControl
    {
        #region Public Properties
        public string QueryName { get; set; }

        public Button OkButton { get { return _okButton; } }

        public Button CancelButton { get { return _cancelButton; } }

        public bool Result { get; private set; } //OK pressed?

        #endregion Public Properties

        #region Public Methods
        public RenameQueryControl()
        {
        }

        public RenameQueryControl(string queryName)
        {
            // The name is set before InitializeComponent and the DataContext, so this plain
            // auto-property already holds it when the bindings first read it.
            QueryName = queryName;
            InitializeComponent();

            LayoutRoot.DataContext = this;
        }

        #endregion Public Methods

        #region Protected methods

        protected override void  OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The 10 ms sleep runs on a pool thread; RunWorkerCompleted comes back on the UI
            // thread afterwards, so focus and selection happen after initialization has returned.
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
