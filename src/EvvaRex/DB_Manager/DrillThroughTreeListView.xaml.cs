namespace EvvaRex.DB_Manager
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    using BoardClientLibrary;
    using BoardSharedStructures;
    using BoardSharedStructures.Grouping;
    using TelriVio.TreeListView;
    using BoardUtilities;
    using BoardUtilities.Globalization;

    using Wpf = ActiproSoftware.Windows.Controls.Ribbon;

    /// <summary>
    /// Displays a list of drill-through data read protocols for the given provider in a tree form.
    /// </summary>
    public class DrillThroughTreeListViewControl : TreeListViewControl<DrillThroughDataReadProtocol, Group<DrillThroughDataReadProtocol>, DrillThroughDataReadProtocol>
    {
        #region Construction
        /// <summary>
        /// Constructor.
        /// creates a new data read window
        /// </summary>
        public DrillThroughTreeListViewControl()
        {
            this.MenuItemLabel = Localize.Me("New Protocol");    
        }
        #endregion
    }
    /// <summary>
    /// Interaction logic for DrillThroughTreeListView.xaml
    /// </summary>
    public partial class DrillThroughTreeListView : UserControl, INotifyPropertyChanged
    {
        #region member variables

        private System.WeakReference m_DataReader;
        private GroupContainer<DrillThroughDataReadProtocol, Group<DrillThroughDataReadProtocol>> m_tempDrillThroughGroups;
        #endregion

        #region events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public DrillThroughTreeListView()
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this view from the start.
            this.DataContext = this;
            this.InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The DataReader being used.
        /// </summary>
        public DataReader DataReader
        {
            // Target is null once the reader has been collected; reading before the setter has run
            // throws because the reference itself is still null.
            get { return (DataReader)m_DataReader.Target; }
            // The reader is held only weakly so this view does not extend its lifetime.
            set { m_DataReader = new System.WeakReference(value); }
        }
        /// <summary>
        /// This is the groups for display on the ribbon.
        /// </summary>
        public GroupContainer<DrillThroughDataReadProtocol, Group<DrillThroughDataReadProtocol>> TempDrillThroughGroups
        {
            get { return this.m_tempDrillThroughGroups; }
            set
            {
                this.m_tempDrillThroughGroups = value;
                // Raised on every assignment so the bound ribbon groups always refresh.
                this.NotifyPropertyChanged("TempDrillThroughGroups");
            }
        }


        /// <summary>
        /// Provides a handle to the DataReader.TreeListViewControl.
        /// </summary>
        public DrillThroughTreeListViewControl DrillThroughTreeListViewControl
        {
            get { return this._DrillThroughTreeListView; }
            // Replacing the control here does not raise PropertyChanged, so bindings to this
            // property are not refreshed.
            set { this._DrillThroughTreeListView = value; }
        }
        #endregion

        #region Event Handlers

        private void EditDrillThroughProtocolClick(object sender, RoutedEventArgs e)
        {
            // The edit button's Tag must be set to the protocol index as a boxed int; any other
            // Tag type makes this cast throw.
            int protocolIdx = (int)((Button)sender).Tag;
            this.DataReader.EditDT(protocolIdx);
        }

        private void RemoveProtocolClick(object sender, Wpf.Controls.ExecuteRoutedEventArgs e)
        {
            // Only a DeleteButton may raise this handler, and its Tag must hold the protocol.
            DataReadProtocol protocol = (DataReadProtocol)((DeleteButton)sender).Tag;
            this.DataReader.RemoveProtocol(protocol, true);
        }

        private void CopyProtocolClick(object sender, Wpf.Controls.ExecuteRoutedEventArgs e)
        {
            // Any FrameworkElement may raise this handler, as long as its Tag holds the protocol.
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


        #endregion
    }
}
