/*
 * Lets the user change a cell in a cube-version grid by clicking it, then keeps the rest of the
 * column consistent. The left-button handler checks bounds, row and column headers, and picks the
 * cell's next state. That state either toggles between two values or cycles through the enum. It
 * then calls UpdateColumn, which clears conflicting rows in the same column and recomputes the
 * column header's VersionBitCheck. When the data source is not HBMP, only column 0 reacts to
 * clicks.
 */
using BoardBaseClasses;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using EvvaRex.DB_Manager.CubeVersionControl;
using LayoutAnalysis;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace EvvaRex.DB_Manager
{
	/// <summary>
	/// Logica di interazione per CellVersionControl.xaml
	/// </summary>
	public partial class CellVersionControl : BoardBindableControl
	{
		/// <summary>
		/// Backing store for VirtualizedCell; every handler reads the row, column, data and
		/// ItemsSource from it.
		/// </summary>
		public static readonly DependencyProperty VirtualizedCellProperty =
			DependencyProperty.Register("VirtualizedCell", typeof(VirtualizedCell<Entity, DataModel<CellVersionTypeEnum>>), typeof(CellVersionControl), null);

		public CellVersionControl()
		{
			this.InitializeComponent();
		}

		public VirtualizedCell<Entity, DataModel<CellVersionTypeEnum>> VirtualizedCell
		{
			get { return (VirtualizedCell<Entity, DataModel<CellVersionTypeEnum>>)(base.GetValue(VirtualizedCellProperty)); }
			set { base.SetValue(VirtualizedCellProperty, value); }
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
            // For a non-HBMP source, clicks outside column 0 are ignored.
            bool isHBMP = ((CubeVersionsDataSource)VirtualizedCell.ItemsSource).IsHBMP();
            if (!isHBMP && VirtualizedCell.Column != 0)
			{
				return;
			}
			// Rejects clicks whose row or column lies outside the source's current size, so the
			// header lookups below stay in range.
			if (VirtualizedCell.ItemsSource.RowsCount <= VirtualizedCell.Row ||
				VirtualizedCell.ItemsSource.ColumnsCount < 0 ||
				VirtualizedCell.ItemsSource.ColumnsCount <= VirtualizedCell.Column)
			{
				return;
			}
            Entity row = (Entity)VirtualizedCell.ItemsSource.GetRowHeader(VirtualizedCell.Row);
			if (!Checkers.CheckNotNull(row))
			{
				return;
			}
			if (VirtualizedCell.Data == null)
			{
				return;
			}
			if (VirtualizedCell.ItemsSource.GetColumnHeader(VirtualizedCell.Column) == null)
			{
				return;
			}
			// Temporal rows and RDB columns only toggle: an underlying value of 0 becomes Normal,
			// anything else becomes None.
			if (row.IsTemporal || VirtualizedCell.Column >= 0 && ((HeaderModel)VirtualizedCell.ItemsSource.GetColumnHeader(VirtualizedCell.Column)).IsRDB)
			{
				VirtualizedCell.Data = ((int)VirtualizedCell.Data.Data == 0) ? new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.Normal) : new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.None);
				// For a non-HBMP source the column header is flagged InRAM after the toggle.
				if (!isHBMP && (HeaderModel)VirtualizedCell.ItemsSource.GetColumnHeader(VirtualizedCell.Column) != null)
				{
					((HeaderModel)VirtualizedCell.ItemsSource.GetColumnHeader(VirtualizedCell.Column)).InRAM = true;
				}
			}
			else
			{
                bool isMXC = ((CubeVersionsDataSource)VirtualizedCell.ItemsSource).IsMXC();
				CellVersionTypeEnum nextState = CellVersionTypeEnum.None;
				if (isHBMP)
				{
					// Enum.GetValues returns the members ordered by underlying value. Distinct
					// drops members that share a value, so each value appears once in the cycle.
					var values = Enum.GetValues(typeof(CellVersionTypeEnum)).Cast<CellVersionTypeEnum>().Distinct().ToArray();
					for (int i = 0; i < values.Length; i++)
					{
						if (VirtualizedCell.Data.Data == (CellVersionTypeEnum)values.GetValue(i))
						{
							// Advances to the next member, or wraps to index 0 at the last member.
							// For an MXC source it also wraps from index 1, so only indexes 0 and
							// 1 are reachable, for example 0 → 1 → 0.
							if (i < values.Length - 1 && !(isMXC && i == 1))
							{
								nextState = (CellVersionTypeEnum)values.GetValue(i + 1);
							}
							else
							{
								nextState = (CellVersionTypeEnum)values.GetValue(0);
							}
							// Ends the loop once the current value has been matched.
							i = values.Length;
						}
					}
				}
				else
				{
					if ((int)VirtualizedCell.Data.Data == 0)
					{
						nextState = CellVersionTypeEnum.Normal;
					}
					else
					{
						nextState = CellVersionTypeEnum.None;
					}
				}
                // A fifth Sparsity selection is refused. The cell falls back to Normal and the
                // user is warned.
                if (!isHBMP && !((CubeVersionsDataSource)VirtualizedCell.ItemsSource).IsMXC() && ((CubeVersionsDataSource)VirtualizedCell.ItemsSource).GetFirstVersionSparseCount() == 4 && nextState == CellVersionTypeEnum.Sparsity)
				{
					nextState = CellVersionTypeEnum.Normal;
					BoardMessageBox.Show(Localize.Me("The maximum number of sparsity is 4. Please unselect one to add a new one."), Localize.Me("Warning"), MessageBoxButton.OK, MessageBoxImage.Information);
				}
				VirtualizedCell.Data = new DataModel<CellVersionTypeEnum>(nextState);
			}
			this.UpdateColumn();
			base.OnMouseLeftButtonUp(e);
		}

		void UpdateColumn()
		{
            bool isHBMP = ((CubeVersionsDataSource)VirtualizedCell.ItemsSource).IsHBMP();
            if (!isHBMP && VirtualizedCell.Column != 0)
			{
				return;
			}
            HeaderModel column = VirtualizedCell.ItemsSource.GetColumnHeader(VirtualizedCell.Column) as HeaderModel;
            Entity row = (Entity)VirtualizedCell.ItemsSource.GetRowHeader(VirtualizedCell.Row);
			if (row == null)
				return;
			// Clears this column in other rows that conflict with the clicked one. This happens
			// whatever state the clicked cell was given.
			for (int r = 0; r < VirtualizedCell.ItemsSource.RowsCount; r++)
			{
				if (r != VirtualizedCell.Row)
				{
                    Entity otherRow = (Entity)VirtualizedCell.ItemsSource.GetRowHeader(r);
					// For a temporal or time row, every other temporal or time row is reset to
					// None. Otherwise, rows linked to it through LessAggregate in either direction
					// are reset.
					if (row.IsTemporal || row.IsTime)
					{
						if (otherRow.IsTemporal || otherRow.IsTime)
						{
							VirtualizedCell.ItemsSource.SetData(r, VirtualizedCell.Column, new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.None));
						}
					}
					else if (row.LessAggregate.Contains(otherRow.Idx) || otherRow.LessAggregate.Contains(row.Idx))
					{
						VirtualizedCell.ItemsSource.SetData(r, VirtualizedCell.Column, new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.None));
					}
				}
			}

			if (column != null && column.Cube.Version.Contains(column.Version))
			{
				var tmpVersion = column.Cube.ExtractVersion(column.Version);
				var bckIdx = tmpVersion.ProtocolIdx;
				// ProtocolIdx is overridden only for the analysis call, and the finally block puts
				// the saved value back.
				tmpVersion.ProtocolIdx = (column.IsRDB) ? -10000 : 0;
				try
				{
					column.VersionBitCheck = CubeAnalysis.CubeVersionAnalysis(true, BoardContext.Current.GetDataDictionary(column.CurrentDatabase), tmpVersion);
				}
				catch (BoardSharedStructures.BoardClientException bce)
				{
					// If the analysis fails, the clicked cell is reverted to None. An overflow is
					// reported as a too-large cube, and any other client exception is rethrown.
					VirtualizedCell.ItemsSource.SetData(VirtualizedCell.Row, VirtualizedCell.Column, new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.None));
					if (bce.InnerException != null && bce.InnerException is System.OverflowException)
					{
						BoardMessageBox.Show("Cannot add dimension: the maximum allowed cube size has been reached.", "Cube too large", MessageBoxButton.OK, MessageBoxImage.Warning);
					}
					else
					{
						throw;
					}
				}
				finally
				{
					tmpVersion.ProtocolIdx = bckIdx;
				}
			}
		}

		/// <summary>
		/// Column header of the bound cell, looked up on every read.
		/// </summary>
		public IColumnHeaderModel ColumnHeader
		{
			get
			{
				return VirtualizedCell.ItemsSource.GetColumnHeader(VirtualizedCell.Column);
			}
		}
	}
}
