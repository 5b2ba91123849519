/*
 * Code-behind for a tree view of connector protocols. Each button handler reads the protocol, or
 * its index, from the clicked element's Tag and passes the action to the DataReader that the owner
 * assigns. The view is its own DataContext and raises PropertyChanged, so XAML bindings can follow
 * TempConnectorGroups. The ETL action loads a protocol from the server on a background worker and
 * opens it in a modal ETL editor. It then reloads the protocol list unless the editor was
 * cancelled.
 */
using BoardClientLibrary;
using BoardProcedures.Globalization;
using BoardProcedures.Model;
using BoardSharedStructures;
using BoardSharedStructures.Grouping;
using BoardSilverlightSharedStructures;
using TelriVio;
using BoardUtilities;
using ScriptManager.Infrastructure;
using System.ComponentModel;
using System.Windows;
using System;

namespace EvvaRex.DB_Manager
{
    public partial class ConnectorTreeListView : INotifyPropertyChanged
    {
        /// <summary>
        /// Held weakly, so this view does not keep the reader alive; the owner must hold a strong
        /// reference for the handlers to reach it.
        /// </summary>
        private WeakReference _dataReader;
        private GroupContainer<AsciiDataReadProtocol, Group<AsciiDataReadProtocol>> _tempConnectorGroups;

        public ConnectorTreeListView()
        {
            // Set before InitializeComponent so bindings created while the XAML loads already
            // resolve against this view's properties.
            DataContext = this;

            InitializeComponent();
        }

        /// <summary>
        /// Must be assigned before any handler runs, since the getter reads _dataReader.Target
        /// directly; once the reader has been collected it returns null.
        /// </summary>
        public DataReader DataReader
        {
            get { return (DataReader)_dataReader.Target; }
            set { _dataReader = new WeakReference(value); }
        }

        public ConnectorTreeListViewControl ConnectorTreeListViewControl { 
            get { return _connectorTreeListView; } 
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the same instance is set again, so
        /// bindings re-read it.
        /// </summary>
        public GroupContainer<AsciiDataReadProtocol, Group<AsciiDataReadProtocol>> TempConnectorGroups
        {
            get { return _tempConnectorGroups; }
            set
            {
                _tempConnectorGroups = value;
                NotifyPropertyChanged("TempConnectorGroups");
            }
        }

        /// <summary>
        /// Expects the sender's Tag to hold the protocol's integer index, while the other handlers
        /// here expect a protocol object in Tag; a Tag of the wrong kind throws an
        /// InvalidCastException.
        /// </summary>
        private void EditConnectorProtocolClick(object sender, RoutedEventArgs e)
        {
            DataReader.EditConnectorProtocol((int)((FrameworkElement)sender).Tag);
        }

        private void RemoveProtocolClick(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            DataReader.RemoveProtocol((DataReadProtocol)((FrameworkElement) sender).Tag, true);
        }

        private void CopyProtocolClick(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            DataReader.GetProtocolForCopy((DataReadProtocol)((FrameworkElement)sender).Tag);
        }

        private void GoConnectorProtocolClick(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            DataReader.GoConnectorProtocolClick((AsciiDataReadProtocol)((FrameworkElement)sender).Tag);
        }

        private void ETLProtocolClick(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            // The Tag must be an AsciiDataReadProtocol; only its Idx is handed to the worker, and
            // the full protocol is fetched again from the server.
            var tag = (AsciiDataReadProtocol) ((FrameworkElement) sender).Tag;

            var newWorker = new BoardBackgroundWorker<int, AsciiDataReadProtocol>();
            newWorker.DoWork += (o, workEvents) =>
                                    {
                                        // Asks the server for the protocol whose Idx arrived as
                                        // the worker argument, in the reader's current database.
                                        workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_GetSAPProtocol(DataReader.CurrentDatabase, workEvents.Argument);
                                    };
            newWorker.RunWorkerCompleted += (o, workEvents) =>
                                                {
                                                    // Clears the wait cursor that was set before the
                                                    // worker started.
                                                    BoardUtilities.MouseManager.SetToNull();

                                                    AbstractETL editor = new ASCIIETL(workEvents.Result,
                                                        DataReader.GetConnectorGroups(), DataReader.CurrentDatabase);

                                                    var modal =
                                                        new BoardModalWindow(editor, editor.GetClosingButtons())
                                                        {
                                                            Title = BoardUtilities.Globalization.Localize.Me("ETL")
                                                        };

                                                    modal.WindowClosed += (sender2, args2) =>
                                                                            {
                                                                                // Any closing button other than the editor's cancel
                                                                                // button is treated as accepting the edit, so the
                                                                                // protocols of the current database are reloaded.
                                                                                if (args2.ClickedClosingButton != editor._cancelButton)
                                                                                    DataReader.GetProtocols(DataReader.CurrentDatabase, false);
                                                                            };

                                                    modal.ShowDialog();
                                                };

            // Set before RunWorkerAsync so the wait cursor covers the whole server round trip.
            MouseManager.SetWait();

            newWorker.RunWorkerAsync(tag.Idx);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name only when a listener is attached; the name
        /// must match the bound property exactly.
        /// </summary>
        protected void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
