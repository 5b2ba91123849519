/*
 * Lists, edits and runs the predictive scenarios stored on the server for one database, and shows
 * their results. Setting CurrentDatabase drops the cached helper, flips the DDChanged toggle and
 * reloads AvailableScenarios from the server. Commands act on CurrentScenario, which is created
 * lazily as a default so that CanExecute predicates can run before any binding exists. Reading
 * CurrentScenrioResults queries the server for the results text and image as a side effect.
 * UpdateTab and NewDataDictionary both lead to DataDictionaryChanged, which informs every scenario
 * and selects a cube made by NewCube as the target.
 */
namespace EvvaRex.DB_Manager
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using BoardBaseClasses;

    using BoardClientLibrary;

    using BoardExcelUtilities;

    using Procedures.Action;

    using BoardServerInterface;

    using BoardSharedStructures;

    using BoardSharedStructures.Messages;

    using BoardSilverlightSharedStructures.Messages;

    using TelriVio;

    using BoardUtilities;
    using BoardUtilities.Globalization;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;
    using GalaSoft.MvvmLight.Messaging;

    using ViewModelUtils;

    using Binding = System.Windows.Data.Binding;
    using FileAttributes = BoardSharedStructures.FileAttributes;

    /// <summary>
    /// ViewModel for Predictive Analytics Tab in Database Manager.
    /// </summary>
    public class BeamViewModel : BeamViewModelBase<BeamScenarioViewModel>
    {
        #region Fields

        /// <summary>
        /// DBManagerHelper reference.
        /// </summary>
        private DBManagerHelper _dbManagerHelper;

        /// <summary>
        /// Reference to the name of the curret database.
        /// </summary>
        private string _currentDatabase;

        /// <summary>
        /// The reference to the current scenario.
        /// </summary>
        private BeamScenarioViewModel _currentScenario;

        /// <summary>
        /// The reference to the current scenario results.
        /// </summary>
        private string _currentScenarioResults;

        /// <summary>
        /// Forecast Only flag.
        /// </summary>
        private bool _forecastOnly;

        /// <summary>
        /// ImageSource for currentScenario.KalmanImage.
        /// </summary>
        private ImageSource _imageSource;

        /// <summary>
        /// DataSet changed flag.
        /// </summary>
        private bool _ddChanged;

        /// <summary>
        /// The cube created from this tab, to be selected as target once the Data Dictionary changes.
        /// </summary>
        private Cube _newCube;

        /// <summary>
        /// Created on first access for CurrentDatabase; the CurrentDatabase setter nulls the field
        /// so the next access builds a helper for the new database.
        /// </summary>
        private DBManagerHelper DbManagerHelper
        {
            get
            {
                return this._dbManagerHelper ?? (this._dbManagerHelper = new DBManagerHelper(this.CurrentDatabase));
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BeamViewModel" /> class.
        /// </summary>
        public BeamViewModel()
        {
            // Preview is enabled only when the current scenario has more than one entry in
            // BeamBlocks.
            this.PreviewTimeSeriesCommand = new RelayCommand(this.PreviewTimeSeries, () => this.CurrentScenario != null && this.CurrentScenario.BeamBlocks.Count > 1);
            this.NewCubeCommand = new RelayCommand(this.NewCube, () => this.CurrentScenario != null);
            this.ClearCubeCommand = new RelayCommand(this.ClearCube, () => this.CurrentScenario != null && this.CurrentScenario.TargetCube != null);
            this.ManageCubeCommand = new RelayCommand(this.ManageCube, () => this.CurrentScenario != null && this.CurrentScenario.TargetCube != null);
            // Enabled only when each rule in _listOfRules returns true for the current scenario;
            // with an empty rule list TrueForAll returns true.
            this.StartLearningCommand = new RelayCommand(this.StartLearning, () => this.CurrentScenario != null && this._listOfRules.TrueForAll(rule => rule(this.CurrentScenario)));
            this.OpenSelectWindowCommand = new RelayCommand(this.OpenSelectWindow, () => this.CurrentScenario != null);
            // Viewing results also requires Excel to be installed on the client.
            this.ViewResultCommand = new RelayCommand(this.ResultExcel, () => this.CurrentScenario != null && BoardClientUtils.IsInstalled(OfficeApplication.Excel));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the supported Confidences list of integer.
        /// </summary>
        public List<int> Confidences
        {
            get
            {
                // A new list is built on each read, so a consumer's changes to it are not kept.
                return new List<int> { 50, 75, 90, 95, 98 };
            }
        }

        /// <summary>
        /// Gets or sets the current database.
        /// </summary>
        public string CurrentDatabase
        {
            get
            {
                return this._currentDatabase;
            }

            set
            {
                this._currentDatabase = value;
                this._dbManagerHelper = null;
                // The flag is toggled rather than set, so every database change gives bindings a
                // new value to react to, even when nothing else differs.
                this._ddChanged = !this._ddChanged;
                // Scenarios are reloaded after the field is set, because LoadScenarios reads
                // CurrentDatabase.
                this.LoadScenarios();
                this.RaisePropertyChanged(() => this.CurrentDatabase);
                this.RaisePropertyChanged(() => this.DDChanged);
            }
        }

        private void LoadScenarios()
        {
            List<BeamScenarioModel> scenarios = ServiceLocator.BoardServerService.GetBeamScenarios(this.CurrentDatabase);
            // When the server returns null, the existing AvailableScenarios collection is left
            // unchanged.
            if (scenarios != null)
            {
                // A new collection replaces the old one, and each model is wrapped together with
                // the current database name.
                this.AvailableScenarios = new ObservableCollection<BeamScenarioViewModel>();
                foreach (BeamScenarioModel s in scenarios)
                {
                    this.AvailableScenarios.Add(BeamScenarioViewModel.Create(s, this._currentDatabase));
                }
            }
        }

        /// <summary>
        /// Gets or sets current scenario.
        /// </summary>
        /// <remarks>
        /// A default scenario is created if CurrentScenario is null.
        /// </remarks>
        public override BeamScenarioViewModel CurrentScenario
        {
            get
            {
                // RelayCommands evaluate CanExecute prior to be hooked through XAML Binding, hence the requirement of the Default Scenario at the first call
                return this._currentScenario ?? (this._currentScenario = BeamScenarioViewModel.Create(null, this.CurrentDatabase));
            }

            set
            {
                // CurrentScenrioResults is raised here so that its binding re-reads it, which
                // loads the new scenario's results and image from the server.
                this._currentScenario = value;
                this.RaisePropertyChanged(() => this.CurrentScenario);
                this.RaisePropertyChanged(() => this.CurrentScenrioResults);
                this.RaisePropertyChanged(() => this.IsCurrentScenarioSelected);
            }
        }

        /// <summary>
        /// Gets info string for selected scenario.
        /// </summary>
        public string CurrentScenrioResults
        {
            get
            {
                // With no scenario or no database the results are empty, and the image keeps
                // whatever value it had before.
                if (this.CurrentScenario == null || String.IsNullOrEmpty(this.CurrentDatabase))
                {
                    this._currentScenarioResults = String.Empty;
                }
                else
                {
                    // The text is stored in the field first, because HasScenarioResults reads that
                    // field and is raised right after.
                    this._currentScenarioResults = ServiceLocator.BoardServerService.LoadBeamScenarioResults(this.CurrentDatabase, this.CurrentScenario.Model.Name);
                    this.RaisePropertyChanged(() => this.HasScenarioResults);
                    // The image is cleared first so that a scenario with no image does not keep
                    // showing the previous one.
                    this.ImageSource = null;
                    if (this.HasScenarioResults)
                    {
                        BLOBFileInfo file = ServiceLocator.BoardServerService.GetBeamImage(this.CurrentDatabase, this.CurrentScenario.Model.Name);
                        if (file != null)
                        {
                            BitmapImage bitmapImage = null;
                            // OnLoad caching makes EndInit read the whole stream, so the stream
                            // can be disposed when the using block ends; Freeze makes the bitmap
                            // immutable and usable from other threads.
                            using (var stream = file.Stream)
                            {
                                bitmapImage = new BitmapImage();
                                bitmapImage.BeginInit();
                                bitmapImage.StreamSource = stream;
                                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                bitmapImage.EndInit();
                                bitmapImage.Freeze();
                            }

                            this.ImageSource = bitmapImage;
                        }
                    }
                }

                // Only an exact empty string resets the run mode to false, labelled "Learning &
                // Forecast" in RunningModel; a null result from the server leaves ForecastOnly
                // unchanged.
                if (this._currentScenarioResults == string.Empty)
                {
                    this.ForecastOnly = false;
                }

                return this._currentScenarioResults;
            }
        }

        /// <summary>
        /// Gets a value indicating if a scenario is selected.
        /// </summary>
        public bool IsCurrentScenarioSelected
        {
            get
            {
                // A scenario counts as selected only if its model has a non-empty DisplayName, so
                // the default scenario from the getter is usually not selected.
                return this.CurrentScenario != null && !String.IsNullOrEmpty(this.CurrentScenario.Model.DisplayName);
            }
        }

        /// <summary>
        /// Gets clear modalities dictionary (boolean-string).
        /// </summary>
        public Dictionary<bool, string> ClearMode
        {
            get
            {
                // Built on each read; false is the label for clearing entirely and true for
                // clearing only the current range.
                return new Dictionary<bool, string>
                {
                    { false, Localize.Me("Entirely") },
                    { true, Localize.Me("Current Range") }
                };
            }
        }

        /// <summary>
        /// Gets/sets run modalities dictionary (boolean-string).
        /// </summary>
        public static Dictionary<bool, string> RunningModel
        {
            get
            {
                // Built on each read; true carries the label for applying the model only, the
                // meaning ForecastOnly documents.
                return new Dictionary<bool, string>
                {
                    { false, Localize.Me("Learning & Forecast") },
                    { true, Localize.Me("Apply Model Only") }
                };
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the learning has to apply the model only.
        /// </summary>
        public bool ForecastOnly
        {
            get
            {
                return this._forecastOnly;
            }

            set
            {
                this._forecastOnly = value;
                this.RaisePropertyChanged(() => this.ForecastOnly);
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are some output for the current scenario.
        /// </summary>
        public bool HasScenarioResults
        {
            get
            {
                // Reads the cached field, so it reflects the last read of CurrentScenrioResults
                // rather than a fresh server query.
                return !String.IsNullOrEmpty(this._currentScenarioResults);
            }
        }

        /// <summary>
        /// Gets a value indicating whether DataSet has changed.
        /// </summary>
        public bool DDChanged
        {
            get
            {
                return this._ddChanged;
            }
        }

        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                return this._imageSource;
            }

            set
            {
                this._imageSource = value;
                this.RaisePropertyChanged(() => this.ImageSource);
            }
        }

        /// <summary>
        /// Gets preview command for Kalman filter setup.
        /// </summary>
        public RelayCommand PreviewTimeSeriesCommand { get; private set; }

        /// <summary>
        /// Gets show window command.
        /// </summary>
        public RelayCommand NewCubeCommand { get; private set; }

        /// <summary>
        /// Gets clear cube command.
        /// </summary>
        public RelayCommand ClearCubeCommand { get; private set; }

        /// <summary>
        /// Gets show result window command.
        /// </summary>
        public RelayCommand ManageCubeCommand { get; private set; }

        /// <summary>
        /// Gets show result window command.
        /// </summary>
        public RelayCommand StartLearningCommand { get; private set; }

        /// <summary>
        /// Gets the view result command.
        /// </summary>
        public RelayCommand ViewResultCommand { get; private set; }

        /// <summary>
        /// Gets open select window command.
        /// </summary>
        public RelayCommand OpenSelectWindowCommand { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        /// Save scenarios in the Server.
        /// </summary>
        public void SaveScenarios()
        {
            // Only scenarios that report IsSaveNeed are sent, each saved in CurrentDatabase under
            // its Model.Name.
            foreach (BeamScenarioViewModel item in this.AvailableScenarios.Where(item => item.IsSaveNeed()))
            {
                ServiceLocator.BoardServerService.SaveBeamScenario(item.GetModelToSave(), this.CurrentDatabase, item.Model.Name);
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this list already exists when
        /// StartLearningCommand's predicate is created.
        /// </summary>
        private readonly List<Func<BeamScenarioViewModel, bool>> _listOfRules = BeamValidationRules<BeamScenarioViewModel>.ListOfRules;

        private void OpenSelectWindow()
        {
            ClientFilters clientFilters;
            // Without filters, a new ClientFilters gets one selection keyed by the scenario's
            // database with a null value; otherwise the scenario's own filters are checked against
            // that database before being edited.
            if (this.CurrentScenario.Model.ClientFilters == null)
            {
                clientFilters = new ClientFilters();
                clientFilters.Selections.Add(this.CurrentScenario.CurrentDatabase, null);
            }
            else
            {
                clientFilters = this.CurrentScenario.Model.ClientFilters;
                this.CheckAndRepairDatabaseChanged(clientFilters, this.CurrentScenario.CurrentDatabase);
            }

            var configurator = new BoardSelectionConfigurator.SelectionConfigurationWindow(false, clientFilters, this.CurrentScenario.CurrentDatabase, null, false, false)
                               {
                                   IsOfficeAddIn = false
                               };

            var modalWindow = new BoardModalWindow(configurator, configurator.Button_Ok, configurator.Button_Cancel)
                              {
                                  Title = Localize.Me("Select Configurator")
                              };
            // The edited filters are applied in SelectionWindowClosed; the handler is attached
            // before the dialog opens at a size of 668 by 700.
            modalWindow.WindowClosed += this.SelectionWindowClosed;
            modalWindow.ShowDialog(668, 700, true);
        }

        private void SelectionWindowClosed(object sender, DialogCloseEventArgs args)
        {
            // Only the OK button applies the result; any other way of closing leaves the
            // scenario's ClientFilters as they were.
            if (args.ClickedClosingButton == ((BoardSelectionConfigurator.SelectionConfigurationWindow)args.DialogContent).Button_Ok)
            {
                this.CurrentScenario.Model.ClientFilters = ((BoardSelectionConfigurator.SelectionConfigurationWindow)args.DialogContent).ClientFilters;
            }
        }

        private void NewCube()
        {
            // The created cube is kept so that DataDictionaryChanged can select it as target once
            // the data dictionary is reloaded.
            this._newCube = this.DbManagerHelper.CreateNewCubeInDBManager(
                "Predictive Analitics",
                true,
                this.CurrentScenario.Model.AutoComplete);
        }

        private void ClearCube()
        {
            // The target cube comes first, then every output that has a cube; e.g. target "Sales"
            // and outputs with cubes "Fcst" and null give ["Sales", "Fcst"].
            var cubesToClear = new List<string>() { this.CurrentScenario.TargetCube.Name };
            cubesToClear.AddRange(this.CurrentScenario.BeamOutputs.Where(output => output.Cube != null).Select(output => output.Cube.Name));
            // The scope comes from the model's ClearCurrentRange and ClientFilters.
            this.DbManagerHelper.DBManagerClearCubes(cubesToClear, this.CurrentScenario.Model.ClearCurrentRange, this.CurrentScenario.Model.ClientFilters);

            // Notify changes
            Messenger.Default.Send(new UpdateCubesTabMessage());
        }

        private void ManageCube()
        {
            this.DbManagerHelper.OpenCubeInDBManager(this.CurrentScenario.TargetCube.Idx, true, this.CurrentScenario.Model.AutoComplete);
        }

        private void StartLearning()
        {
            // MyId is passed on so that UpdateTab later reacts only to runs started from this tab.
            AutomaticProcedureGenerator.ExecuteBeamProcedure(
                this.CurrentScenario.GetModel(),
                this.ForecastOnly,
                this.CurrentDatabase,
                this.MyId);
        }

        private void PreviewTimeSeries()
        {
            // The layout is cloned so that replacing its rows does not alter the scenario's
            // CoreLayout; the preview then shows only the current temporal entity on rows.
            var coreLayout = Cloner.Clone(this.CurrentScenario.CoreLayout);
            coreLayout.ByRowIdx.Clear();
            coreLayout.ByRowIdx.Add(this.CurrentScenario.CurrentTemporalEntity);
            LayoutResponse dataSource = BoardServerInterface.ExecuteLayoutToSpread(coreLayout, Guid.Empty, coreLayout.DatabaseName, null, null, String.Empty, String.Empty, Guid.Empty);
            ServiceLocator.DialogService.ShowModifiableLayoutInDrill(new DataViewLayout { CoreLayout = coreLayout }, dataSource);
        }

        private void ResultExcel()
        {
            // Excel is opened only when the server returns a non-empty path.
            string xlsxPath = ServiceLocator.BoardServerService.GetBeamXls(this.CurrentDatabase, this.CurrentScenario.Model.Name);
            if (!String.IsNullOrEmpty(xlsxPath))
            {
                ExcelUtilities.OpenExcelFromPath(xlsxPath);
            }
        }

        /// <summary>
        /// Cleanup method for unregistering view model.
        /// </summary>
        public override void Cleanup()
        {
            // Each scenario is cleaned up before the base cleanup runs.
            foreach (var availableScenario in AvailableScenarios)
            {
                availableScenario.Cleanup();
            }

            base.Cleanup();

            this.NewCubeCommand = null;
            this.ClearCubeCommand = null;
            this.ManageCubeCommand = null;
            this.StartLearningCommand = null;
        }

        private void DataDictionaryChanged()
        {
            foreach (BeamScenarioViewModel item in this.AvailableScenarios)
            {
                // Every scenario is told about the new data dictionary before any target cube is
                // chosen.
                item.DDChanged();
            }

            if (this.CurrentScenario != null && this._newCube != null)
            {
                // The target becomes the cube in the refreshed Cubes list whose name matches the
                // new cube, or null if none matches.
                this.CurrentScenario.TargetCube = this.CurrentScenario.Cubes.FirstOrDefault(cube => cube.Name == this._newCube.Name);
                Messenger.Default.Send(new UpdateCubesTabDataDictionaryMessage());
                // Cleared so the new cube is selected as target only once.
                this._newCube = null;
            }

            this._ddChanged = !this._ddChanged;
            this.RaisePropertyChanged(() => this.DDChanged);
        }

        protected override void UpdateTab(Guid senderId)
        {
            // Updates sent by other tabs are ignored; for this tab the results are reloaded, the
            // cubes tab is notified, and the data dictionary change is handled, in that order.
            if (senderId == this.MyId)
            {
                this.RaisePropertyChanged(() => this.CurrentScenrioResults);

                // Notify changes
                Messenger.Default.Send(new UpdateCubesTabMessage());
                this.DataDictionaryChanged();
            }
        }

        protected override void NewDataDictionary(DataDictionary newDataDictionary)
        {
            this.DataDictionaryChanged();
        }

        protected override String NameOfType
        {
            get
            {
                // The base class uses this word for the kind of item this tab manages.
                return "scenario";
            }
        }

        public override Boolean IsCurrentSelected
        {
            get
            {
                return this.IsCurrentScenarioSelected;
            }
        }

        protected override void RenameCallback(String name, String oldName)
        {
            // Saves the current model under Model.Name, the server key, which is separate from the
            // DisplayName shown to users.
            ServiceLocator.BoardServerService.SaveBeamScenario(this.CurrentScenario.Model, this.CurrentScenario.CurrentDatabase, this.CurrentScenario.Model.Name);
        }

        protected override void SaveAsCallback(BeamScenarioViewModel scenario)
        {
            // A new random server key is made by dropping the dot from a random file name, e.g.
            // "abcdefgh.xyz" becomes "abcdefghxyz"; the list is then reloaded so the copy appears.
            scenario.Model.Name = Path.GetRandomFileName().Replace(".", String.Empty);
            ServiceLocator.BoardServerService.SaveBeamScenario(scenario.Model, scenario.CurrentDatabase, scenario.Model.Name);
            LoadScenarios();
        }

        protected override void DeleteCallback()
        {
            // Removes the current scenario from the server by its Model.Name.
            ServiceLocator.BoardServerService.RemoveBeamScenario(this.CurrentScenario.CurrentDatabase, this.CurrentScenario.Model.Name);
        }

        protected override BeamScenarioViewModel GetDefaultItem()
        {
            return BeamScenarioViewModel.Create(null, this.CurrentDatabase);
        }

        protected override BeamScenarioViewModel GetClonedItem(BeamScenarioViewModel original)
        {
            // The copy is built from a clone of the model that the original would save.
            return BeamScenarioViewModel.Create(Cloner.Clone(original.GetModelToSave()), this.CurrentDatabase);
        }
        #endregion
    }
}
