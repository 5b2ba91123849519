/*
 * Edits a cloned working copy of a cube's version layout in a grid and hands the result to an
 * owner that saves or adds it. The control holds two cubes: the persistent one, which is the last
 * saved state, and a temp cube cloned from it that receives every edit. Whenever the data type,
 * root entities, big data mode or version list changes, CreateDataModel rebuilds the grid source:
 * rows are entities under the chosen roots, columns are version slots. Handlers on the grid source
 * and on the temp cube keep header enablement and the MXC counter entity consistent, and they are
 * detached while a rebuild runs. SaveCube runs its checks and then calls the owner's SaveCube or
 * AddCube; the owner's WindowsUpdated event reloads the persistent cube, and Reset re-clones it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using EvvaRex.DB_Manager.CubeVersionControl;
using LayoutAnalysis;
using Button = System.Windows.Controls.Button;
using RadioButton = System.Windows.Controls.RadioButton;

namespace EvvaRex.DB_Manager
{
    public partial class CubeVersionsConfigurationControl : AbstractDBManagerControl, IWeakEventListener
    {
        #region Private Fields

        /// <summary>
        /// Owner that supplies the data dictionary and current database and performs the actual
        /// save or add; its WindowsUpdated event is subscribed in the constructor.
        /// </summary>
        private readonly ICubeVersionsOwner _control;
        /// <summary>
        /// Last saved state of the cube; it changes only through the PersistentCube setter, which
        /// also re-clones the temp cube from it.
        /// </summary>
        private Cube _persistentCube;
        /// <summary>
        /// Working copy edited by the grid and the settings; SaveCube compares it with the
        /// persistent cube to decide whether a save is needed.
        /// </summary>
        private Cube _tempCube;
        private ReadOnlyCollection<Entity> _cubeRootEntities;
        /// <summary>
        /// Created on demand by the CubeVersionsConfigurationTable getter and replaced on every
        /// PopulateCubeVersionConfigurationTable, so event handlers must be re-attached after each
        /// rebuild.
        /// </summary>
        private CubeVersionsDataSource _cubeVersionsConfigurationTable;
        /// <summary>
        /// Set by the expand and collapse buttons; when true, rows that are not roots and are not
        /// used by the cube are left out of the grid.
        /// </summary>
        private bool _collapseEmptyRows;
        /// <summary>
        /// Passed unchanged to the owner's SaveCube or AddCube.
        /// </summary>
        private CubeVersionsCreationMode _cubeVersionsCreationMode;
        private Button _okButton;
        private Button _cancelButton;
        private Button _resetButton;
        #endregion

        #region Public Properties

        public Cube PersistentCube
        {
            get
            {
                return _persistentCube;
            }

            // The GUI stays disabled while the clone is made, because assigning TempCube re-hooks
            // events and reloads root entities, which rebuilds the whole grid.
            private set
            {
                _persistentCube = value;
                DisableGUI();
                TempCube = Cloner.Clone(_persistentCube);
                EnableGUI();
            }
        }

        public bool IsRubberCube
        {
            get
            {
                // Yields true when there is no temp cube or when TempCube.IsRubberCube is false.
                return TempCube == null || !TempCube.IsRubberCube;
            }
        }

        /// <summary>
        /// Default file extension for binary data types, used by LoadDimensions only when the cube
        /// has no BLOBExtension yet; any type not listed yields an empty string.
        /// </summary>
        private static String GetDefaultFromBinaryType(DataTypeEnum type)
        {
            switch (type)
            {
                case DataTypeEnum.EXCEL:
                    return ".xlsx";

                case DataTypeEnum.PDF:
                    return ".pdf";

                case DataTypeEnum.WORD:
                    return ".docx";

                case DataTypeEnum.POWERP:
                    return ".pptx";

                case DataTypeEnum.PICTURE:
                    return ".jpg";

                case DataTypeEnum.CUSTOM:
                    return ".cus";

                case DataTypeEnum.RTF:
                    return ".rtf";

                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Keys are zero-based column indices; CreateHeaders gives the header at key i the version
        /// number i + 1.
        /// </summary>
        public Dictionary<Int16, IColumnHeaderModel> VersionHeaderList
        {
            get
            {
                if (CubeVersionsConfigurationTable != null)
                {
                    return CubeVersionsConfigurationTable.ColumnDataSource;
                }
                return null;
            }
        }

        public short BigDataMode
        {
            get
            {
                return TempCube.BigDataMode;
            }

            // Besides storing the mode, CleanVersions trims or adjusts the versions to suit the
            // new mode and rebuilds the grid.
            set
            {
                TempCube.BigDataMode = value;
                NotifyPropertyChanged("BigDataMode");
                CleanVersions();
            }
        }

        public CubeSparsityLevel CubeSparsityLevel
        {
            get { return TempCube.SparsityLevel; }
            set { TempCube.SparsityLevel = value; }
        }

        public CubeVersioningLevel CubeVersioningLevel
        {
            get { return TempCube.VersioningLevel; }
            set { TempCube.VersioningLevel = value; }
        }

        /// <summary>
        /// Sparsity level choices apply only when big data mode is nonzero.
        /// </summary>
        public Boolean IsSparsitySelectionEnabled
        {
            get { return BigDataMode != 0; }
        }

        /// <summary>
        /// With big data mode on, the cube keeps only its first version: the loop runs Count - 1
        /// times, always removing the last entry, so 4 versions become 1 after three removals. That
        /// survivor gets no sparse dimensions and is marked InRAM. With big data mode off, every
        /// version is marked as not InRAM. Either way the grid is rebuilt.
        /// </summary>
        private void CleanVersions()
        {
            if (TempCube.BigDataMode != 0)
            {
                for (int i = TempCube.Version.Count; i > 1; i--)
                {
                    TempCube.Version.RemoveAt(TempCube.Version.Count - 1);
                }

                if (TempCube.Version.Count != 0)
                {
                    CubeVersion version = TempCube.Version.FirstOrDefault();
                    
                    if (version != null)
                    {
                        foreach (Dimension dim in version.Dimensions)
                        {
                            dim.IsSparse = false;
                        }
                        version.InRAM = true;
                    }
                }
            }
            else
            {
                foreach (CubeVersion v in TempCube.Version)
                {
                    v.InRAM = false;
                }
            }
            CreateDataModel(TempCube);
        }

        public string CurrentDatabase
        {
            get
            {
                return _control.CurrentDatabase;
            }
        }

        /// <summary>
        /// Data type the temp cube had when it was assigned; SaveCube compares the combo selection
        /// with it to warn that a type change clears the cube.
        /// </summary>
        private DataTypeEnum originalCubeType { set; get; }

        public Cube TempCube
        {
            get
            {
                return _tempCube;
            }

            // The old cube is unhooked first so its PropertyChanged events stop reaching this
            // control. The value must not be null, since its DataType is read at once. Reloading
            // the root entities ends in CreateDataModel through the CubeRootEntities setter.
            private set
            {
                UnHookTempCube();
                _tempCube = value;
                originalCubeType = _tempCube.DataType;
                HookTempCube();
                InitStructuralLeastAggregateEntities();
            }
        }

        public CubeVersionsCreationMode CubeVersionsCreationMode
        {
            get
            {
                return _cubeVersionsCreationMode;
            }

            set
            {
                _cubeVersionsCreationMode = value;
                NotifyPropertyChanged("CubeVersionsCreationMode");
            }
        }

        /// <summary>
        /// The creation mode choice applies only to cubes that may hold several versions and that
        /// currently have exactly one.
        /// </summary>
        public bool VersionsCreationModeIsEnabled
        {
            get
            {
                return TempCube != null && (!CubeMustHaveOneVersion(TempCube)) && (TempCube.Version.Count == 1);
            }
        }

        /// <summary>
        /// The creation mode panel is always shown; only its enabled state varies.
        /// </summary>
        public Visibility VersionsCreationModeVisibility
        {
            get
            {                                                
                return Visibility.Visible;
            }
        }

        public ReadOnlyCollection<Entity> CubeRootEntities
        {
            get
            {
                return _cubeRootEntities;
            }

            // Any new root selection changes the row set, so the grid is rebuilt straight away.
            private set
            {
                _cubeRootEntities = value;
                CreateDataModel(TempCube);
            }
        }

        /// <summary>
        /// An empty source is created when none exists, so bindings and VersionHeaderList have an
        /// object to read before the first real populate.
        /// </summary>
        public CubeVersionsDataSource CubeVersionsConfigurationTable
        {
            get
            {
                if (_cubeVersionsConfigurationTable == null)
                {
                    _cubeVersionsConfigurationTable = new CubeVersionsDataSource();
                }
                return _cubeVersionsConfigurationTable;
            }
        }

        public DataDictionary DataDictionary
        {
            get
            {
                return _control.DataDictionary;
            }
        }

        /// <summary>
        /// The sender's Tag carries the column's HeaderModel. The list is scanned from the end and
        /// only the first version whose number matches is removed, then the grid is rebuilt.
        /// Nothing happens if the user declines or the Tag is not a HeaderModel.
        /// </summary>
        private void DeleteVersionClick(Object sender, ExecuteRoutedEventArgs args)
        {
            if (BoardMessageBox.Show("Are you sure you want to delete this version (this operation cannot be undone)?", "Delete Version", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            var model = ((FrameworkElement)sender).Tag as HeaderModel;
            if (model != null)
            {
                for (int i = TempCube.Version.Count - 1; i >= 0; i--)
                {
                    if (TempCube.Version[i].VersionNumber == model.Version)
                    {
                        TempCube.Version.Remove(TempCube.Version[i]);
                        break;
                    }
                }
                CreateDataModel(TempCube);
            }
        }

        /// <summary>
        /// On an MXC cube, when the counter entity's row becomes Empty in column 0, the counter is
        /// reset to 0, so SaveCube will ask for a new one. The creation mode flag is re-evaluated
        /// after every row change because the version count may have changed.
        /// </summary>
        private void CubeVersionsConfigurationTable_DataSourceRowChanged(object sender, DataSourceRowChangeEventArgs e)
        {
            if (TempCube.DataType == DataTypeEnum.MXC &&
                CubeVersionsConfigurationTable.ColumnsCount > 0 &&
                CubeVersionsConfigurationTable.GetRowHeader(e.Row) != null &&
                CubeVersionsConfigurationTable.GetRowHeader(e.Row).Idx == TempCube.MXCEntityIdx &&
                (CellVersionTypeEnum)CubeVersionsConfigurationTable.GetData(e.Row, 0).Data == CellVersionTypeEnum.Empty)
            {
                TempCube.MXCEntityIdx = 0;
            }
            NotifyPropertyChanged("VersionsCreationModeIsEnabled");
        }

        /// <summary>
        /// Scans every row of the changed column. When the source is not HBMP, Sparsity cells are
        /// turned back to Normal. The column header is enabled if at least one cell in the column
        /// is non-empty.
        /// </summary>
        private void CubeVersionsConfigurationTable_DataSourceColumnChanged(object sender, DataSourceColumnChangeEventArgs e)
        {
            bool enabled = false;
            var columnIdx = (short) e.Column;
            for (int i = 0; i < CubeVersionsConfigurationTable.RowsCount; i++)
            {
                if (columnIdx >= 0)
                {
                    if ((!CubeVersionsConfigurationTable.IsHBMP()) &&
                        (CubeVersionsConfigurationTable.GetData(i, e.Column).Data == CellVersionTypeEnum.Sparsity))
                    {
                        CubeVersionsConfigurationTable.SetData(i, e.Column, new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.Normal));
                    }

                    if ((CellVersionTypeEnum)CubeVersionsConfigurationTable.GetData(i, e.Column).Data != CellVersionTypeEnum.Empty)
                    {
                        enabled = true;
                    }
                }
            }
            ((HeaderModel)VersionHeaderList[columnIdx]).IsEnabled = enabled;
            NotifyPropertyChanged("VersionsCreationModeIsEnabled");
        }

        /// <summary>
        /// Only DataType changes matter here. A type that allows just one version drops the BLOB
        /// extension, cuts the cube to one version and rebuilds. Any other type clears the MXC
        /// counter and rebuilds only while the grid has fewer than 255 columns, so a grid that
        /// already has the full column count is left as it is.
        /// </summary>
        private void _tempCube_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DataType"))
            {
                if (CubeMustHaveOneVersion(TempCube))
                {
                    TempCube.BLOBExtension = null;
                    TempCube.LimitVersionsTo1();
                    CreateDataModel(TempCube);
                }
                else
                {
                    TempCube.MXCEntityIdx = 0;
                    if (CubeVersionsConfigurationTable.ColumnsCount < 255)
                    {
                        CreateDataModel(TempCube);
                    }
                }
            }
        }

        /// <summary>
        /// The extension field applies only to binary cubes other than RTF.
        /// </summary>
        public Visibility BLOBExtensionVisibility
        {
            get
            {
                if ((TempCube == null) || (!TempCube.IsBinary()) || TempCube.DataType == DataTypeEnum.RTF)
                {
                    return Visibility.Hidden;    
                }

                return Visibility.Visible;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// PersistentCube is assigned before InitializeComponent, so the temp cube and grid source
        /// already exist when the XAML bindings first read them.
        /// </summary>
        public CubeVersionsConfigurationControl(Cube cube, ICubeVersionsOwner control)
        {
            _control = control;
            _control.WindowsUpdated += _control_SaveCompleted;

            PersistentCube = cube;
            InitializeComponent();
            DataContext = this;           
        }

        /// <summary>
        /// Rubber cubes are cut to one version, and the controls that could change their structure,
        /// type, source or reset state are disabled.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (TempCube.IsRubberCube)
            {
                TempCube.LimitVersionsTo1();

                _resetButton.IsEnabled = false;
                _DataTypeCombo.IsEnabled = false;
                _StructureButton.IsEnabled = false;
                _CopyButton.IsEnabled = false;
                _HiddenCheckbox.IsEnabled = false;
            }
        }


        /// <summary>
        /// After the owner updates its windows, the cube whose Extended description matches the
        /// temp cube's becomes the new persistent cube, which re-clones the temp cube. If several
        /// match, the last one wins; if none matches, the persistent cube is kept. The GUI is
        /// re-enabled either way.
        /// </summary>
        private void _control_SaveCompleted(object sender, EventArgs e)
        {
            foreach (Cube cube in _control.DataDictionary.Cubes)
            {
                if (cube != null && cube.Extended != null && cube.Extended.Equals(TempCube.Extended))
                {
                    PersistentCube = cube;
                }
            }
            EnableGUI();
        }

        #endregion

        #region Private Methods

        // helper methods for data source hooking
        private void UnHookDataTable()
        {
            // Detaches the grid source handlers; CreateDataModel calls this before replacing the
            // source so the old source stops raising into this control.
            if (CubeVersionsConfigurationTable != null)
            {
                CubeVersionsConfigurationTable.DataSourceRowChanged -= 
                    this.CubeVersionsConfigurationTable_DataSourceRowChanged;
                CubeVersionsConfigurationTable.DataSourceColumnChanged -= 
                    CubeVersionsConfigurationTable_DataSourceColumnChanged;
            }
        }

        /// <summary>
        /// Attaches the handlers to whichever source is current; CreateDataModel calls it only
        /// after the rebuild, so filling the new source does not fire them.
        /// </summary>
        private void HookDataTable()
        {
            if (CubeVersionsConfigurationTable != null)
            {
                CubeVersionsConfigurationTable.DataSourceColumnChanged += 
                    CubeVersionsConfigurationTable_DataSourceColumnChanged;
                CubeVersionsConfigurationTable.DataSourceRowChanged += 
                    this.CubeVersionsConfigurationTable_DataSourceRowChanged;
            }
        }

        // helper methods for cube hooking
        private void HookTempCube()
        {
            // Watches the temp cube for DataType changes; paired with UnHookTempCube in the
            // TempCube setter.
            if (TempCube != null)
            {
                TempCube.PropertyChanged +=
                    _tempCube_PropertyChanged;
            }
        }

        private void UnHookTempCube()
        {
            if (TempCube != null)
            {
                TempCube.PropertyChanged -=
                    _tempCube_PropertyChanged;
            }
        }

        /// <summary>
        /// Detaches both the temp cube and the grid source handlers in one call.
        /// </summary>
        private void UnHookFields()
        {
            this.UnHookTempCube();
            this.UnHookDataTable();
        }

        /// <summary>
        /// Shows a wait cursor while rebuilding. A cube other than TempCube is first made the temp
        /// cube, and that setter itself ends in a nested CreateDataModel. The order is: rebuild the
        /// source and headers, then enforce the one-version limit and default extension, then drop
        /// dimensions that no longer have a row, then notify bindings, then re-attach handlers.
        /// </summary>
        private void CreateDataModel(Cube cube)
        {
            MouseManager.SetWait();

            if (TempCube != cube)
            {
                TempCube = cube;
            }

            this.UnHookDataTable();

            this.PopulateCubeVersionConfigurationTable();

            LoadDimensions(cube);

            CleanStructure(cube);

            NotifyPropertyChanged("CubeVersionsConfigurationTable");
            NotifyPropertyChanged("VersionHeaderList");
            NotifyPropertyChanged("BLOBExtensionVisibility");
            NotifyPropertyChanged("VersionsCreationModeIsEnabled");

            this.HookDataTable();
            MouseManager.SetToNull();
        }


        /// <summary>
        /// Removes from each version every dimension whose entity has no row in the grid. The inner
        /// loop runs backwards so a removal does not shift dimensions that have not been checked
        /// yet. Nothing is done if no grid source exists.
        /// </summary>
        private void CleanStructure(Cube cube)
        {
            if (_cubeVersionsConfigurationTable == null)
            {
                return;
            }

            bool found;

            foreach (CubeVersion v in cube.Version)
            {
                for (int i = v.Dimensions.Count - 1; i >= 0; i--)
                {
                    found = false;
                    for (int j = 0; j < _cubeVersionsConfigurationTable.RowsCount; j++)
                    {
                        if (v.Dimensions[i].EntityIdx == _cubeVersionsConfigurationTable.GetRowHeader(j).Idx)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        v.Dimensions.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the one-version rule and fills in a default BLOB extension for binary, non-RTF
        /// cubes that have none.
        /// </summary>
        private static void LoadDimensions(Cube cube)
        {
            if (CubeMustHaveOneVersion(cube))
            {
                cube.LimitVersionsTo1();
            }
            if (cube.IsBinary() && cube.DataType != DataTypeEnum.RTF && string.IsNullOrEmpty(cube.BLOBExtension))
            {
                cube.BLOBExtension = GetDefaultFromBinaryType(cube.DataType);
            }
        }

        /// <summary>
        /// MXC, text, date, binary and rubber cubes are limited to a single version; the grid is
        /// then built with one column.
        /// </summary>
        private static bool CubeMustHaveOneVersion(Cube cube)
        {
            return cube.IsMXC() || cube.IsText() || cube.IsDate() || cube.IsBinary() || cube.IsRubberCube;
        }

        /// <summary>
        /// Asks the data dictionary for the cube's root entities; the CubeRootEntities setter then
        /// rebuilds the grid.
        /// </summary>
        private void InitStructuralLeastAggregateEntities()
        {
            CubeRootEntities = DataDictionary.GetCubeRoots(TempCube);
        }

        /// <summary>
        /// Column i maps to version i + 1, so column 0 shows version 1. For an existing version the
        /// header is enabled, flagged by whether it has a nonzero ProtocolIdx, and given the result
        /// of the version analysis. A slot with no version gets a disabled header with no protocol.
        /// </summary>
        private void CreateHeaders()
        {
            VersionHeaderList.Clear();
            for (short i = 0; i < CubeVersionsConfigurationTable.ColumnsCount; i++)
            {
                if (TempCube.Version.Contains((short) (i + 1)) && TempCube.Version[(short) (i + 1)] != null)
                {
                    VersionHeaderList.Add(i,
                        new HeaderModel((short) (i + 1),
                            TempCube.Version[(short) (i + 1)].ProtocolIdx != 0,
                            true,
                            this));

                    ((HeaderModel) VersionHeaderList[i]).VersionBitCheck =
                        CubeAnalysis.CubeVersionAnalysis(true, 
                                                         BoardContext.Current.GetDataDictionary(CurrentDatabase),
                                                         TempCube.Version[(short)(i + 1)]);
                }
                else
                {
                    VersionHeaderList.Add(i, new HeaderModel((short) (i + 1), false, false, this));
                }
            }
        }

        /// <summary>
        /// Rows are the entities under the current roots; in collapsed mode only roots and entities
        /// the cube already uses are kept. The source gets 1 column for single-version cubes and
        /// 255 otherwise, and the headers are rebuilt to match.
        /// </summary>
        private void PopulateCubeVersionConfigurationTable()
        {
            var entities = new List<Entity>(DataDictionary.GetCubeEntities(CubeRootEntities));

            if (_collapseEmptyRows)
            {
                var entityIdxs = TempCube.GetCubeEntityIdxs();
                entities.RemoveAll(x => !x.IsRoot && !entityIdxs.Contains(x.Idx));
            }

            ObservableCollection<Entity> entries = new ObservableCollection<Entity>(entities);
            if (CubeMustHaveOneVersion(TempCube))
            {
                _cubeVersionsConfigurationTable = new CubeVersionsDataSource(entries, TempCube, 1);
            }
            else
            {
                _cubeVersionsConfigurationTable = new CubeVersionsDataSource(entries, TempCube, 255);
            }
            CreateHeaders();
        }

        /// <summary>
        /// Exposes the description check as a delegate so a binding can validate the description
        /// text.
        /// </summary>
        public CustomDelegate ValidateDescriptionExistence_Delegate
        {
            get
            {
                return ValidateCubeDescription;
            }
        }

        private ValidationResult ValidateCubeDescription(Object value)
        {
            return CubeDescriptionChecker.ValidateCubeDescription(value, TempCube, _control.CurrentDatabase);
        }

        public Button CancelButton
        {
            get { return _cancelButton; }
        }

        public Button OkButton
        {
            get { return _okButton; }
        }

        /// <summary>
        /// Footer order is reset, OK, cancel; only OK and cancel close the dialog.
        /// </summary>
        public override Button[] GetFooterButtons()
        {
            return new[] { _resetButton, _okButton, _cancelButton };
        }

        public override Button[] GetClosingButtons()
        {
            return new[] { _okButton, _cancelButton };
        }

        /// <summary>
        /// OK saves through its click handler, cancel relies on IsCancel, and reset re-clones the
        /// persistent cube.
        /// </summary>
        protected override void InitializeButtons()
        {
            _okButton = new Button();
            _okButton.Content = Localize.Me("OK");
            _okButton.MinWidth = 60;
            _okButton.IsDefault = true;
            _okButton.Click += _okButton_Click;

            _cancelButton = new Button();
            _cancelButton.MinWidth = 60;
            _cancelButton.IsCancel = true;
            _cancelButton.Content = Localize.Me("Cancel");

            _resetButton = new Button();
            _resetButton.Content = Localize.Me("Reset");
            _resetButton.MinWidth = 60;
            _resetButton.Click += _resetButton_Click;
        }

        /// <summary>
        /// Every check runs even after an earlier one fails, so several messages can appear for one
        /// save. The type change warning only applies to an existing cube (Idx &gt; 0) that has a
        /// non-empty version and a changed type. Outside big-bang mode with a nonzero define
        /// property, type values above 7 and DATE are refused. The description and version count
        /// checks run only if nothing has failed yet.
        /// </summary>
        public Boolean SaveCube(OperationCallback onAfterUpdate)
        {
            DisableGUI();
            var saveVersion = true;
            if (CubeMustHaveOneVersion(TempCube))
            {
                TempCube.LimitVersionsTo1();
            }

            var anyNonEmpty = TempCube.Version.FirstOrDefault(v => !v.IsEmpty);

            if (anyNonEmpty != null && _DataTypeCombo.SelectedValue != this.originalCubeType && TempCube.Idx > 0 &&
                (BoardMessageBox.Show("If you change the data type, the cube will be cleared. Are you sure you want this?",
                    "Board", MessageBoxButton.YesNoCancel, true) != MessageBoxResult.Yes))
            {
                saveVersion = false;
            }

            if (!BoardContext.Current.IsBigBeng && (short)_CubeDefineProp.SelectedValue != 0)
            {
                if ((int)_DataTypeCombo.SelectedValue > 7 || _DataTypeCombo.SelectedValue == DataTypeEnum.DATE)
                {
                    BoardMessageBox.Show("Data type not supported", "Board");
                    saveVersion = false;
                }
            }

            var validationResult = ValidateCubeDescription(txtExtended.Text);
            if (!validationResult.IsValid)
            {
                BoardMessageBox.Show(validationResult.ErrorContent as string, "Setup Error",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                saveVersion = false;
            }

            if (saveVersion)
            {
                if (!CubeDescriptionChecker.CheckCubeDescription(TempCube, _control.CurrentDatabase) || !CheckVersionsCount())
                {
                    saveVersion = false;
                }
            }

            // A copy of the list is iterated because SaveVersionToCube removes empty versions from
            // TempCube.Version. A header index of VersionNumber - 1 matches the column mapping in
            // CreateHeaders.
            foreach (CubeVersion v in TempCube.Version.ToList())
            {
                if (((HeaderModel)VersionHeaderList[(Int16) (v.VersionNumber - 1)]).IsRDB && v.ProtocolIdx == 0)
                {
                    BoardMessageBox.Show("You have to configure a ROLAP Protocol before saving.",
                        "Setup Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    saveVersion = false;
                    break;
                }

                if (TempCube.IsMXC())
                {
                    foreach (Dimension d in v.Dimensions)
                    {
                        if (d.IsSparse)
                        {
                            BoardMessageBox.Show("A MXC Cube cannot have sparse entities.",
                                "Setup Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            saveVersion = false;
                            break;
                        }
                    }
                    if (!saveVersion)
                    {
                        break;
                    }
                }

                if (!SaveVersionToCube(v))
                {
                    saveVersion = false;
                    break;
                }
            }

            // An MXC cube needs a counter entity, chosen by clicking a row in
            // ChangeMXC_MouseLeftButtondDown.
            if (TempCube.IsMXC() && TempCube.MXCEntityIdx == 0)
            {
                BoardMessageBox.Show("On a MXC Cube you have to specify an entity as counter.",
                    "Setup Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                saveVersion = false;
            }

            // An existing cube is sent to the owner only if it differs from the persistent cube;
            // an unchanged one just runs the callback. A new cube (Idx 0 or less) is always added.
            if (saveVersion)
            {
                if (TempCube.Idx > 0)
                {
                    if (!Utils.CompareObjects(PersistentCube, TempCube))
                        _control.SaveCube(TempCube, _cubeVersionsCreationMode,  onAfterUpdate);
                    else
                        if (onAfterUpdate != null)
                            onAfterUpdate();
                }
                else
                {
                    _control.AddCube(TempCube, _cubeVersionsCreationMode,  onAfterUpdate);
                }
            }
            EnableGUI();

            return saveVersion;
        }

        /// <summary>
        /// A failed save marks the click as handled, so later handlers of this routed event that
        /// skip handled events do not act on it.
        /// </summary>
        private void _okButton_Click(object sender, RoutedEventArgs e)
        {
            if (!SaveCube(null))
            {
                e.Handled = true;
            }
        }

        private void _resetButton_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }


        /// <summary>
        /// Re-clones the last saved cube and rebuilds the grid; the TempCube setter already
        /// rebuilds once through the root entities, and CreateDataModel rebuilds again.
        /// </summary>
        private void Reset()
        {
            TempCube = Cloner.Clone(PersistentCube);
            CreateDataModel(TempCube);
            EnableGUI();
        }

        /// <summary>
        /// A version with dimensions must pass the sparsity, dimension limit and duplicate checks.
        /// Because &amp;&amp; short-circuits, only the first failing check shows its message. A
        /// version with no dimensions is removed from the temp cube and counts as a success.
        /// </summary>
        private bool SaveVersionToCube(CubeVersion version)
        {
            if (version.Dimensions.Count > 0)
            {
                if (!(CheckSparse(version) && CheckMaxDimensionsNumber(version) && CheckVersionExistence(version)))
                {
                    return false;
                }
            }
            else
            {
                if (TempCube.Version.Contains(version.VersionNumber))
                {
                    TempCube.Version.Remove(version.VersionNumber);
                }
            }
            return true;
        }

        /// <summary>
        /// Only lower-numbered versions are compared, so the message names the later copy: if
        /// version 3 equals version 1, it reads "Version 3 duplicates version 1".
        /// </summary>
        private bool CheckVersionExistence(CubeVersion version)
        {
            foreach (CubeVersion v in TempCube.Version)
            {
                if (v.VersionNumber < version.VersionNumber && v.Equals(version))
                {
                    BoardMessageBox.Show(
                        string.Format(Localize.Me("Version {0} duplicates version {1}."),
                            version.VersionNumber, v.VersionNumber), Localize.Me("Setup Error"), MessageBoxButton.OK,
                        MessageBoxImage.Exclamation, false);
                    return false;
                }                
            }
            return true;
        }

        /// <summary>
        /// Applies only when big data mode is off. The first loop finds the first sparse dimension;
        /// a sparse dimension after it makes the layout valid. So no sparse dimensions passes,
        /// exactly one fails, and two or more pass: [N, S, N] fails at i = 1, while [S, N, S]
        /// passes.
        /// </summary>
        private bool CheckSparse(CubeVersion version)
        {
            if (TempCube.BigDataMode == 0)
            {
                var sparseOk = true;
                int i = 0;
                for (; i < version.Dimensions.Count; i++)
                {
                    if (version.Dimensions[i].IsSparse)
                    {
                        sparseOk = false;
                        break;
                    }
                }

                if (!sparseOk)
                {
                    for (int j = i + 1; j < version.Dimensions.Count; j++)
                    {
                        if (version.Dimensions[j].IsSparse)
                        {
                            sparseOk = true;
                            break;
                        }
                    }
                }

                if (!sparseOk)
                {
                    BoardMessageBox.Show(
                        string.Format(Localize.Me("Invalid sparsity in version {0}."), version.VersionNumber),
                        Localize.Me("Setup Error"), MessageBoxButton.OK, MessageBoxImage.Exclamation, false);
                }
                return sparseOk;
            }
            return true;
        }

        /// <summary>
        /// Up to 32 dimensions are allowed; 33 or more are refused with a message.
        /// </summary>
        private bool CheckMaxDimensionsNumber(CubeVersion version)
        {
            if (version.Dimensions.Count > 32)
            {
                BoardMessageBox.Show(
                    string.Format(Localize.Me("Version {0} has too many dimensions (maximum allowed: 32)."),
                        version.VersionNumber), Localize.Me("Setup Error"), MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Catches a cube left with no versions, for example after SaveVersionToCube removed all
        /// the empty ones.
        /// </summary>
        bool CheckVersionsCount()
        {
            if (TempCube.Version.Count <= 0)
            {
                BoardMessageBox.Show("You must configure at least one version.", "Setup Error", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The window is registered with the weak dialog-closed manager, so its close is handled in
        /// ReceiveWeakEvent.
        /// </summary>
        private void OpenCubeStructureSelectionControl_Click(object sender, RoutedEventArgs e)
        {
            var control = new CubeStructureSelectionControl(CubeRootEntities, DataDictionary);
            var w = new BoardModalWindow(control, control.GetClosingButtons())
                    {
                        Title = Localize.Me("Structure Base Entities")
                    };

            DialogClosedEventManager.AddListener(w, this);
            w.ShowDialog();
        }

        /// <summary>
        /// Both dialogs opened here report through this method. Structure selection content goes to
        /// its own handler, and any other content is treated as the copy-from-cube dialog. Only
        /// dialog-closed events are claimed as handled.
        /// </summary>
        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(DialogClosedEventManager))
            {
                if (((BoardModalWindow)sender).DialogContent is CubeStructureSelectionControl)
                {
                    CubeStructureSelectionControl_WindowClosed(sender, (DialogCloseEventArgs)e);
                }
                else
                {
                    CopyFromCubeControl_WindowClosed(sender, (DialogCloseEventArgs)e);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs only for the OK button. Setting the roots rebuilds the grid, and CleanVersions then
        /// reapplies the big data mode rules and rebuilds again.
        /// </summary>
        private void CubeStructureSelectionControl_WindowClosed(object sender, DialogCloseEventArgs args)
        {
            if (args.ClickedClosingButton == ((CubeStructureSelectionControl)args.DialogContent).OkButton)
            {
                CubeRootEntities = ((CubeStructureSelectionControl)args.DialogContent).ReturnList;
                CleanVersions();
            }
        }

        private void OpenCopyFromCubeControl_Click(object sender, RoutedEventArgs e)
        {
            CopyFromCubeSelectionControl control = new CopyFromCubeSelectionControl(TempCube, DataDictionary);
            BoardModalWindow w = new BoardModalWindow(control, control.GetClosingButtons());
            w.Title = Localize.Me("Copy From Cube");

            DialogClosedEventManager.AddListener(w, this);
            w.ShowDialog();
        }

        /// <summary>
        /// The chosen cube is cloned and given the temp cube's Idx, Name and Extended, so saving
        /// updates this cube instead of the source. A source without big data mode gets the default
        /// sparsity and versioning levels. The BigDataMode setter still acts on the current temp
        /// cube; the copy becomes the temp cube only in CreateDataModel, and the final
        /// CleanVersions then applies the mode rules to it.
        /// </summary>
        private void CopyFromCubeControl_WindowClosed(object sender, DialogCloseEventArgs args)
        {
            if (args.ClickedClosingButton == ((CopyFromCubeSelectionControl)args.DialogContent).OkButton)
            {
                var copyFromCube = ((CopyFromCubeSelectionControl)args.DialogContent).SelectedCube;
                if (copyFromCube != null)
                {
                    MouseManager.SetWait();
                    copyFromCube = Cloner.Clone(copyFromCube);
                    copyFromCube.Idx = TempCube.Idx;
                    copyFromCube.Name = TempCube.Name;
                    copyFromCube.Extended = TempCube.Extended;
                    if (copyFromCube.BigDataMode == 0)
                    {
                        SetDefaultValuesForSparsityAndVersionLevel(copyFromCube);
                    }

                    BigDataMode = copyFromCube.BigDataMode;

                    if (TempCube.BigDataMode > 0 && copyFromCube.Version != null && copyFromCube.Version.Count != 0)
                    {
                        copyFromCube.Version.First().InRAM = true;
                    }
                    EraseRolapVersions(copyFromCube);
                    CreateDataModel(copyFromCube);
                    NotifyPropertyChanged("TempCube");
                    MouseManager.SetToNull();
                    CleanVersions();
                }
            }
        }

        /// <summary>
        /// Defaults are sparsity by entity and tuple, and versioning by data version and tuple.
        /// </summary>
        private void SetDefaultValuesForSparsityAndVersionLevel(Cube cube)
        {
            cube.SparsityLevel = CubeSparsityLevel.ByEntityAndTuple;
            cube.VersioningLevel = CubeVersioningLevel.ByDataVersionAndTuple;
        }

        /// <summary>
        /// Clears every version's ROLAP protocol so a copied cube keeps no protocol link; a null
        /// cube is ignored.
        /// </summary>
        public static void EraseRolapVersions(Cube copyFromCube)
        {
            if (copyFromCube == null)
            {
                return;
            }
            foreach (CubeVersion version in copyFromCube.Version)
            {
                version.ProtocolIdx = 0;
            }
        }

        /// <summary>
        /// On an MXC cube, clicking a row whose item 1 is a non-empty version cell makes the row
        /// header's entity the counter. Temporal and time entities are never chosen, and clicks
        /// outside a DataRowView are ignored.
        /// </summary>
        private void ChangeMXC_MouseLeftButtondDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement && ((FrameworkElement)sender).DataContext is DataRowView)
            {
                var cell = (DataRowView) ((FrameworkElement) sender).DataContext;
                if (TempCube.IsMXC())
                {
                    var version = cell[1] as VirtualizedCell<Entity, DataModel<CellVersionTypeEnum>>;
                    if (version != null && version.Data.Data != CellVersionTypeEnum.Empty)
                    {
                        var header = cell[0] as VirtualizedRowHeader<Entity, DataModel<CellVersionTypeEnum>>;
                        if (header != null)
                        {
                            var e1 = header.Data;
                            if (e1 != null && !e1.IsTemporal && !e1.IsTime)
                            {
                                TempCube.MXCEntityIdx = e1.Idx;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Along with the base behaviour, the control itself is enabled so its child inputs accept
        /// input again.
        /// </summary>
        protected override void EnableGUI()
        {
            base.EnableGUI();
            IsEnabled = true;
        }

        /// <summary>
        /// Disables the whole control during long rebuilds so no edit lands while the grid source
        /// is being replaced.
        /// </summary>
        protected override void DisableGUI()
        {
            base.DisableGUI();
            IsEnabled = false;
        }

        /// <summary>
        /// Shows all entities under the roots again, not only those the cube uses.
        /// </summary>
        void ButtonExpand_Click(object sender, RoutedEventArgs e)
        {
            _collapseEmptyRows = false;
            DisableGUI();
            CreateDataModel(TempCube);
            EnableGUI();
        }

        /// <summary>
        /// Collapsed mode keeps roots and entities already used by the cube; the filter runs in
        /// PopulateCubeVersionConfigurationTable.
        /// </summary>
        void ButtonCollapse_Click(object sender, RoutedEventArgs e)
        {
            _collapseEmptyRows = true;
            DisableGUI();
            CreateDataModel(TempCube);
            EnableGUI();
        }

        /// <summary>
        /// Rebuilds the grid from the current temp cube with the GUI disabled.
        /// </summary>
        public void Refresh()
        {
            DisableGUI();
            CreateDataModel(TempCube);
            EnableGUI();
        }

        /// <summary>
        /// A different define property can change BigDataMode, so bindings re-read whether sparsity
        /// choices apply.
        /// </summary>
        void _CubeDefineProp_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NotifyPropertyChanged("IsSparsitySelectionEnabled");
        }

        /// <summary>
        /// Each radio button's DataContext holds the enum value it stands for.
        /// </summary>
        private void rbCubeSparsityLevel_OnChecked(object sender, RoutedEventArgs e)
        {
            CubeSparsityLevel = (CubeSparsityLevel)((RadioButton)sender).DataContext;
        }

        private void rbCubeSparsityVersion_OnChecked(object sender, RoutedEventArgs e)
        {
            CubeVersioningLevel = (CubeVersioningLevel)((RadioButton)sender).DataContext;
        }
        #endregion
    }
}
