/*
 * Holds the editing state for one entity's dynamic user selection and writes it back into a
 * DynamicUserSelection on request. The constructor finds at most one existing dynamic selection
 * for the entity, takes it as NewUserSelection and copies its fields into the checkbox properties
 * through FillViewModel. The bindable properties keep their rules in their setters: some options
 * exclude each other, some clear related values, and computed Enabled or opacity properties get
 * change notices whenever their inputs change. IsConfigurationValid checks the result against
 * whether the entity is temporal. GetUserSelection runs FillModel to push the state back into
 * NewUserSelection and returns it. The data dictionary, the entity and the cube list are each
 * loaded lazily and then cached.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using BoardSharedStructures;
using LayoutAnalysis;
using BoardBaseClasses;
using BoardUtilities;
using GalaSoft.MvvmLight.Command;

namespace BoardSelectionConfigurator
{
    public class DynamicSelectionViewModel : ViewModelBase
    {
        #region Private Fields

        private string DatabaseName { get; set; }
        public int EntityIdx { get; set; }

        /// <summary>
        /// Stays null until the first read of CubesList, which then caches the result.
        /// </summary>
        private List<Cube> _cubeList = null;
        private Cube _selectedBasedOnCube;
        private bool _isCurrentDateEnabled;
        private bool _isBasedOnCubeChecked;
        private bool _isBasedOnCubeEnabled;
        private bool _isPeriodsNotZeroChecked;
        private bool _isPeriodEnabled;
        private bool _isPreviousPeriodChecked;
        private bool _isPreviousPeriodEnabled;
        private bool _isYearToDateChecked;
        private bool _isYearToDateEnabled;
        private bool _isOffsetChecked;
        private bool _isOffsetEnabled;
        private int _offsetValue;
        private DataDictionary _dd;
        private Entity _currentEntity;

        private DynamicUserSelection _newUserSelection;
        /// <summary>
        /// The constructor leaves these defaults true, so a new selection starts as current date,
        /// latest period and period.
        /// </summary>
        private bool _isCurrentDateChecked = true;
        private bool _isLatestPeriodChecked = true;
        private bool _isPeriodChecked = true;

        #endregion

        #region Properties

        public RelayCommand OkButtonCommand { get; private set; }

        #region Enable disable and double view

        public List<Cube> CubesList
        {
            get
            {
                if (_cubeList == null)
                {
                    // The layout passed in has only this entity on its rows, so the list holds the
                    // cubes that GetLayoutCubes returns for that entity. The list is built once,
                    // and a later change to EntityIdx does not rebuild it.
                    _cubeList = LayoutAnalysis.LayoutAnalysis.GetLayoutCubes(CurrentDataDictionary, new CoreLayout() { ByRowIdx = new List<int> { EntityIdx } });
                }
                return _cubeList;
            }
        }

        public Cube SelectedBasedOnCube
        {
            get
            {
                return _selectedBasedOnCube;
            }
            set
            {
                _selectedBasedOnCube = value;
                // The two Enabled properties are raised as well because their getters test
                // SelectedBasedOnCube for null.
                RaisePropertyChanged("SelectedBasedOnCube");
                RaisePropertyChanged("IsLatestPeriodEnabled");
                RaisePropertyChanged("IsPeriodsNotZeroEnabled");
            }
        }

        public double DisabledOpacity
        {
            get
            {
                // Gives 0.25 when dynamic selection is off, or when current date is unchecked and
                // periods-not-zero is checked, and 1 otherwise. For example, with a selection
                // present, current date false and periods-not-zero true, the result is 0.25.
                return (!IsDynamicSelectionChecked || (!IsCurrentDateChecked && IsPeriodsNotZeroChecked) ? 0.25 : 1);
            }
        }

        public bool IsConfigurationValid
        {
            get
            {
                // The entity lookup runs first, so the data dictionary is loaded even when dynamic
                // selection is off.
                bool isTemporal = CurrentDataDictionary.Entities[EntityIdx].IsTemporal;
                if (!IsDynamicSelectionChecked)
                {
                    return true;
                }
                // A temporal entity is valid with current date plus period or year-to-date, or
                // with based-on-cube plus a selected cube plus latest period or periods-not-zero.
                // A non-temporal entity needs only a selected cube.
                if (isTemporal)
                {
                    // Current Date
                    if (IsCurrentDateChecked) // Current date is first selected option, no need to check if based on cube list is checked
                    {
                        if (IsPeriodChecked || IsYearToDateChecked)
                        {
                            return true;
                        }
                    }
                    // Based On
                    if (IsBasedOnCubeChecked && SelectedBasedOnCube != null) // Based on list is second selected option and it must have a cube selected
                    {
                        if (IsLatestPeriodChecked || IsPeriodsNotZeroChecked)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    if (SelectedBasedOnCube != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        #endregion

        #region Bindings
        public bool IsDynamicSelectionChecked
        {
            get
            {
                // The checkbox has no backing field and is true exactly when a selection object
                // exists.
                return (NewUserSelection != null);
            }
            set
            {
                // Checking the box again while a selection already exists keeps that selection and
                // its fields. Unchecking drops both the selection and the chosen cube.
                if (value && NewUserSelection == null) // If the checkbox dynamic selection is checked but a user selection does not exist, create a new one
                {
                    CreateNewUserSelection();
                }
                else if (!value) // If the checkbox is not checked, user selection must be null
                {
                    NewUserSelection = null;
                    SelectedBasedOnCube = null;
                }
                // The Enabled flags follow the requested value even when no selection was created
                // or cleared.
                EnableDisableElements(value);
                RaisePropertyChanged("IsDynamicSelectionChecked");
                RaisePropertyChanged("DisabledOpacity");
            }
        }

        public bool IsCurrentDateChecked
        {
            get
            {
                return _isCurrentDateChecked;
            }
            set
            {
                _isCurrentDateChecked = value;
                // Current date and based-on-cube are alternatives, so choosing current date clears
                // the cube. This also updates the cube-dependent Enabled properties through the
                // cube setter.
                if (value) // If options is check, unset cube selection
                {
                    SelectedBasedOnCube = null;
                    RaisePropertyChanged("SelectedBasedOnCube");
                }
                RaisePropertyChanged("IsCurrentDateChecked");
                RaisePropertyChanged("DisabledOpacity");
            }
        }
        public bool IsCurrentDateEnabled
        {
            get
            {
                return _isCurrentDateEnabled;
            }
            set
            {
                _isCurrentDateEnabled = value;
                RaisePropertyChanged("IsCurrentDateEnabled");
            }
        }

        public bool IsBasedOnCubeChecked
        {
            get
            {
                return _isBasedOnCubeChecked;
            }
            set
            {
                _isBasedOnCubeChecked = value;
                RaisePropertyChanged("IsBasedOnCubeChecked");
                // Every property raised here reads IsBasedOnCubeChecked in its getter.
                RaisePropertyChanged("IsCubeListComboBoxEnabled");
                RaisePropertyChanged("IsLatestPeriodEnabled");
                RaisePropertyChanged("IsPeriodsNotZeroEnabled");
                RaisePropertyChanged("IsYearToDateEnabled");
                RaisePropertyChanged("IsPeriodEnabled");
            }
        }
        public bool IsBasedOnCubeEnabled
        {
            get
            {
                return _isBasedOnCubeEnabled;
            }
            set
            {
                _isBasedOnCubeEnabled = value;
                RaisePropertyChanged("IsBasedOnCubeEnabled");
                RaisePropertyChanged("IsCubeListComboBoxEnabled");
                RaisePropertyChanged("IsLatestPeriodEnabled");
                RaisePropertyChanged("IsPeriodsNotZeroEnabled");
            }
        }
        public bool IsCubeListComboBoxEnabled
        {
            get
            {
                return (IsBasedOnCubeChecked && IsBasedOnCubeEnabled);
            }
        }

        public bool IsLatestPeriodChecked
        {
            get
            {
                return _isLatestPeriodChecked;
            }
            set
            {
                _isLatestPeriodChecked = value;
                RaisePropertyChanged("IsLatestPeriodChecked");
                RaisePropertyChanged("DisabledOpacity");
            }
        }
        public bool IsLatestPeriodEnabled
        {
            get
            {
                // The same rule as IsPeriodsNotZeroEnabled: both need the cube mode checked and
                // enabled, and a cube chosen.
                return (IsBasedOnCubeChecked && IsBasedOnCubeEnabled && SelectedBasedOnCube != null);
            }
        }

        public bool IsPeriodsNotZeroChecked
        {
            get
            {
                return _isPeriodsNotZeroChecked;
            }
            set
            {
                _isPeriodsNotZeroChecked = value;
                RaisePropertyChanged("IsPeriodsNotZeroChecked");
                // Period and year-to-date are raised because, in based-on-cube mode, checking
                // periods-not-zero disables them.
                RaisePropertyChanged("IsPeriodEnabled");
                RaisePropertyChanged("IsYearToDateEnabled");
                RaisePropertyChanged("DisabledOpacity");
            }
        }
        public bool IsPeriodsNotZeroEnabled
        {
            get
            {
                return (IsBasedOnCubeChecked && IsBasedOnCubeEnabled && SelectedBasedOnCube != null);
            }
        }

        public bool IsPeriodChecked
        {
            get
            {
                return _isPeriodChecked;
            }
            set
            {
                _isPeriodChecked = value;
                RaisePropertyChanged("IsPeriodChecked");
            }
        }
        public bool IsPeriodEnabled
        {
            get
            {
                if (IsBasedOnCubeChecked)
                {
                    // In based-on-cube mode, period stays disabled while periods-not-zero is
                    // checked. Otherwise only the stored flag counts.
                    return (_isPeriodEnabled && !IsPeriodsNotZeroChecked);
                }
                else
                {
                    return _isPeriodEnabled;
                }
            }
            set
            {
                _isPeriodEnabled = value;
                RaisePropertyChanged("IsPeriodEnabled");
            }
        }

        public bool IsPreviousPeriodChecked
        {
            get
            {
                return _isPreviousPeriodChecked;
            }
            set
            {
                _isPreviousPeriodChecked = value;
                if (value)
                {
                    // The backing field is written directly, so the offset setter and its own side
                    // effects do not run. Its change notices are raised below instead. Choosing
                    // previous period also resets the offset amount to 0.
                    _isOffsetChecked = false;
                    OffsetValue = 0;
                }
                RaisePropertyChanged("IsPreviousPeriodChecked");
                RaisePropertyChanged("IsOffsetChecked");
                RaisePropertyChanged("IsOffsetRadUpDownEnabled");
                RaisePropertyChanged("OffsetValue");
            }
        }
        public bool IsPreviousPeriodEnabled
        {
            get
            {
                return _isPreviousPeriodEnabled;
            }
            set
            {
                _isPreviousPeriodEnabled = value;
                RaisePropertyChanged("IsPreviousPeriodEnabled");
            }
        }

        public bool IsYearToDateChecked
        {
            get
            {
                return _isYearToDateChecked;
            }
            set
            {
                _isYearToDateChecked = value;
                RaisePropertyChanged("IsYearToDateChecked");
            }
        }
        public bool IsYearToDateEnabled
        {
            get
            {
                if (IsBasedOnCubeChecked)
                {
                    return (_isYearToDateEnabled && !IsPeriodsNotZeroChecked);
                }
                else
                {
                    return _isYearToDateEnabled;
                }
            }
            set
            {
                _isYearToDateEnabled = value;
                RaisePropertyChanged("IsYearToDateEnabled");
            }
        }

        public bool IsOffsetChecked
        {
            get
            {
                return _isOffsetChecked;
            }
            set
            {
                _isOffsetChecked = value;
                if (value)
                {
                    // Offset and previous period exclude each other. The field is set directly to
                    // skip the other setter. Unchecking offset resets its amount to 0.
                    _isPreviousPeriodChecked = false;
                }
                else
                {
                    OffsetValue = 0;
                }
                RaisePropertyChanged("IsOffsetChecked");
                RaisePropertyChanged("IsPreviousPeriodChecked");
                RaisePropertyChanged("IsOffsetRadUpDownEnabled");
            }
        }
        public bool IsOffsetEnabled
        {
            get
            {
                return _isOffsetEnabled;
            }
            set
            {
                _isOffsetEnabled = value;
                RaisePropertyChanged("IsOffsetEnabled");
                RaisePropertyChanged("IsOffsetRadUpDownEnabled");
            }
        }
        public bool IsOffsetRadUpDownEnabled
        {
            get
            {
                // The offset spinner is usable only when offset is enabled and checked and
                // previous period is not checked.
                return (IsOffsetEnabled && IsOffsetChecked && !IsPreviousPeriodChecked);
            }
        }

        public int OffsetValue
        {
            get
            {
                return _offsetValue;
            }
            set
            {
                _offsetValue = value;
                RaisePropertyChanged("OffsetValue");
            }
        }
        #endregion

        #endregion

        private void EnableDisableElements(bool value)
        {
            // Only the stored Enabled flags are set here. The latest-period, periods-not-zero and
            // cube-list flags are computed from these and the cube choice.
            IsCurrentDateEnabled = value;
            IsBasedOnCubeEnabled = value;
            IsPeriodEnabled = value;
            IsPreviousPeriodEnabled = value;
            IsYearToDateEnabled = value;
            IsOffsetEnabled = value;
        }

        private void CreateNewUserSelection()
        {
            // A fresh selection starts with an empty element list, this entity's index and Dynamic
            // mode. Its other fields are filled by FillModel.
            NewUserSelection = new DynamicUserSelection()
            {
                ElementsList = new List<UserSelectionElement>(),
                EntityIdx = EntityIdx,
                Mode = UserSelectionMode.Dynamic
            };
        }

        protected DataDictionary CurrentDataDictionary
        {
            get
            {
                if (_dd == null)
                {
                    // Fetched once for DatabaseName and reused for the life of this view model.
                    _dd = BoardContext.Current.GetDataDictionary(this.DatabaseName);
                }

                return _dd;
            }
        }

        protected Entity CurrentEntity
        {
            get
            {
                if (_currentEntity == null)
                {
                    _currentEntity = CurrentDataDictionary.Entities[this.EntityIdx];
                }

                return _currentEntity;
            }
        }

        #region NewUserSelection

        public DynamicUserSelection NewUserSelection
        {
            get
            {
                return _newUserSelection;
            }
            set
            {
                _newUserSelection = value;
                RaisePropertyChanged("NewUserSelection");
                // IsDynamicSelectionChecked is raised too because its getter is computed from this
                // value.
                RaisePropertyChanged("IsDynamicSelectionChecked");
            }
        }

        public DynamicSelectionViewModel(string databaseName, int entityIdx, List<UserSelection> currentUserSelList)
        {
            // EntityIdx is set before the filter below, because the Where lambda compares against
            // it.
            EntityIdx = entityIdx;
            DatabaseName = databaseName;
            NewUserSelection = null;
            if (currentUserSelList != null)
            {
                // Only DynamicUserSelection entries for this entity are kept. With two or more the
                // constructor throws, with exactly one it edits the cloned match, and with none or
                // a null list it starts unchecked.
                List<DynamicUserSelection> dynamicUserSelectionList = currentUserSelList.OfType<DynamicUserSelection>().Where(cus => cus.EntityIdx == EntityIdx).ToList();
                if (dynamicUserSelectionList.Count > 1)
                {
                    throw new BoardClientException("There are more than one user selection for the current entity");
                }
                else if (dynamicUserSelectionList.Count > 0)
                {
                    NewUserSelection = BoardUtilities.Cloner.Clone(dynamicUserSelectionList[0]);
                    FillViewModel();
                }
            }

            OkButtonCommand = new RelayCommand(() =>
            {
            });

        }

        private void FillViewModel()
        {
            if (NewUserSelection != null)
            {
                // This goes through the setter, which keeps the existing selection and enables the
                // controls. The lines below read NewUserSelection without a null check, so this
                // method is only called when a selection exists.
                IsDynamicSelectionChecked = true;
            }
            IsBasedOnCubeChecked = (NewUserSelection.BasedOnCubeIdx != 0);
            // This order matters. Checking current date clears the cube, so that happens before
            // the cube is looked up. For example, BasedOnCubeIdx 5 gives based-on true, current
            // date false, and then the cube for 5. An index of 0 means no cube and gives current
            // date.
            IsCurrentDateChecked = !IsBasedOnCubeChecked;
            IsLatestPeriodChecked = NewUserSelection.BasedOnLastPeriodSaved;
            IsPeriodsNotZeroChecked = !IsLatestPeriodChecked;
            if (NewUserSelection.BasedOnCubeIdx != 0)
            {
                SelectedBasedOnCube = CurrentDataDictionary.GetCube(NewUserSelection.BasedOnCubeIdx);
            }
            IsPeriodChecked = NewUserSelection.Moving;
            // Only Moving and BasedOnLastPeriodSaved are stored, so year-to-date and
            // periods-not-zero are restored as their negations.
            IsYearToDateChecked = !IsPeriodChecked;
            // The offset amount is assigned first, and the two setters below may then zero it. For
            // example, OffsetValue 3 with IsOffset true and IsPreviousPeriod false keeps 3. With
            // IsOffset false the value ends as 0.
            OffsetValue = NewUserSelection.OffsetValue;
            IsPreviousPeriodChecked = NewUserSelection.IsPreviousPeriod;
            IsOffsetChecked = NewUserSelection.IsOffset;
        }

        private void FillModel()
        {
            // IsTemporal is read before the null check, so the data dictionary loads even when
            // there is nothing to fill.
            bool isTemporal = CurrentDataDictionary.Entities[this.EntityIdx].IsTemporal;

            if (NewUserSelection == null)
            {
                return;
            }

            if (IsBasedOnCubeChecked)
            {
                // A cube index of 0 is treated the same as no cube, because 0 is also the stored
                // value that means "not based on a cube".
                if (SelectedBasedOnCube == null || SelectedBasedOnCube.Idx == 0)
                {
                    throw new BoardClientException("No cube set");
                }
            }

            // A temporal entity stores the cube only in based-on-cube mode. A non-temporal entity
            // stores it whenever dynamic selection is on, which is always true once the null check
            // above has passed. Every other case stores 0.
            if (SelectedBasedOnCube != null && ((isTemporal && IsBasedOnCubeChecked) || (!isTemporal && IsDynamicSelectionChecked)))
            {
                NewUserSelection.BasedOnCubeIdx = SelectedBasedOnCube.Idx;
            }
            else
            {
                NewUserSelection.BasedOnCubeIdx = 0;
            }

            NewUserSelection.BasedOnLastPeriodSaved = IsLatestPeriodChecked;
            NewUserSelection.Moving = IsPeriodChecked;
            NewUserSelection.OffsetValue = OffsetValue;
            NewUserSelection.IsPreviousPeriod = IsPreviousPeriodChecked;
            NewUserSelection.IsOffset = IsOffsetChecked;
        }

        public DynamicUserSelection GetUserSelection()
        {
            // FillModel may throw when based-on-cube is checked without a cube. When dynamic
            // selection is off it does nothing, and null is returned.
            FillModel();
            return NewUserSelection;
        }

        #endregion
    }
}
