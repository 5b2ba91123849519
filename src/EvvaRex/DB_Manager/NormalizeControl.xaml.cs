/*
 * Lets the user choose, for each pair of entities linked through an intermediate entity, which
 * intermediate to normalize through and whether that row should run. On construction a background
 * load fetches the saved configuration for the database. When the load completes, the rows are
 * rebuilt from the data dictionary and the saved choices are laid over them, in a collection keyed
 * by the (less, more) entity index pair. The Go button, the per-row command and Save each turn
 * rows into NormalizationPath lists and send them to the server on a background worker, showing
 * the boolean outcome in a message box. Two converters turn an int into an enabled flag and a
 * highlight brush.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardBaseClasses;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Returns true when the bound int value is greater than one.
    /// </summary>
    public class ThroughCellEnabledConverter : IValueConverter
    {
        #region ThroughCellEnabledConverter Members

        /// <summary>
        /// Maps 2 and above to true, and 1, 0 or negative values to false; a null value gives
        /// false, while any non-int value throws a BoardClientException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }
            if (value != null && !(value is int))
            {
                throw new BoardClientException(Localize.Me("Value must be of type int"));
            }
            if ((int)value > 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws on every call, so a binding that uses this converter can only carry values from
        /// source to target.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception(Localize.Me("The method or operation is not implemented."));
        }

        #endregion
    }

    /// <summary>
    /// Returns a highlight brush when the bound int value is greater than one, otherwise a transparent one.
    /// </summary>
    public class ThroughCellBackgroundConverter : IValueConverter
    {
        #region ThroughCellBackgroundConverter Members

        /// <summary>
        /// Uses the same test as ThroughCellEnabledConverter: 3 gives LemonChiffon, 1 gives
        /// Transparent, null gives Transparent and a non-int throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return Brushes.Transparent;
            }
            if (value != null && !(value is int))
            {
                throw new BoardClientException(Localize.Me("Value must be of type int"));
            }
            if ((int)value > 1)
            {
                return Brushes.LemonChiffon;
            }
            return Brushes.Transparent;
        }

        /// <summary>
        /// Throws on every call, so bindings that use this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception(Localize.Me("The method or operation is not implemented."));
        }

        #endregion
    }

    public partial class NormalizeControl : AbstractDBManagerControl
    {
        #region Variables

        /// <summary>
        /// Routed command owned by this control type; InitializeCommands binds it to OnGoExecute on
        /// this control, so elements that raise it must sit inside this control.
        /// </summary>
        private RoutedCommand _goCommand = new RoutedCommand("GoCommand", typeof(NormalizeControl));
        private string _dbName;
        private DataDictionary _dataDictionary;

        /// <summary>
        /// Created lazily by Paths and reset to null when a load completes, so the rebuilt rows
        /// start from an empty collection.
        /// </summary>
        private NormalizedKeyedValueCollection _paths = null;

        #endregion

        #region Command Constructor

        public RoutedCommand GoCommand
        {
            get { return _goCommand; }
        }

        #endregion

        #region Method to Handle Commands
        /// <summary>
        /// Executes the normalization of the relation passed as command parameter.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnGoExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be a DirectRelation; any other type becomes null here and
            // fails the check below before anything is sent.
            DirectRelation relation = e.Parameter as DirectRelation;
            Checkers.CheckNotNull(relation, "DirectRelation can't be null.");
            // Unlike the Go button, this path does not filter on CanExecute; the row's flag is
            // passed along as it stands, in a one-item list.
            NormalizationPath np = new NormalizationPath(relation.LessEntity.Idx, relation.MoreEntity.Idx, relation.ImplicitIdx, relation.CanExecute);
            List<NormalizationPath> npl = new List<NormalizationPath>();
            npl.Add(np);
            Go(npl);
        }

        #endregion

        /// <summary>
        /// The real collection of normalization settings.
        /// </summary>
        public NormalizedKeyedValueCollection Paths
        {
            get
            {
                // Never returns null: the first read after construction, or after a reset, creates
                // an empty collection.
                if (_paths == null)
                {
                    _paths = new NormalizedKeyedValueCollection();
                }
                return _paths;
            }
        }

        private DataDictionary DataDictionary
        {
            get
            {
                return _dataDictionary;
            }
        }

        #region Initialization

        /// <summary>
        /// Initializes the viewmodel-command bindings.
        /// </summary>
        protected void InitializeCommands()
        {
            //
            // The command bindings must be attached to a parent of the visual elements that need them.
            //
            CommandBindings.Add(new CommandBinding(_goCommand, OnGoExecute));
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        public NormalizeControl(string dbName, DataDictionary dataDictionary)
        {
            _dbName = dbName;
            _dataDictionary = dataDictionary;
            // A null or empty name stops construction before the background load is started.
            if (_dbName == null || _dbName.Equals(string.Empty))
            {
                throw new BoardClientException(Localize.Me("DB name can't ne null."));
            }
            Checkers.CheckNotNull("DataDictionary can't be null.");
            // Init starts background work before InitializeComponent; Paths is built on the UI
            // thread when that work completes and is announced to bindings then.
            Init();

            InitializeCommands();
            InitializeComponent();
            //
            // This call must occur in the constructor.
            //
            this.DataContext = this;
        }

        private void Init()
        {
            //
            // Load last configurations.
            //
            BoardSilverlightSharedStructures.BoardDoWorkEventHandler<object, List<NormalizationPath>> dowork = (o, workEvents) =>
            {
                // Only the server call runs on the worker; Paths and the data dictionary are
                // touched only in the completion handler.
                workEvents.Result = BoardServerInterface.BoardServerInterface.NormalizeLoad(_dbName);
            };
            TelriVio.RunWorkerCompletedDelegate<List<NormalizationPath>> workCompleted = new RunWorkerCompletedDelegate<List<NormalizationPath>>(
            (result) =>
            {
                // Discards any earlier rows; the next Paths read creates a fresh collection for
                // FindDirectRelations to fill.
                _paths = null;
                // Temporal entities are skipped, so no row ever has a temporal entity on its less
                // side.
                foreach (Entity entity in DataDictionary.Entities_NormalAll)
                {
                    if (entity.IsTemporal)
                    {
                        continue;
                    }
                    FindDirectRelations(entity);
                }
                // The rows are built before the saved configuration is applied, so saved paths
                // can be matched against them.
                foreach (NormalizationPath np in result)
                {
                    // Saved paths whose pair has no row in the rebuilt collection are ignored; for
                    // example, a saved (4, 9) is dropped if entity 9 is no longer reached from 4
                    // through any intermediate.
                    KeyValuePair<int, int> key = new KeyValuePair<int, int>(np.LessEntityIdx, np.MoreEntityIdx);
                    if (Paths.Contains(key))
                    {
                        // A saved intermediate overrides the default; a saved ImplicitIdx of 0 or
                        // less still falls back to the first available path when it is read.
                        Paths[key].ImplicitIdx = np.ImplicitIdx;
                        Paths[key].CanExecute = np.CanExec;
                    }
                }
                // The collection object was replaced, so bindings are told to re-read Paths.
                NotifyPropertyChanged("Paths");
            });
            LaunchBackgroundWorker(dowork, workCompleted);
        }

        /// <summary>
        /// Finds the direct relationships between the given entity with its elev and the elev of this entity.
        /// For example: if we have an EMPLOYEE entity conpsisting of 3 attributes = ANAGRAFICAL, PAY and REWARD
        /// we want to find the relationships between ANAGRAFICAL.ELEV and EMPLOYEE.ELEV, PAY.ELEV and EMPLOYEE.ELEV,
        /// REWARD.ELEV and EMPLOYEE.ELEV.
        /// </summary>
        /// <param name="entity"></param>
        private void FindDirectRelations(Entity entity)
        {
            // Example: entity 10 has attribute 20, and 20 aggregates entity 30, which 10 also
            // aggregates directly; this adds row (10, 30) with 20 as an available path. A second
            // attribute 21 that also reaches 30 reuses that row and adds 21 to its paths.
            foreach (Entity attribute in entity.GetMoreAggregates(DataDictionary))
            {
                foreach (Entity attributeMember in attribute.GetMoreAggregates(DataDictionary))
                {
                    // Only members that the outer entity also lists in its own MoreAggregate
                    // count; members reached only through an attribute get no row.
                    if (entity.MoreAggregate.Contains(attributeMember.Idx))
                    {
                        KeyValuePair<int, int> key = new KeyValuePair<int, int>(entity.Idx, attributeMember.Idx);
                        // The check avoids the duplicate-key exception KeyedCollection.Add raises
                        // when several attributes lead to the same member.
                        if (!Paths.Contains(key))
                        {
                            Paths.Add(new DirectRelation(DataDictionary, entity, attributeMember));
                        }
                        // Keeps each intermediate once per row, in the order found; the first one
                        // becomes the default ImplicitIdx.
                        if (!Paths[key].AvailablePaths.Contains(attribute))
                        {
                            Paths[key].AvailablePaths.Add(attribute);
                        }
                    }
                }
            }
        }

        #endregion

        #region Footer Handling

        /// <summary>
        /// Note that the footer buttons MUST have a parent for styling to work... even if the element has no style.
        /// </summary>
        /// <returns></returns>
        public override Button[] GetFooterButtons()
        {
            // Returns the fields as they are, so InitializeButtons must have run first or the
            // array holds nulls.
            return new Button[] { _goButton, _saveSetupButton, _okButton };
        }

        public override Button[] GetClosingButtons()
        {
            // Only the Close button is reported as a closing button.
            return new Button[] { _okButton };
        }

        private Button _goButton = null;
        private Button _saveSetupButton = null;
        private Button _okButton = null;

        /// <summary>
        /// Initializes the footer buttons.
        /// </summary>
        protected override void InitializeButtons()
        {
            _goButton = new Button();
            _goButton.Content = Localize.Me("Go");
            _goButton.Click += new System.Windows.RoutedEventHandler(_goButton_Click);

            _saveSetupButton = new Button();
            _saveSetupButton.Content = Localize.Me("Save");
            _saveSetupButton.Click += new System.Windows.RoutedEventHandler(_saveSetupButton_Click);

            // Close has no Click handler here; IsDefault and IsCancel make both Enter and Escape
            // activate it.
            _okButton = new Button();
            _okButton.Content = Localize.Me("Close");
            _okButton.IsDefault = true;
            _okButton.IsCancel = true;
        }

        /// <summary>
        /// Go button click handler. Executes all the selected normalizations.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _goButton_Click(object sender, RoutedEventArgs e)
        {
            List<NormalizationPath> npl = new List<NormalizationPath>();
            // Only checked rows are collected; with none checked, an empty list is still sent to
            // Go.
            foreach (DirectRelation dr in  Paths)
            {
                if (dr.CanExecute)
                {
                    NormalizationPath np = new NormalizationPath(dr.LessEntity.Idx, dr.MoreEntity.Idx, dr.ImplicitIdx, dr.CanExecute);
                    npl.Add(np);
                }
            }
            Go(npl);
        }

        private void _saveSetupButton_Click(object sender, RoutedEventArgs e)
        {
            // Collects every row, checked or not, so each row's CanExecute flag is saved along
            // with its chosen intermediate; the list is built on the worker, reading Paths there.
            BoardSilverlightSharedStructures.BoardDoWorkEventHandler<object, bool> dowork = (o, workEvents) =>
            {
                List<NormalizationPath> npl = new List<NormalizationPath>();
                foreach (DirectRelation dr in Paths)
                {
                    NormalizationPath np = new NormalizationPath(dr.LessEntity.Idx, dr.MoreEntity.Idx, dr.ImplicitIdx, dr.CanExecute);
                    npl.Add(np);
                }
                workEvents.Result = BoardServerInterface.BoardServerInterface.NormalizeSave(_dbName, npl);
            };
            TelriVio.RunWorkerCompletedDelegate<bool> workCompleted = new RunWorkerCompletedDelegate<bool>((result) =>
            {
                // The server's boolean is the only outcome shown; false gives the generic error
                // message.
                if (result)
                {
                    BoardUtilities.BoardMessageBox.Show("Normalize options saved.");
                }
                else
                {
                    BoardUtilities.BoardMessageBox.Show("An internal error occurred while saving.");
                }
            });
            LaunchBackgroundWorker(dowork, workCompleted);
        }

        /// <summary>
        /// Shared by the Go button and the row command; the list is captured by the worker lambda
        /// and sent in a single NormalizeExec call.
        /// </summary>
        private void Go(List<NormalizationPath> normalizationPathList)
        {
            BoardSilverlightSharedStructures.BoardDoWorkEventHandler<object, bool> dowork = (o, workEvents) =>
            {
                workEvents.Result = BoardServerInterface.BoardServerInterface.NormalizeExec(_dbName, normalizationPathList);
            };
            TelriVio.RunWorkerCompletedDelegate<bool> workCompleted = new RunWorkerCompletedDelegate<bool>((result) =>
            {
                if (result)
                {
                    BoardUtilities.BoardMessageBox.Show("Operation completed successfully.");
                }
                else
                {
                    BoardUtilities.BoardMessageBox.Show("Error while executing.");
                }
            });
            LaunchBackgroundWorker(dowork, workCompleted);
        }

        #endregion
    }

    /// <summary>
    /// Lets rows be looked up by their (less Idx, more Idx) pair; adding a second row with the same
    /// pair throws, which is why FindDirectRelations checks Contains first.
    /// </summary>
    public class NormalizedKeyedValueCollection : KeyedCollection<KeyValuePair<int, int>, DirectRelation>
    {
        /// <summary>
        /// The key is the pair of the less and more entity indexes.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override KeyValuePair<int, int> GetKeyForItem(DirectRelation item)
        {
            return new KeyValuePair<int, int>(item.LessEntity.Idx, item.MoreEntity.Idx);
        }
    }

    /// <summary>
    /// One row of the normalization setup: the less and more entities, the intermediates that
    /// connect them, the chosen intermediate and the run flag, each raising change notifications
    /// for bindings.
    /// </summary>
    public class DirectRelation : BoardBindableClass
    {

        #region Binded

        /// <summary>
        /// Set only by the three-argument constructor; ThroughEntity resolves ImplicitIdx through
        /// it.
        /// </summary>
        private DataDictionary _dataDictionary;

        private Entity _lessEntity;
        public Entity LessEntity
        {
            get
            {
                return _lessEntity;
            }
            set
            {
                _lessEntity = value;
                NotifyPropertyChanged("LessEntity");
            }
        }

        private Entity _moreEntity;
        public Entity MoreEntity
        {
            get
            {
                return _moreEntity;
            }
            set
            {
                _moreEntity = value;
                NotifyPropertyChanged("MoreEntity");
            }
        }

        private List<Entity> _availablePaths = null;

        private int _implicitIdx = 0;
        public int ImplicitIdx
        {
            get
            {
                // With no positive index set, the first available path is adopted and stored; e.g.
                // with paths [Idx 7, Idx 9] and _implicitIdx 0, the first read returns 7 and later
                // reads keep 7.
                if (_implicitIdx <= 0 && AvailablePaths.Count > 0)
                {
                    _implicitIdx = AvailablePaths[0].Idx;
                }
                return _implicitIdx;
            }
            set
            {
                _implicitIdx = value;
                NotifyPropertyChanged("ImplicitIdx");
                // ThroughEntity is derived from ImplicitIdx, so it is announced as well.
                NotifyPropertyChanged("ThroughEntity");
            }
        }

        public Entity ThroughEntity
        {
            get
            {
                // An index of 0 or less yields no entity.
                if (ImplicitIdx > 0)
                {
                    return _dataDictionary.Entities[ImplicitIdx];
                }
                return null;
            }
            set
            {
                if (value == null)
                {
                    // Clearing stores 0, but the ImplicitIdx getter then falls back to the first
                    // available path whenever there is one, so ThroughEntity reads back that path.
                    ImplicitIdx = 0;
                }
                else
                {
                    ImplicitIdx = value.Idx;
                }
                NotifyPropertyChanged("ThroughEntity");
            }
        }

        private bool _canExecute = false;
        public bool CanExecute
        {
            get
            {
                return _canExecute;
            }
            set
            {
                _canExecute = value;
                NotifyPropertyChanged("CanExecute");
            }
        }

        public List<Entity> AvailablePaths
        {
            get
            {
                // Never null; FindDirectRelations fills it after the row has been added to Paths.
                if (_availablePaths == null)
                {
                    _availablePaths = new List<Entity>();
                }

                return _availablePaths;
            }
        }

        #endregion

        /// <summary>
        /// Leaves _dataDictionary and both entities null.
        /// </summary>
        public DirectRelation() { }

        public DirectRelation(DataDictionary dd, Entity lessEntity, Entity moreEntity)
        {
            _dataDictionary = dd;
            LessEntity = lessEntity;
            MoreEntity = moreEntity;
        }
    }
}
