using System;
using System.ComponentModel;
using System.Windows;
using BoardSharedStructures;
using BoardSharedStructures.Grouping;
using BoardUtilities.Globalization;
using Wpf = ActiproSoftware.Windows.Controls.Ribbon;

namespace EvvaRex.DB_Manager
{
    /// <summary>The SQL data readers of the Data Reader tab, grouped: each can be edited, run, copied, given an ETL or removed.</summary>
    public partial class ODBCTreeListView : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        private WeakReference m_DataReader;
        private GroupContainer<ODBCDataReadProtocol, Group<ODBCDataReadProtocol>> m_tempODBCGroups;

        public ODBCTreeListView()
        {
            DataContext = this;
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Held weakly, so the list does not keep the Data Reader tab alive.</summary>
        public DataReader DataReader
        {
            get { return (DataReader)m_DataReader.Target; }
            set { m_DataReader = new WeakReference(value); }
        }

        public GroupContainer<ODBCDataReadProtocol, Group<ODBCDataReadProtocol>> TempODBCGroups
        {
            get { return m_tempODBCGroups; }
            set
            {
                m_tempODBCGroups = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TempODBCGroups"));
            }
        }

        public ODBCTreeListViewControl ODBCTreeListViewControl
        {
            get { return _ODBCTreeListView; }
        }

        private void EditODBCProtocolClick(object sender, RoutedEventArgs e)
        {
            DataReader.EditODBCProtocol((int)((FrameworkElement)sender).Tag);
        }

        private void GoODBCProtocolClick(object sender, Wpf.Controls.ExecuteRoutedEventArgs e)
        {
            DataReader.GoODBCProtocolClick((ODBCDataReadProtocol)((FrameworkElement)sender).Tag);
        }

        private void CopyProtocolClick(object sender, Wpf.Controls.ExecuteRoutedEventArgs e)
        {
            DataReader.GetProtocolForCopy((DataReadProtocol)((FrameworkElement)sender).Tag);
        }

        private void RemoveProtocolClick(object sender, Wpf.Controls.ExecuteRoutedEventArgs e)
        {
            DataReader.RemoveProtocol((DataReadProtocol)((FrameworkElement)sender).Tag, true);
        }

        /// <summary>Edits the ETL of a saved SQL protocol; closing it other than by Cancel reads the protocols again.</summary>
        private void ETLProtocolClick(object sender, Wpf.Controls.ExecuteRoutedEventArgs e)
        {
            var protocol = (ODBCDataReadProtocol)((FrameworkElement)sender).Tag;
            if (protocol.Idx == 0)
                return;
            var etl = new SQLETL(BoardServerInterface.BoardServerInterface.DataReader_GetODBCProtocol(DataReader.CurrentDatabase, protocol.Idx), DataReader.GetODBCGroups(), DataReader.CurrentDatabase);
            var window = new TelriVio.BoardModalWindow(etl, etl.GetClosingButtons()) { Title = Localize.Me("ETL") };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton != etl._cancelButton)
                    DataReader.GetProtocols(DataReader.CurrentDatabase, false);
            };
            window.ShowDialog();
        }
    }
}
