/*
 * Shows a cube's versions as an editable grid. Each row is an entry of the entity list, and column
 * c stands for version number c + 1. Each cell reports whether that version holds a dimension for
 * the row's entity, and whether that dimension is sparse. GetData only reads Cube.Version. SetData
 * edits it in place: it creates a version on its first non-None cell, then adds, updates or
 * removes the dimension, and drops the version once it is empty. After an edit it raises column
 * and row change events so bound views can refresh. The entity collection and cube passed to the
 * constructor are held by reference, so edits land on the caller's cube.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardBaseClasses;

namespace EvvaRex.DB_Manager.CubeVersionControl
{
	public class CubeVersionsDataSource: BoardBaseClasses.BoardBindableClass, IDataSource<Entity, DataModel<CellVersionTypeEnum>>
	{
		private ObservableCollection<Entity> _availableEntities;
		private Dictionary<Int16, IColumnHeaderModel> _columnDataSource;
		private Cube _cube;
		/// <summary>
		/// Holds the column count that ColumnsCount reports, not a selected column.
		/// </summary>
		private Int32 _column;


		/// <summary>
		/// Created empty on first read. GetColumnHeader returns null for any column index with no
		/// entry here.
		/// </summary>
		public Dictionary<Int16, IColumnHeaderModel> ColumnDataSource
		{
			get 
			{
				if (_columnDataSource == null)
				{
					_columnDataSource = new Dictionary<short, IColumnHeaderModel>();
				}

				return _columnDataSource;
			}
			private set
			{
				_columnDataSource = value;
			}
		}


		public IColumnHeaderModel GetColumnHeader(Int32 column)
		{
			if (column < 0 || column > this.ColumnsCount)
			{
				throw new Exception(Localize.Me("Index out of bounds"));
			}

			if (ColumnDataSource.ContainsKey((Int16)column))
			{
				return ColumnDataSource[(Int16)column];
			}

			return null;
		}

		private ObservableCollection<Entity> AvailableEntities 
		{
			get
			{
				if (_availableEntities == null)
				{
					_availableEntities = new ObservableCollection<Entity>();
				}

				return _availableEntities;
			}

		}

		public Cube Cube 
		{ 
			get
			{
				return _cube;
			}
		}


		public Boolean IsMXC()
		{
			return this._cube != null && this._cube.IsMXC(); 
		}

		public Boolean IsHBMP()
		{
			return this._cube != null && this._cube.BigDataMode == BigDataModeEnum.HBMP;
		}

		/// <summary>
		/// Takes the first version in Cube.Version's enumeration order and counts its sparse
		/// dimensions. It returns 0 when the cube has no versions.
		/// </summary>
		public Int32 GetFirstVersionSparseCount()
		{
			if (Cube.Version.Count > 0)
			{
				CubeVersion cv = Cube.Version.FirstOrDefault();

				return cv.Dimensions.Count(x => x.IsSparse);
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Leaves the cube unset, so IsMXC and IsHBMP return false, and AvailableEntities creates
		/// an empty list on first use.
		/// </summary>
		public CubeVersionsDataSource()
		{
			
		}

		public CubeVersionsDataSource(ObservableCollection<Entity> availableEntities, Cube cube, Int32 column)
		{
			this._availableEntities = availableEntities;
			this._cube = cube;
			this._column = column;
			Checkers.CheckNotNull(this._cube, "Cube can't be null.");
		}


		#region IDataSource Members

		/// <summary>
		/// Reads the backing field directly rather than the lazily created AvailableEntities.
		/// </summary>
		public Int32 RowsCount
		{
			get
			{
				return this._availableEntities.Count;
			}
		}

		public Int32 ColumnsCount
		{
			get
			{
				return this._column;
			}
			// Raises a change notification so that bindings on the column count update.
			set
			{
				this._column = value;
				NotifyPropertyChanged("ColumnsCount");
			}
		}

		public Entity GetRowHeader(Int32 row)
		{
			if (row < 0 || row >= this.AvailableEntities.Count)
			{
				throw new Exception(Localize.Me("Index out of bounds"));
			}

			return AvailableEntities[row];
		}

		/// <summary>
		/// Example: row 2, column 0 looks up version 1 and searches it for a dimension whose
		/// EntityIdx equals the Idx of the third entity. A sparse match gives Sparsity and any
		/// other match gives Normal. A missing version or dimension gives None.
		/// </summary>
		public DataModel<CellVersionTypeEnum> GetData(Int32 row, Int32 column)
		{
			if (row < 0 || row >= AvailableEntities.Count || column < 0 || column > this.ColumnsCount)
			{
				throw new Exception(Localize.Me("Index out of bounds"));
			}

			if (this.Cube.Version.Contains((Int16)(column + 1)) == true)
			{
				CubeVersion cubeVersion = this.Cube.Version[((Int16)(column + 1))];

				// The first dimension with a matching EntityIdx decides the cell.
				foreach (Dimension dim in cubeVersion.Dimensions)
				{
					if (dim.EntityIdx == AvailableEntities[row].Idx)
					{
						if (dim.IsSparse)
						{
							return new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.Sparsity);
						}
						else
						{
							return new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.Normal);
						}
					}
				}
			}

			return new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.None);
		}

		public void SetData(Int32 row, Int32 column, DataModel<CellVersionTypeEnum> data)
		{
			if (row < 0 || row >= AvailableEntities.Count || column < 0 || column > this.ColumnsCount)
			{
				throw new Exception(Localize.Me("Index out of bounds"));
			}

			// A null value leaves the cube untouched and raises no events.
			if (data == null)
			{
				return;
			}

			CellVersionTypeEnum dataModel = data.Data;

			// When version c + 1 does not exist, None has nothing to clear and returns early. Any
			// other value first creates that version, still empty.
			if (this.Cube.Version.Contains((Int16)(column + 1)) == false)
			{
				if (dataModel == CellVersionTypeEnum.None)
				{
					return;
				}

				CubeVersion cubeVersion = new CubeVersion();
				cubeVersion.VersionNumber = (Int16)(column + 1);
				this.Cube.Version.Add(cubeVersion);
			}

			CubeVersion cv = this.Cube.Version[((Int16)(column + 1))];

			Dimension lookForDim = null;

			foreach (Dimension dim in cv.Dimensions)
			{
				if (dim.EntityIdx == AvailableEntities[row].Idx)
				{
					lookForDim = dim;
					break;
				}
			}

			// With no dimension for this entity, None is a no-op. Any other value adds one, with
			// IsSparse set only for Sparsity.
			if (lookForDim == null)
			{
				if (dataModel == CellVersionTypeEnum.None)
				{
					return;
				}

				Dimension dim = new Dimension();
				dim.EntityIdx = AvailableEntities[row].Idx;
				dim.IsSparse = (dataModel == CellVersionTypeEnum.Sparsity);
				cv.Dimensions.Add(dim);
			}
			else
			{
				if (dataModel == CellVersionTypeEnum.None)
				{
					cv.Dimensions.Remove(lookForDim);

					// Removing the last dimension also removes the whole version, so GetData then
					// returns None for every row of that column.
					if (cv.Dimensions.Count == 0)
					{
						this.Cube.Version.Remove((Int16)(column + 1));
					}
				}
				else
				{
					lookForDim.IsSparse = (dataModel == CellVersionTypeEnum.Sparsity);
				}
			}

			// Reached only after an add, update or removal; each early return above raises no
			// events.
			NotifyDataSourceColumnChanged(column);
			NotifyDataSourceRowChanged(row, DataSourceRowAction.RefreshAll);
		}


		public event DataSourceRowChangeEventHandler DataSourceRowChanged;

		public event DataSourceColumnChangeEventHandler DataSourceColumnChanged;


		/// <summary>
		/// The null check makes both notifiers no-ops when nothing is subscribed.
		/// </summary>
		public void NotifyDataSourceColumnChanged(Int32 column)
		{
			if (this.DataSourceColumnChanged != null)
			{
				this.DataSourceColumnChanged(this, new DataSourceColumnChangeEventArgs(column));
			}
		}

		public void NotifyDataSourceRowChanged(Int32 row, DataSourceRowAction action)
		{
			if (this.DataSourceRowChanged != null)
			{
				this.DataSourceRowChanged(this, new DataSourceRowChangeEventArgs(this, row, action));
			}
		}

		#endregion
	}
}
