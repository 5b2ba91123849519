namespace EvvaRex.DB_Manager
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using BoardClientLibrary;
    using BoardSharedStructures;
    using BoardSharedStructures.Grouping;
    using TelriVio;
    using TelriVio.TreeListView;
    using BoardUtilities;
    using BoardUtilities.Globalization;

    using Wpf = ActiproSoftware.Windows.Controls.Ribbon;

    /// <summary>
    /// Displays a list of SAP data read protocols for the given provider in a tree form.
    /// </summary>
    public class SAPTreeListViewControl : TreeListViewControl<AsciiDataReadProtocol, Group<AsciiDataReadProtocol>, AsciiDataReadProtocol>
    {
        #region Construction
        /// <summary>
        /// Constructor.
        /// creates a new data read window
        /// </summary>
        public SAPTreeListViewControl()
        {
            this.MenuItemLabel = Localize.Me("New Protocol");    
        }
        #endregion
    }
    /// <summary>
    /// Interaction logic for SAPTreeListView.xaml
    /// </summary>
    public partial class SAPTreeListView : UserControl, INotifyPropertyChanged
    {
        #region member variables

        private System.WeakReference m_DataReader;
        private GroupContainer<AsciiDataReadProtocol, Group<AsciiDataReadProtocol>> m_tempSAPGroups;
        #endregion

        #region events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public SAPTreeListView()
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this view as soon as they are created.
            this.DataContext = this;
            this.InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The DataReader being used.
        /// </summary>
        public DataReader DataReader
        {
            // Target is null once the reader has been collected, so callers get null rather than
            // an exception; reading before the setter has run throws because the reference itself
            // is still null.
            get { return (DataReader)m_DataReader.Target; }
            // The view holds the reader only weakly, so it does not keep the reader alive after
            // its owner lets it go.
            set { m_DataReader = new System.WeakReference(value); }
        }
        /// <summary>
        /// This is the groups for display on the ribbon.
        /// </summary>
        public GroupContainer<AsciiDataReadProtocol, Group<AsciiDataReadProtocol>> TempSAPGroups
        {
            get { return this.m_tempSAPGroups; }
            set
            {
                this.m_tempSAPGroups = value;
                // Raised on every assignment, even when the same container is set again, so the
                // bound ribbon groups always refresh.
                this.NotifyPropertyChanged("TempSAPGroups");
            }
        }


        /// <summary>
        /// Provides a handle to the DataReader.TreeListViewControl.
        /// </summary>
        public SAPTreeListViewControl SAPTreeListViewControl
        {
            get { return this._SAPTreeListView; }
        }
        #endregion

        #region Event Handlers
        private void EditSAPProtocolClick(object sender, RoutedEventArgs e)
        {
            // The edit button's Tag must be set to the protocol index as a boxed int; any other
            // Tag type makes this cast throw.
            int protocolIdx = (int)((Button)sender).Tag;
            this.DataReader.EditSAPProtocol(protocolIdx);
        }

        private void RemoveProtocolClick(object sender, Wpf.Controls.ExecuteRoutedEventArgs e)
        {
            // Only a DeleteButton may raise this handler, and its Tag must hold the protocol.
            DataReadProtocol protocol = (DataReadProtocol)((DeleteButton)sender).Tag;
            this.DataReader.RemoveProtocol(protocol, true);
        }
        private void CopyProtocolClick(object sender, Wpf.Controls.ExecuteRoutedEventArgs e)
        {
            DataReadProtocol Protocol = (DataReadProtocol)((FrameworkElement)sender).Tag;
            this.DataReader.GetProtocolForCopy(Protocol);
        }

        /// <summary>
        /// Notifies of a change so the UI can respond appropriately
        /// </summary>
        /// <param name="name">The name of the property changed.</param>
        protected void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        private void GoSAPProtocolClick(object sender, Wpf.Controls.ExecuteRoutedEventArgs e)
        {
            AsciiDataReadProtocol Protocol = (AsciiDataReadProtocol)((FrameworkElement)sender).Tag;
            this.DataReader.GoSAPProtocolClick(Protocol);
        }
        /// <summary>
        /// used to sumit the ETL logic associated with the selected protocol
        /// </summary>
        private void ETLProtocolClick(object sender, Wpf.Controls.ExecuteRoutedEventArgs e)
        {
            // Get the selected protocol for displaying ETL information.
            AsciiDataReadProtocol Protocol = (AsciiDataReadProtocol)((FrameworkElement)sender).Tag;

            // Asynchronously get the protocol and show the ETL window
            BoardSilverlightSharedStructures.BoardBackgroundWorker<int, AsciiDataReadProtocol> DecodeProtocol = new BoardSilverlightSharedStructures.BoardBackgroundWorker<int, AsciiDataReadProtocol>();
            DecodeProtocol.DoWork +=
                new BoardSilverlightSharedStructures.BoardDoWorkEventHandler<int, AsciiDataReadProtocol>(
                    delegate(object o, BoardSilverlightSharedStructures.DoWorkEventArgs<int, AsciiDataReadProtocol> workEvents)
                    {
                        // Runs on the background worker, so the server call does not block the UI
                        // thread; the argument is the protocol index passed to RunWorkerAsync.
                        workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_GetSAPProtocol(DataReader.CurrentDatabase, workEvents.Argument);
                    });
            DecodeProtocol.RunWorkerCompleted +=
                new BoardSilverlightSharedStructures.BoardBackgroundWorker<int, AsciiDataReadProtocol>.RunWorkerCompletedEventHandler(
                    delegate(object o, BoardSilverlightSharedStructures.RunWorkerCompletedEventArgs<AsciiDataReadProtocol> workEvents)
                    {
                        // The wait cursor is reset first, before the ETL window is built, so it
                        // does not stay busy while the modal dialog is open.
                        MouseManager.SetToNull();

                        // Present the ETL Window
                        AbstractETL etl = new ASCIIETL(workEvents.Result, DataReader.GetSAPGroups(), DataReader.CurrentDatabase);
                        BoardModalWindow dlg = new BoardModalWindow(etl, etl.GetClosingButtons())
                            {
                                Title = Localize.Me("ETL")
                            };
                        dlg.WindowClosed += (sender2, args2) =>
                            {
                                // Protocols are reloaded after any close except Cancel, since the
                                // ETL step may have changed them.
                                if (args2.ClickedClosingButton != etl._cancelButton)
                                {
                                    DataReader.GetProtocols(DataReader.CurrentDatabase, false);
                                }
                            };
                        // ShowDialog blocks until the ETL window closes, and WindowClosed is
                        // already wired up by then.
                        dlg.ShowDialog();
                    });

            // Tell the mouse to be busy and kick off the getting.            
            MouseManager.SetWait();
            // The wait cursor is set before the worker starts and is cleared only in the
            // completion handler.
            DecodeProtocol.RunWorkerAsync(Protocol.Idx);

        }
        #endregion
    }
}
