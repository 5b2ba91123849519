/*
 * Base for the database manager's ETL editors. It holds the protocol, groups and database name
 * shared with subclasses, builds the formula grid and the OK/Clear/Cancel footer, and toggles
 * formula display through a ribbon command. A subclass must set m_Protocol and m_DBname and then
 * call InitETL. InitETL lays out the grid, restores saved formulas or sets defaults, hands over to
 * InitSpecificETL, and switches the thread culture to the server's until the control unloads. OK
 * and Clear rewrite the protocol's formula list and then call the subclass's Save.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardSilverlightSharedStructures;
using TelriVio;
using BoardUtilities.Globalization;
using System.Globalization;
using System.Threading;

namespace EvvaRex.DB_Manager
{
	// Generic
	public abstract class AbstractETL : AbstractDBManagerControl
	{
        #region private member fields
        /// <summary>
        /// Filled in InitETL from the database's data dictionary. SetTypeAndNameOnGrid reads entity
        /// and cube names from it, so it cannot run earlier.
        /// </summary>
        protected DataDictionary m_DD;
        protected DataReadProtocol m_Protocol;
        protected List<DB_Group> m_Groups;
		private int m_CurrentRow;
		private FormulaEngineControl m_FormulaEngineGrid;
        /// <summary>
        /// Static and created lazily, so every ETL control shares one command instance.
        /// </summary>
        private static RibbonCommand m_ShowFormulasCommand;
        /// <summary>
        /// The thread culture captured in InitETL, put back when the control unloads.
        /// </summary>
        private CultureInfo m_DefaultCulture;

		#endregion

        #region protected abstract methods
        protected abstract FormulaEngineControl GetFormulaEngineGrid();
		protected abstract void InitSpecificETL(FormulaEngineControl formulaEngineGrid, int rows);
		protected abstract void Save();
        #endregion

        #region public methods


        /// <summary>
        /// OK responds to Enter and Cancel to Escape. Cancel has no click handler here.
        /// </summary>
        protected override void InitializeButtons()
        {
            _clearButton.Content = Localize.Me("Clear");
            _clearButton.Click += ClearClick;
            _okButton.Content = Localize.Me("OK");
            _okButton.Click += OKClick;
            _okButton.IsDefault = true;
            _cancelButton.Content = Localize.Me("Cancel");
            _cancelButton.IsCancel = true;
        }

        public override Button[] GetFooterButtons()
        {
            return new[] { _clearButton, _okButton, _cancelButton };
        }
        public override Button[] GetClosingButtons()
        {
            return new[] { _clearButton, _okButton, _cancelButton };
        }
        #endregion

        #region public ribbon stuff 
        public int CurrentRow
        {
            get { return m_CurrentRow; }
            set { m_CurrentRow = value; NotifyPropertyChanged("CurrentRow"); }
        }

        public bool ShowFormulas
        {
            // False until InitETL has assigned the grid. Setting it before then only raises the
            // notification.
            get { return m_FormulaEngineGrid != null && m_FormulaEngineGrid.ShowFormulas; }
            set 
            {
                if( m_FormulaEngineGrid != null ) m_FormulaEngineGrid.ShowFormulas = value; 
                NotifyPropertyChanged("ShowFormulas"); 
            }
        }

        public static RibbonCommand ShowFormulasCommand
        {
            get
            {
                if (m_ShowFormulasCommand == null)
                {
                    m_ShowFormulasCommand = new RibbonCommand("ShowFormulas", typeof(Ribbon), Localize.Me("Show formulas"));
                }
                return m_ShowFormulasCommand;
            }

        }


        private void InitializeCommandBindings()
        {
            // Clearing first keeps a repeated InitETL from adding a second binding for the same
            // command.
            CommandBindings.Clear();
            CommandBindings.Add(new CommandBinding(ShowFormulasCommand, ShowFormulasExecute, ShowFormulasCanExecute));
        }


        /// <summary>
        /// The command is always enabled. The checkable parameter is given the current ShowFormulas
        /// state so the ribbon toggle matches it.
        /// </summary>
        public void ShowFormulasCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
            if (parameter != null)
            {
                parameter.IsChecked = ShowFormulas;
                parameter.Handled = true; // Prevent Selectors parent (MainWindow) from also setting this, which would break the binding in this case
            }
        }

        public void ShowFormulasExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null) return;
            var cp = e.Parameter as ICheckableCommandParameter;
            if (cp == null) return; // We should always have the correct parameter, but let's be safe.
            // Flips the current state rather than reading the parameter's checked value.
            ShowFormulas = !ShowFormulas;
        }
        #endregion

        #region protected ETL stuff
        /// <summary>
        /// The grid reference and data dictionary are set before the grid is built and before
        /// InitSpecificETL, which writes field names from m_DD. The rows count should be two header
        /// rows plus one per field.
        /// </summary>
        protected void InitETL(FormulaEngineControl formulaEngineGrid, int rows)
        {
            InitializeCommandBindings();
            m_FormulaEngineGrid = formulaEngineGrid;
            m_DD = BoardContext.Current.GetDataDictionary(m_DBname);

            InitGrid(formulaEngineGrid, rows);

            if (m_Protocol.ETLFormulas.Count > 0)
            {
                foreach (ETLFormula f in m_Protocol.ETLFormulas)
                {
                    // Saved formulas carry 1-based row and column numbers, so Row 4, Col 4 is
                    // written to cell (3, 3). Only the row is checked against the grid size, so
                    // formulas for rows beyond it are dropped.
                    if (f.Row - 1 < rows)
                    {
                        formulaEngineGrid.SetCellValue("=" + f.Formula, f.Row - 1, f.Col - 1);
                    }
                }
            }
            else
            {
                // With no saved formulas, the validation condition cell (row 0, OUTPUT column)
                // defaults to 1, which means True in the legend written by InitGrid.
                formulaEngineGrid.SetCellValue("=1", 0, 3);
            }

          
                // Every field row that still has no OUTPUT value or formula gets a formula copying
                // its INPUT cell, in 1-based A1 form. For example, grid row 2 gets "=C3", column C
                // being INPUT.
                for (int i = 2; i < rows; i++)
                {
                    if (formulaEngineGrid.GetCellValue(i, 3) == null && !formulaEngineGrid.HasFormulaAt(i, 3))
                    {
                        formulaEngineGrid.SetCellValue("=C" + (i + 1), i, 3);
                    }

                }


                InitSpecificETL(formulaEngineGrid, rows);

                // backup culture for scripts run through ETL
                m_DefaultCulture = Thread.CurrentThread.CurrentCulture;
                var ci = Thread.CurrentThread.CurrentCulture;
                try
                {
                    // ServerCultureInfo is treated as a culture name. If it cannot be resolved,
                    // the current culture is kept.
                    ci = CultureInfo.GetCultureInfo(BoardContext.Current.ServerCultureInfo);
                }
                catch { }
                Thread.CurrentThread.CurrentCulture = ci;

                // restore culture after running ETL window is closed
                Unloaded += AbstractETL_Unloaded;

        }

        /// <summary>
        /// Unsubscribes so the culture is restored only once, to the value InitETL saved.
        /// </summary>
        void AbstractETL_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= AbstractETL_Unloaded;
            Thread.CurrentThread.CurrentCulture = m_DefaultCulture;
        }
        /// <summary>
        /// Resets the grid to rows × 7 columns: Type, Field, INPUT, OUTPUT and three more. Row 0
        /// holds the validation condition and its 1/0 legend, and row 1 holds the headers, all
        /// read-only.
        /// </summary>
        protected void InitGrid(FormulaEngineControl formulaEngineGrid, int rows)
        {
            formulaEngineGrid.ResetGrid(rows, 7);
            formulaEngineGrid.SetCellValue(Localize.Me("Type"), 1, 0);
            formulaEngineGrid.SetReadOnly(true, 1, 0);
            formulaEngineGrid.SetWidth(formulaEngineGrid.Grid.Fields[0], 40);
            formulaEngineGrid.SetCellValue(Localize.Me("Field"), 1, 1);
            formulaEngineGrid.SetReadOnly(true, 1, 1);
            formulaEngineGrid.SetCellValue(Localize.Me("INPUT"), 1, 2);
            formulaEngineGrid.SetReadOnly(true, 1, 2);
            formulaEngineGrid.SetWidth(formulaEngineGrid.Grid.Fields[2], 147);
            formulaEngineGrid.SetCellValue(Localize.Me("OUTPUT"), 1, 3);
            formulaEngineGrid.SetReadOnly(true, 1, 3);
            formulaEngineGrid.SetWidth(formulaEngineGrid.Grid.Fields[3], 147);
            formulaEngineGrid.SetWidth(formulaEngineGrid.Grid.Fields[4], 100);
            formulaEngineGrid.SetWidth(formulaEngineGrid.Grid.Fields[5], 100);
            formulaEngineGrid.SetWidth(formulaEngineGrid.Grid.Fields[6], 100);
            formulaEngineGrid.SetCellValue(Localize.Me("Validation Condition"), 0, 1);
            formulaEngineGrid.SetReadOnly(true, 0, 1);
            formulaEngineGrid.SetCellValue("1=" + Localize.Me("True") + ": 0=" + Localize.Me("False"), 0, 2);
            formulaEngineGrid.SetReadOnly(true, 0, 2);
        }

		#endregion

		#region protected methods

		protected string m_DBname = string.Empty;
		private readonly Button _clearButton = new Button();
		public Button _cancelButton = new Button();
		private readonly Button _okButton = new Button();
        #endregion

        #region ...GUI
        /// <summary>
        /// The footer buttons, Cancel included, are disabled along with the base GUI, so none of
        /// them can be used while a background read runs.
        /// </summary>
        protected override void DisableGUI()
        {
            base.DisableGUI();
            _cancelButton.IsEnabled = false;
            _clearButton.IsEnabled = false;
            _okButton.IsEnabled = false;
        }
        protected override void EnableGUI()
        {
            base.EnableGUI();
            _cancelButton.IsEnabled = true;
            _clearButton.IsEnabled = true;
            _okButton.IsEnabled = true;
        }
        #endregion

        #region ...handlers
        /// <summary>
        /// Drops every saved formula and saves. The grid itself is not cleared.
        /// </summary>
        private void ClearClick(object sender, RoutedEventArgs e)
		{
			m_Protocol.ETLFormulas.Clear();
			m_Protocol.HasETLFormulas = false;

			Save();
		}

		private void OKClick(object sender, RoutedEventArgs e)
		{
			// The protocol's list is replaced by the formulas now in the grid, and HasETLFormulas
			// records whether any remain.
			m_Protocol.ETLFormulas.Clear();
            m_Protocol.ETLFormulas.AddRange(GetFormulaEngineGrid().GetSheetFormulas());
			m_Protocol.HasETLFormulas = m_Protocol.ETLFormulas.Count > 0;
			
			Save();
		}
        #endregion

        /// <summary>
        /// Writes the localized type into column 0 and the field's name into column 1 of grid row
        /// i, locks both, and returns i + 1. A non-zero EntityIdx selects the entity's name.
        /// Otherwise the name comes from the cube whose Idx equals HyperCubeIdx, and the cell is
        /// left unchanged if no cube matches.
        /// </summary>
        protected int SetTypeAndNameOnGrid(FormulaEngineControl formulaEngineGrid, int i, DataReadField field)
        {
            formulaEngineGrid.SetCellValue(Localize.Me(field.Type.GetDescription()), i, 0);
            formulaEngineGrid.SetReadOnly(true, i, 0);
            if (field.EntityIdx != 0)
            { formulaEngineGrid.SetCellValue(m_DD.Entities[field.EntityIdx].Extended, i, 1); }
            else
            {
                foreach (Cube cube in m_DD.Cubes)
                {
                    if (cube.Idx == field.HyperCubeIdx)
                    { formulaEngineGrid.SetCellValue(cube.Extended, i, 1); }
                }
            }
            formulaEngineGrid.SetReadOnly(true, i++, 1);
            return i;
        }
   
    }
}
