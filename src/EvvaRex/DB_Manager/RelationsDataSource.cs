using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using System.Collections.ObjectModel;
using TelriVio;
using BoardBaseClasses;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardSharedStructures.DBManagement;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Grid source where each row is an entity and the columns hold its related entities, so a row
    /// is as wide as its relation list.
    /// </summary>
    public class RelationsDataSource : BoardBindableClass, IDataSource<Entity, Entity>, IComparer<Entity>
    {
        #region Private Members

        private bool _isTemporal;
        private DataDictionary _dataDictionary;
        private ObservableCollection<Entity> _entities;

        private Dictionary<Entity, List<Entity>> _relationsDictionary;

        #endregion

        #region Properties

        public ObservableCollection<Entity> Entities
        {
            get
            {
                if (_entities == null)
                {
                    _entities = new ObservableCollection<Entity>();
                }
                return _entities;
            }
            // Replacing the collection refreshes every row and, with column -1, all columns,
            // because the column count depends on the relations too.
            private set 
            {
                _entities = value;
                NotifyDataSourceRowChanged();
                NotifyDataSourceColumnChanged(-1);
            }
        }

        #endregion
        #region Public Interface

        /// <summary>
        /// Throws for an entity that was not loaded into this source; the returned wrapper is
        /// read-only but reflects the stored list.
        /// </summary>
        public ReadOnlyCollection<Entity> GetRelations(Entity entity)
        {
            if (RelationsDictionary == null || !RelationsDictionary.ContainsKey(entity))
            {
                throw new Exception(Localize.Me("The entity does not exist in this DataSource."));
            }
            return new ReadOnlyCollection<Entity>(RelationsDictionary[entity]);
        }

        #endregion
        #region Internal Interface

        private Dictionary<Entity, List<Entity>> RelationsDictionary
        {
            get 
            {
                if (_relationsDictionary == null)
                {
                    _relationsDictionary = new Dictionary<Entity, List<Entity>>();
                }
                return _relationsDictionary;
            }
            set 
            {
                _relationsDictionary = value;
            }
        }

        #endregion
        #region Constructors

        private RelationsDataSource() { }

        /// <summary>
        /// Overloaded constructor which takes a data dictionary to construct a RelationDataSource.
        /// </summary>
        /// <param name="dataDictionary">The data dictionary holding the relationships.</param>
        /// <param name="isTemporal">True to load the temporal relationships.</param>
        public RelationsDataSource(DataDictionary dataDictionary, bool isTemporal)
        {
            _isTemporal = isTemporal;
            _dataDictionary = dataDictionary;
            LoadRelations();
        }

        #endregion

        /// <summary>
        /// The relations dictionary is set before Entities because setting Entities raises the
        /// refresh events, and ColumnsCount reads the dictionary.
        /// </summary>
        private void LoadRelations()
        {
            // This list is overwritten by the out argument; only the list returned by GetRelations
            // is used.
            List<Entity> relateds = new List<Entity>();
            RelationsDictionary = DBManagerUtils.GetRelations(_dataDictionary, _isTemporal, out relateds);
            Entities = new ObservableCollection<Entity>(relateds);
        }

        #region IComparer

        /// <summary>
        /// Uses the LEVEL property to compare entities.
        /// </summary>
        /// <param name="x">First entity.</param>
        /// <param name="y">Second entity.</param>
        /// <returns>int: x_level.ComparreTo(y_level)</returns>
        public int Compare(Entity x, Entity y)
        {
            if (x == y) return 0;
            if (x == null) return 1;
            if (y == null) return -1;

            return x.Level.CompareTo(y.Level);
        }

        #endregion

        #region IDataSource

        /// <summary>
        /// Gets the count of DataSource rows.
        /// </summary>
        public int RowsCount
        {
            get
            {
                if (Entities != null)
                {
                    return Entities.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the count of DataSource columns.
        /// </summary>
        public int ColumnsCount
        {
            // The widest relation list sets the column count, so shorter rows leave empty cells;
            // with no relations it is 0.
            get
            {
                int maxColumns = 0;
                if (RelationsDictionary != null)
                {
                    foreach (List<Entity> relations in RelationsDictionary.Values)
                    {
                        if (relations.Count > maxColumns)
                        {
                            maxColumns = relations.Count;
                        }
                    }
                }
                return maxColumns;
            }
        }

        /// <summary>
        /// Gets the Entity in the selected row.
        /// </summary>
        /// <param name="row">The row of the header.</param>
        /// <returns>The Entity of the row.</returns>
        public Entity GetRowHeader(int row)
        {
            if (row < 0 || row >= Entities.Count) 
            {
                throw new Exception(Localize.Me("Index out of bounds"));
            }
            return Entities[row];
        }

        /// <summary>
        /// Gets an entity that is ocupied in a row and a column.
        /// </summary>
        /// <param name="row">The entity row.</param>
        /// <param name="column">The entity column</param>
        /// <returns>An Entity or null.</returns>
        public Entity GetData(int row, int column)
        {
            // Column equal to ColumnsCount passes this check and falls through to null, as does
            // any column past the end of a shorter row.
            if (row < 0 || row >= Entities.Count || column < 0 || column > ColumnsCount)
            {
                throw new Exception(Localize.Me("Index out of bounds"));
            }
            if (RelationsDictionary.ContainsKey(Entities[row]))
            {
                if (RelationsDictionary[Entities[row]].Count > column)
                {
                    return RelationsDictionary[Entities[row]][column];
                }
            }
            return null;
        }

        /// <summary>
        /// Inserts an entity in the row and column. Throw an exception.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="column">The Column.</param>
        /// <param name="data">The Entity.</param>
        public void SetData(int row, int column, Entity data)
        {
            throw new Exception(Localize.Me("Not implemented method."));
        }

        public event DataSourceRowChangeEventHandler DataSourceRowChanged;

        public void NotifyDataSourceRowChanged()
        {
            if (DataSourceRowChanged != null)
            {
                // Row 0 with RefreshAll asks listeners to redraw every row, not only the first.
                DataSourceRowChanged(this, new DataSourceRowChangeEventArgs(this, 0, DataSourceRowAction.RefreshAll));
            }
        }

        /// <summary>
        /// Returns a IColumnHeaderModel whose Title is the one-based column number.
        /// </summary>
        /// <param name="column">The column of the header</param>
        /// <returns>A IColumnHeaderModel.</returns>
        public IColumnHeaderModel GetColumnHeader(int column)
        {
            if (column < 0 || column > ColumnsCount)
            {
                throw new Exception(Localize.Me("Index out of bounds"));
            }
            // Titles are one-based, so column 0 shows "1".
            return new SimpleColumnDataModel(""+(column+1));
        }

        public event DataSourceColumnChangeEventHandler DataSourceColumnChanged;

        public void NotifyDataSourceColumnChanged(int column)
        {
            if (DataSourceColumnChanged != null)
            {
                DataSourceColumnChanged(this, new DataSourceColumnChangeEventArgs(column));
            }
        }

        #endregion
    }
}
