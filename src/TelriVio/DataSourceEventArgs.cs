using System;

namespace TelriVio
{
    /// <summary>
    /// Contains information on how the DataSourceRowChange event was raised
    /// </summary>
    public class DataSourceRowChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Row and action are fixed at construction and exposed read-only.
        /// </summary>
        int _row;
        DataSourceRowAction _action;

        /// <summary>
        /// Creates an instance of DataSourceRowChangeEventArgs
        /// </summary>
        /// <param name="source">The source which raised the event</param>
        /// <param name="row">The affected row's index</param>
        /// <param name="action">Describes the action which was performed</param>
        public DataSourceRowChangeEventArgs(object source, int row, DataSourceRowAction action)
        {
            _row = row;
            _action = action;
        }

        /// <summary>
        /// Gets what has happend
        /// </summary>
        public DataSourceRowAction Action
        {
            // Gives what was done to the row. The virtualized cells and row headers here refresh
            // without reading it.
            get { return _action; }
        }

        /// <summary>
        /// Gets the affected row's index
        /// </summary>
        public int Row
        {
            get { return _row; }
        }
    }

    /// <summary>
    /// Contains information on how the DataSourceColumnChangeEvent event was raised
    /// </summary>
    public class DataSourceColumnChangeEventArgs : EventArgs
    {
        /// <summary>
        /// The column index is fixed at construction. Column headers refresh on any such event
        /// without reading it.
        /// </summary>
        int _column;

        /// <summary>
        /// Creates an instance of DataSourceColumnChangeEventArgs
        /// </summary>
        /// <param name="column">The affected column's index</param>
        public DataSourceColumnChangeEventArgs(int column)
        {
            _column = column;
        }

        /// <summary>
        /// Gets the affected column's index
        /// </summary>
        public int Column
        {
            get { return _column; }
        }
    }
}
