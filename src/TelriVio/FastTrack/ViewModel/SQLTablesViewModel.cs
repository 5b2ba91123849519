/*
 * Keeps the table names that arrive in an AvailableSqlTablesMessage for one query id, narrows them
 * by the search filter, and exposes them as WrapperTable items for a list that can start a drag.
 * The messenger handler and SearchFilter both change inputs of WrappedTables and then raise its
 * change notification so the list is rebuilt. Cleanup must run to end the messenger registration
 * made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures.FastTrack;
using BoardSilverlightSharedStructures;
using TelriVio.FastTrack.ViewModelUtils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Telerik.Windows.Controls.DragDrop;

namespace TelriVio.FastTrack.ViewModel
{
    public class SQLTablesViewModel : ViewModelBase
    {
        #region Members

        private readonly FastTrackConfiguration _configuration;
        private readonly Guid _queryViewModelId;
        /// <summary>
        /// Starts as an empty list so WrappedTables can be read before any table message has
        /// arrived.
        /// </summary>
        private List<string> _availableSqlTables = new List<string>();
        private string _searchFilter;
        private WrapperTable _selectedTable;

        #endregion //Members

        public SQLTablesViewModel(Guid queryViewModelId, FastTrackConfiguration fastTrackConfiguration)
        {
            this._queryViewModelId = queryViewModelId;
            this._configuration = fastTrackConfiguration;

            // With no table selected, the handler returns without touching the event args, so only
            // a selected table is ever set as the drag payload.
            DragQueryCommand = new RelayCommand<DragDropQueryEventArgs>(e =>
            {
                if (this.SelectedTable == null)
                    return;

                e.Options.Payload = this.SelectedTable;
                var cue = new DragVisualCue
                              {Content = SelectedTable.Name, Background = System.Windows.Media.Brushes.Transparent};
                e.Options.DragCue = cue;
                e.Options.Effects = System.Windows.DragDropEffects.Move;

                e.QueryResult = true;
            });

            // Only messages whose Destination matches this instance's query id are taken, so
            // several instances can share the default messenger without seeing each other's
            // tables.
            Messenger.Default.Register<AvailableSqlTablesMessage>(this, message =>
            {
                if (message.Destination == this._queryViewModelId)
                {
                    this._availableSqlTables = message.Tables;
                    RaisePropertyChanged("WrappedTables");
                }
            });
        }

        #region Public Properties

        public RelayCommand<DragDropQueryEventArgs> DragQueryCommand { get; private set; }

        /// <summary>
        /// Gets the sql wrapper tables for the available tables.
        /// </summary>
        public List<WrapperTable> WrappedTables
        {
            get
            {
                // Builds new WrapperTable objects on every read; a null or empty filter keeps
                // every name, so "Sales" and "Orders" with no filter give two items.
                var wrappedTables = new List<WrapperTable>();
                wrappedTables.AddRange(
                    _availableSqlTables.Where(x => string.IsNullOrEmpty(this._searchFilter) || ReportConfiguratorViewModelUtils.Contains(x, this._searchFilter, StringComparison.InvariantCultureIgnoreCase)).Select(
                        x => new WrapperTable(this._queryViewModelId) { Name = x }));

                return wrappedTables;
            }
        }

        /// <summary>
        /// Gets or sets the selected table.
        /// </summary>
        public WrapperTable SelectedTable
        {
            get { return _selectedTable; }
            set
            {
                _selectedTable = value;
                RaisePropertyChanged("SelectedTable");
            }
        }

        /// <summary>
        /// Gets or sets the search filter.
        /// </summary>
        public string SearchFilter
        {
            get { return this._searchFilter; }
            set
            {
                _searchFilter = value;
                RaisePropertyChanged("SearchFilter");
                // WrappedTables has no backing field, so its change must be raised here for the
                // filter to take effect.
                RaisePropertyChanged("WrappedTables");
            }
        }
        #endregion //Public Properties

        #region Overrides

        public override void Cleanup()
        {
            base.Cleanup();
            Messenger.Default.Unregister<AvailableSqlTablesMessage>(this);
        }
        #endregion //Overrides
    }
}
