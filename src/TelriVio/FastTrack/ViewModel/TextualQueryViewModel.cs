using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using TelriVio.FastTrack.Interface;
using TelriVio.FastTrack.ViewModelUtils;
using BoardSharedStructures.FastTrack;
using GalaSoft.MvvmLight.CommandWpf;
using BoardSharedStructures;
using Telerik.Windows.Controls;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio.FastTrack.ViewModel
{
    /// <summary>
    /// Query view model driven by a typed SQL statement; it mirrors the query's fields and pages
    /// through sample rows returned by execution.
    /// </summary>
    public class TextualQueryViewModel: QueryViewModelBase
    {
        #region Members
        private DataTable _samples;
        private Dictionary<string, string> _currentSample;
        private int _currentSamplePosition;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the sample values for the SQL statement. Those values are used to 
        /// create a meta data represenation of the SQL statement.
        /// </summary>
        public Dictionary<string, string> CurrentSample { get { return _currentSample; } set { _currentSample = value; RaisePropertyChanged("CurrentSample"); RaisePropertyChanged("CanMoveToNextSample"); RaisePropertyChanged("CanMoveToPreviousSample"); } }

        /// <summary>
        /// Current sample index
        /// </summary>
        public int CurrentSamplePosition { get { return _currentSamplePosition; } set { _currentSamplePosition = value; RaisePropertyChanged("CurrentSamplePosition"); RaisePropertyChanged("CurrentSample"); RaisePropertyChanged("CanMoveToNextSample"); RaisePropertyChanged("CanMoveToPreviousSample"); } }

        /// <summary>
        /// Is moving to the next sample possible?
        /// </summary>
        public bool CanMoveToNextSample { get { return _samples != null && _currentSamplePosition < _samples.Rows.Count - 1; } }

        /// <summary>
        /// Is moving to the previous sample possible?
        /// </summary>
        public bool CanMoveToPreviousSample { get { return _samples != null && _currentSamplePosition > 0; } }

        /// <summary>
        /// Gets or sets the command that executes the current SQL statement.
        /// </summary>
        public RelayCommand ExecuteSqlCommand { get; private set; }

        /// <summary>
        /// Gets or sets the command that shows the next sample.
        /// </summary>
        public RelayCommand NextSampleCommand { get; private set; }

        /// <summary>
        /// Gets or sets the command that shows the previous sample.
        /// </summary>
        public RelayCommand PreviousSampleCommand { get; private set; }
        #endregion
        #region Constructors

        public TextualQueryViewModel(SqlQuery query, MainViewModel main)
            : base(query, main)
        {
            // From Model to ViewModel
            if (Query.Fields != null && Query.Fields.Count > 0)
            {
                // Existing model fields are wrapped once at construction; later changes come only
                // through QueryExecutedMessage.
                foreach (var sqlfield in Query.Fields)
                    Fields.Add(new FieldViewModel(sqlfield));
            }

            this.ExecuteSqlCommand = new RelayCommand(() =>
            {
                var clearFields = true;
                // With no fields there is nothing to keep, so fields are cleared without asking.
                if (Fields.Count > 0)
                {
                    var result = ServiceLocator.MessageBoxService.Show("Clear fields before executing the query?", "Execute Statement", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    clearFields = result == MessageBoxResult.Yes;
                }

                Main.SqlManager.ExecuteStatement(Main.CurrentDatabase, this.SqlStatement, this.Query.Connection, this.Guid, clearFields);
            }, () => !String.IsNullOrEmpty(SqlStatement));
            // Position is not bounds-checked here; SampleChanged clamps it when reading, and the
            // CanMove flags let the view disable the buttons at the ends.
            this.PreviousSampleCommand = new RelayCommand(() => { this.CurrentSamplePosition -= 1; SampleChanged(); });
            this.NextSampleCommand = new RelayCommand(() => { this.CurrentSamplePosition += 1; SampleChanged(); });

            Messenger.Default.Register<QueryExecutedMessage>(this, message =>
            {
                if (message.Destination == Guid)
                {
                    if (message.ResetFields)
                    {
                        // Fields are replaced only when the request asked to reset them; otherwise
                        // the user's field settings survive re-execution and only the samples
                        // refresh.
                        Query.Fields = message.Fields;
                        Fields.Clear();
                        foreach (var sqlfield in message.Fields)
                            Fields.Add(new FieldViewModel(sqlfield));
                    }

                    UpdateSamples(message.DataTable);
                }
            });
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Updates the samples for the query.
        /// </summary>
        /// <param name="records">The records.</param>
        private void UpdateSamples(DataTable records)
        {
            _samples = records;
            // A new result always starts at the first row.
            this.CurrentSamplePosition = 0;
            this.SampleChanged();
        }

        /// <summary>
        /// Updates the current sample.
        /// </summary>
        private void SampleChanged()
        {
            // With no table or no rows the sample is an empty dictionary, never null.
            var sample = new Dictionary<string, string>();
            if (_samples != null && _samples.Rows != null && _samples.Rows.Count > 0)
            {
                // Clamped to the valid row range, e.g. with 5 rows a position of 7 shows row 4 and
                // -1 shows row 0; CurrentSamplePosition itself keeps the unclamped value.
                var position = Math.Max(0, Math.Min(_samples.Rows.Count - 1, _currentSamplePosition));
                DataRow current = _samples.Rows[position];
                foreach (DataColumn column in _samples.Columns)
                {
                    // Columns with blank names are skipped and duplicate names keep their first
                    // value, since the dictionary cannot hold repeated keys.
                    if (string.IsNullOrWhiteSpace(column.ColumnName))
                        continue;

                    if (!sample.ContainsKey(column.ColumnName))
                        sample.Add(column.ColumnName, current[column].ToString());
                }
            }

            this.CurrentSample = sample;
        }

        #endregion
        #region Overrides

        public override void Cleanup()
        {
            base.Cleanup();
            // Base cleanup unregisters the base messages; this type's own QueryExecutedMessage
            // registration is released here.
            Messenger.Default.Unregister<QueryExecutedMessage>(this);
        }

        #endregion
    }
}
