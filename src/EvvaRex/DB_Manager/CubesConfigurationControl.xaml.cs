/*
 * Edits how the cubes of the current database are sorted into named groups, and opens the cube
 * define, clear, delete, options and variance actions. UpdateWindow rebuilds TempCubeGroups from
 * DataDictionary.CubeGroups and puts cubes listed in no group under "Unassigned cubes", or adds an
 * empty "Main group" when there are no groups at all. It also fills FileSizeDictionary in the
 * background. GroupList turns the tree back into DB_Group lists after Purge drops cubes marked for
 * deletion; SaveIsNeeded compares that list with the dictionary, and SaveGroupsSync sends it to
 * the server. Each server-changing action writes the group layout or captures it first, runs the
 * request on a background worker and then calls UpdateDataDictionary, while m_DoNotScrollTo0 keeps
 * the next UpdateWindow from scrolling back to the top.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using BoardSharedStructures;
using BoardClientLibrary;
using CTreeListView = TelriVio.TreeListView.TreeListView;
using BoardServerInterface;
using BoardProcedures;
using TelriVio;
using BoardUtilities;
using TelriVio.ViewObjects;
using BoardUtilities.Globalization;
using System.Windows.Controls;
using TelriVio.TreeListView;
using BoardSilverlightSharedStructures;
using ViewModelUtils;
using BoardSharedStructures.Grouping;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Interaction logic for CubesConfigurationControl.xaml
    /// </summary>
    public partial class CubesConfigurationControl : AbstractDBManagerControlWithDBComboBox, ICubeVersionsOwner
    {
        #region Properties

        /// <summary>
        /// Zooming applies to the cube tree list view only.
        /// </summary>
        public override FrameworkElement ZoomableControl
        {
            get
            {
                return _cubeTreeListView;
            }
        }

        /// <summary>
        /// Working copy of the group tree that the view binds to; UpdateWindow and CleanUpOnError
        /// replace it with a new container, and edits in the tree change its contents before
        /// GroupList reads them back.
        /// </summary>
        private GroupContainer<Cube, Group<Cube>> _tempCubeGroups;
        public GroupContainer<Cube, Group<Cube>> TempCubeGroups
        {
            get
            {
                return _tempCubeGroups;
            }
            set
            {
                _tempCubeGroups = value;
                NotifyPropertyChanged("TempCubeGroups");
            }
        }

        /// <summary>
        /// Maps a cube index to its formatted size text, filled from the server response when a
        /// background size request completes.
        /// </summary>
        private GenericSerializableHashtable<int, string> _fileSizeDictionary;
        public GenericSerializableHashtable<int, string> FileSizeDictionary
        {
            get
            {
                // Created on demand, so bindings see an empty table rather than null, even after a
                // failed size request has set the field to null.
                if (_fileSizeDictionary == null)
                    _fileSizeDictionary = new GenericSerializableHashtable<int, string>();
                return _fileSizeDictionary;
            }
            private set
            {
                _fileSizeDictionary = value;
                NotifyPropertyChanged("FileSizeDictionary");
            }
        }

        

        /// <summary>
        /// Built anew on every read: each group becomes a DB_Group with its description and the Idx
        /// of each cube in tree order. For example, group "A" holding cubes 3 and 5 plus an empty
        /// group "B" gives [A:{3,5}, B:{}].
        /// </summary>
        public List<BoardSharedStructures.DBManagement.DB_Group> GroupList
        {
            get
            {
                // Purge runs first, so cubes marked for deletion are left out; reading this
                // property therefore also changes TempCubeGroups and the tree's change list.
                Purge();

                var res = new List<BoardSharedStructures.DBManagement.DB_Group>();

                foreach (Group<Cube> g in TempCubeGroups.AdvancedObservableDataModel.ObservableDataModel)
                {
                    BoardSharedStructures.DBManagement.DB_Group dbg = new BoardSharedStructures.DBManagement.DB_Group(g.Description);
                    res.Add(dbg);
                    foreach (Cube d in g.AdvancedObservableDataModel.ObservableDataModel)
                        dbg.Items.Add(d.Idx);
                }

                return res;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CubesConfigurationControl"/> class.
        /// </summary>
        public CubesConfigurationControl()
        {
            this.InitializeComponent();
            // The control is its own binding source, so XAML bindings to TempCubeGroups and
            // FileSizeDictionary resolve on this instance.
            DataContext = this;

            // The control itself is registered as recipient so that Dispose can unregister both
            // handlers; the first message rebuilds the tree, the second reloads the data
            // dictionary.
            Messenger.Default.Register<UpdateCubesTabMessage>(this, mess => UpdateWindow(null));
            Messenger.Default.Register<UpdateCubesTabDataDictionaryMessage>(this, mess => UpdateDataDictionary(null));
        }

        /// <summary>
        /// Removes every cube the tree has marked as Delete, both from the change list and from its
        /// group. Keys are collected first because removing entries while enumerating the
        /// dictionary's keys would throw.
        /// </summary>
        private void Purge()
        {
            var toRemove = new List<Cube>();

            foreach (Cube c in _cubeTreeListView.ItemsChangedList.Keys)
            {
                if (_cubeTreeListView.ItemsChangedList[c] == DBActionEnum.Delete)
                {
                    toRemove.Add(c);
                }
            }

            foreach (var c in toRemove)
            {
                _cubeTreeListView.ItemsChangedList.Remove(c);
                // GetGroup finds the group that currently holds the cube, and the cube is taken
                // out of that group's collection.
                TempCubeGroups.GetGroup(c).AdvancedObservableDataModel.ObservableDataModel.Remove(c);
            }
        }
        #region Abstract class implementation

        /// <summary>
        /// After the base behaviour, disables the main container and each of its UIElement
        /// children; the IsInitialized check skips this before the XAML parts exist.
        /// </summary>
        protected override void DisableGUI()
        {
            base.DisableGUI();
            if (IsInitialized)
            {
                _mainContainer.IsEnabled = false;
                foreach (var child in _mainContainer.Children)
                {
                    if (child is UIElement)
                        ((UIElement)child).IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Mirror of DisableGUI: re-enables the main container and each UIElement child once the
        /// control is initialized.
        /// </summary>
        protected override void EnableGUI()
        {
            base.EnableGUI();
            if (IsInitialized)
            {
                _mainContainer.IsEnabled = true;
                foreach (var child in _mainContainer.Children)
                {
                    if (child is UIElement)
                        ((UIElement)child).IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// The max-item check only warns: the groups are saved even after the warning is shown. The
        /// result tells whether a group save was sent.
        /// </summary>
        public override bool Save()
        {
            string warning = DBManagerUtils.CheckMaxItemConsistency(DataDictionary, DataDictionary.Entities_Flat);
            if (!String.IsNullOrEmpty(warning))
            {
                BoardMessageBox.Show(warning, "Save Warning", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            return SaveGroups();
        }

        public override bool SaveIsNeeded()
        {
            // Nothing is saved when the control is faulted, or when the dictionary has no groups
            // and the tree holds only the group UpdateWindow builds by itself.
            if (m_FaultedState) return false;
            // Reading GroupList runs Purge, so pending deletions are applied before the
            // comparison.
            var groups = GroupList;
            if (DataDictionary.CubeGroups.Count == 0 && groups.Count == 1 && (groups[0].Description == "Unassigned cubes" || groups[0].Description == "Main group")) return false;

            // In every other case a save is needed exactly when the rebuilt list differs from the
            // stored groups according to CompareObjects.
            return !BoardUtilities.Utils.CompareObjects(groups, DataDictionary.CubeGroups);
        }

        protected override void CleanUpOnError()
        {
            base.CleanUpOnError();

            // After an error the working tree is replaced by an empty container, so no stale
            // groups stay bound.
            TempCubeGroups = new GroupContainer<Cube, Group<Cube>>();
            TempCubeGroups.AdvancedObservableDataModel.ObservableDataModel.Clear();
        }




        /// <summary>
        /// When set, the next refresh does not scroll the tree list view back to its first item.
        /// </summary>
        private bool m_DoNotScrollTo0; 

        /// <summary>
        /// Rebuilds the tree from the data dictionary. For example, with stored group "Sales"
        /// listing {4, 9} where cube 9 no longer exists, and dictionary cubes 4 and 7: "Sales" gets
        /// a clone of cube 4, 9 is removed from the stored group's Items, and cube 7 goes into a
        /// new "Unassigned cubes" group. Sizes are then requested in the background, and the scroll
        /// position is reset unless an action asked to keep it.
        /// </summary>
        protected override void UpdateWindow(OperationCallback OnAfterUpdateDelegate)
        {
            // Stores the expanded state of each group before the refresh.
            ObservableCollection<BoardSharedStructures.Grouping.ITreeListViewItemContainer> originalObservableFlatDataModel = new ObservableCollection<BoardSharedStructures.Grouping.ITreeListViewItemContainer>();
            // The flat items are copied before the container is replaced, so each group's expanded
            // state can be restored by matching descriptions.
            if (TempCubeGroups != null)
                TempCubeGroups.AdvancedObservableDataModel.ObservableFlatDataModel.ToList().ForEach(x => originalObservableFlatDataModel.Add(x));

            TempCubeGroups = new GroupContainer<Cube, Group<Cube>>();
            // Records every cube placed into a stored group, so the later pass can find the cubes
            // that belong to none.
            List<int> cubeIdx = new List<int>(); // cube already in the container
            Group<Cube> uCube = null;
            foreach (var g in DataDictionary.CubeGroups)
            {
                #region Reassigning expanded states to the treelistview
                #region Creating new group or retrieving unassigned cubes group

                var cubeGroup = new Group<Cube>(g.Description);
                // A stored group with this exact description is reused as the unassigned group, so
                // leftover cubes join it instead of a second one being created.
                if (g.Description == "Unassigned cubes")
                    uCube = cubeGroup;
                this.TempCubeGroups.AdvancedObservableDataModel.ObservableDataModel.Add(cubeGroup);
                #endregion

                #region Find old corresponding group and reassigns its expanded state
                if (originalObservableFlatDataModel != null)
                {
                    // Any exception while matching, such as a flat item whose Data is not a
                    // Group<Cube> or no new item with that description, is swallowed, and the
                    // group keeps its default expanded state.
                    try
                    {
                        var oldcubeGroup = originalObservableFlatDataModel.Where(x => (x.Data as Group<Cube>).Description == cubeGroup.Description).FirstOrDefault();
                        if (oldcubeGroup != null)
                        {
                            // Copy the expanded state from the old to the new UI element.
                            TempCubeGroups.AdvancedObservableDataModel.ObservableFlatDataModel.Where(x => (x.Data as Group<Cube>).Description == (oldcubeGroup.Data as Group<Cube>).Description).FirstOrDefault().IsExpanded = oldcubeGroup.IsExpanded;
                        }
                    }
                    catch { }
                }
                #endregion
                #endregion

                #region Adds still existing Cube to their corresponding groups (Takes into account cubes removed from DD and not from the group)

                var okeys = new List<int>(); // cube in the current group but not existing in the DataDictionary anymore.
                foreach (var cId in g.Items)
                {
                    // Only positive indices are looked up; zero or negative ones are skipped and
                    // stay in Items.
                    if (cId > 0)
                    {
                        // The tree holds a clone rather than the dictionary's own cube object; a
                        // null result is treated as a cube that is no longer in the dictionary.
                        var dupCube = BoardUtilities.Cloner.Clone<Cube>(DataDictionary.GetCube(cId));
                        if (dupCube != null)
                        {
                            cubeIdx.Add(cId);
                            cubeGroup.AdvancedObservableDataModel.ObservableDataModel.Add(dupCube);
                        }
                        else
                        {
                            // cube doesn't exist -> add it to a list that will be removed after.
                            okeys.Add(cId);
                        }
                    }
                }
                #endregion
                #region Removes from the loop those non existing cubes so it doesn't break.
                // Removal waits until the Items loop has finished, because changing g.Items while
                // enumerating it would throw; note that this edits the dictionary's stored group.
                foreach (var k in okeys)
                {
                    g.Items.Remove(k);
                }
                #endregion
            }

            #region Adds non yet added cubes in an Unassigned group.
            // Cubes listed in no group are added as the dictionary's own objects, not as clones.
            foreach (var c in DataDictionary.Cubes)
            {
                var cId = c.Idx;
                if (!cubeIdx.Contains(cId))
                {
                    // Cube not in any cube group
                    if (uCube == null)
                    {
                        uCube = new Group<Cube>("Unassigned cubes");
                        TempCubeGroups.AdvancedObservableDataModel.ObservableDataModel.Add(uCube);
                    }
                    uCube.AdvancedObservableDataModel.ObservableDataModel.Add(c);
                }
            }

            // if TempCubeGroups is still empty: create a Main group.
            if (TempCubeGroups.AdvancedObservableDataModel.Count == 0)
                TempCubeGroups.AdvancedObservableDataModel.ObservableDataModel.Add(new Group<Cube>("Main group"));
            #endregion

            // Raised again because the container was filled after the setter had already notified.
            NotifyPropertyChanged("TempCubeGroups");

            // Sizes are fetched off the UI thread, and only the formatted size from the First part
            // of each pair is kept, keyed by cube index.
            BoardDoWorkEventHandler<object, GenericSerializableHashtable<int, TypedPair<CubeSize, CubesLoadedPeriodsType>>> BGWork =
                (object o, DoWorkEventArgs<object, GenericSerializableHashtable<int, TypedPair<CubeSize, CubesLoadedPeriodsType>>> workEvents) =>
                    {
                        workEvents.Result = BoardServerInterface.BoardServerInterface.CubeSizesAndPeriodsRequest(CurrentDatabase);
                    };
            RunWorkerCompletedDelegate<GenericSerializableHashtable<int, TypedPair<CubeSize, CubesLoadedPeriodsType>>> BGDone =
                result =>
                {
                    // A null response clears the table; the getter then hands out a fresh empty
                    // one.
                    if (result == null)
                    {
                        FileSizeDictionary = null;
                        return;
                    }
                    var tempDict = new GenericSerializableHashtable<int, string>();
                    foreach (int key in result.Keys)
                        tempDict.Add(key, result[key].First.FormattedSize);
                    FileSizeDictionary = tempDict;
                };
            LaunchBackgroundWorker(BGWork, BGDone, null);

            // Scrolls to the first item only on the UI thread, when items exist and no action
            // asked to keep the position; the flag is then reset, so it holds for a single
            // refresh.
            if (_cubeTreeListView.Dispatcher.CheckAccess() && _cubeTreeListView.Items.Count > 0 && (!m_DoNotScrollTo0))
                _cubeTreeListView.ScrollIntoView(_cubeTreeListView.Items[0]);

            m_DoNotScrollTo0 = false;

            base.UpdateWindow(OnAfterUpdateDelegate);
        }
        #endregion

        #region Command handlers

        private void Delete_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // Command handlers take the cube from the sender's Tag; a missing tag or one that is
            // not a Cube does nothing.
            var cube = ((FrameworkElement)sender).Tag as Cube;
            if (cube != null)
                DeleteCube(cube);
        }

        private void Clear_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var cube = ((FrameworkElement)sender).Tag as Cube;
            if (cube != null)
                Clear(cube);
        }

        private void Options_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var cube = ((FrameworkElement)sender).Tag as Cube;
            // Expression cubes get no options dialog.
            if (cube != null && !cube.IsExpression)
            {
                var cocc = new CubeOptionsControl(CurrentDatabase, cube);
                var mw = new BoardModalWindow(cocc, cocc.GetClosingButtons()) { Title = cube.Extended };
                mw.ShowDialog();
            }
        }

        private void OpenCube_Click(object sender, RoutedEventArgs e)
        {
            var cube = ((FrameworkElement)sender).Tag as Cube;
            OpenCubeVersionWindow(cube);
        }

        /// <summary>
        /// Medium sparsity and medium versioning are the defaults applied before the versions
        /// dialog opens.
        /// </summary>
        private void SetDefaultValuesForSparsityAndVersionLevel(Cube cube)
        {
            cube.SparsityLevel = CubeSparsityLevel.MEDIUM_SPARSITY;
            cube.VersioningLevel = CubeVersioningLevel.MEDIUM_VERSIONING;
        }

        /// <summary>
        /// Ignores null and expression cubes. When BigDataMode is 0, sparsity and versioning are
        /// reset to medium before the dialog is shown.
        /// </summary>
        private void OpenCubeVersionWindow(Cube cube)
        {
            if (cube == null || cube.IsExpression) return;

            if(cube.BigDataMode == 0)
            {
                SetDefaultValuesForSparsityAndVersionLevel(cube);
            }
            var cvcc = new CubeVersionsConfigurationControl(cube, this);
            var mw = new BoardModalWindow(cvcc, cvcc.GetClosingButtons()) { Title = Localize.Me("Cube Versions") };
            // An Idx below 1 marks a cube not yet defined on the server; if its dialog is
            // cancelled, the cube is removed from the first group that holds it, which undoes the
            // insertion into the tree.
            if (cube.Idx < 1) // new cube
                mw.WindowClosed += (sender2, args2) =>
                {
                    if (args2.ClickedClosingButton == cvcc.CancelButton)
                    {
                        foreach (var group in TempCubeGroups.AdvancedObservableDataModel.ObservableDataModel)
                        {
                            if (group.AdvancedObservableDataModel.ObservableDataModel.Contains(cube))
                            {
                                // delete cube.
                                group.AdvancedObservableDataModel.ObservableDataModel.Remove(cube);
                                break;
                            }
                        }
                    }
                };
            // The close handler is attached before the dialog is shown, so the cancel case is
            // always seen.
            mw.ShowDialog();

        }

        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            ClearAll();
        }
        #endregion

        #region WPF routed events handlers

        /// <summary>
        /// Ignores other events and CloneIn drops. For CloneOrCutIn, the cube at DestinationIndex,
        /// checked to be in range first, has its ROLAP versions erased and is defined on the server
        /// with empty versions.
        /// </summary>
        private void Cubes_DragAndDrop(object sender, RoutedEventArgs e)
        {
            if (!(e is DragAndDropEventArgs)) return;

            var ddea = (DragAndDropEventArgs)e;

            if (ddea.DragAndDropAction == DragAndDropActionEnum.CloneIn)
                return;

            // Only focus on CloneOrCutIn
            if (!GenericCheckers<Cube>.CheckListIndex(ddea.Destination, ddea.DestinationIndex)) return;

            Cube cube = ddea.Destination[ddea.DestinationIndex];
            if (cube == null) return;

            if (ddea.DragAndDropAction == DragAndDropActionEnum.CloneOrCutIn)
            {
                // Erase cube versions in case the user simply drags a cube from one group to another -> doesn't consider the original drag from rolap to group a cut & paste operation.
                CubeVersionsConfigurationControl.EraseRolapVersions(cube);
                AddCube(cube, CubeVersionsCreationMode.EMPTY, null);
            }
        }

        private void Cubes_ItemInserted(object sender, ItemChangedEventArgs<Cube> e)
        {
            // A cube inserted into the tree opens its versions dialog at once; for a new cube,
            // cancelling removes it again.
            OpenCubeVersionWindow(e.ItemChanged);
        }
        #endregion

        #region Service calls

        /// <summary>
        /// Returns true when the first SaveIsNeeded check finds changes; the request itself goes
        /// through SaveGroupsSync, which checks again before sending.
        /// </summary>
        private bool SaveGroups()
        {
            if (SaveIsNeeded())
            {
                SaveGroupsSync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the current GroupList with a direct call to CubeGroupsDefine on the calling
        /// thread.
        /// </summary>
        private bool SaveGroupsSync()
        {
            if (SaveIsNeeded())
            {
                BoardServerInterface.BoardServerInterface.CubeGroupsDefine(CurrentDatabase, GroupList);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks for confirmation, then keeps the scroll position, disables the GUI and saves
        /// pending group changes. Success reloads the data dictionary; failure shows an error and
        /// re-enables the GUI.
        /// </summary>
        private void DeleteCube(Cube toDelete)
        {
            if (BoardMessageBox.Show("Are you sure you want to delete this cube (this operation cannot be undone)?", "Delete Cube", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            m_DoNotScrollTo0 = true;

            DisableGUI();

            // The groups are saved first, so the server holds the current layout before the delete
            // arrives.
            SaveGroupsSync();

            // Remove cube from a copy of the groups sent along with the delete request
            var groups = BoardUtilities.Cloner.Clone<List<BoardSharedStructures.DBManagement.DB_Group>>(GroupList);
            foreach (var group in groups)
            {
                if (group.Items.Contains(toDelete.Idx))
                {
                    group.Items.Remove(toDelete.Idx);
                    break;
                }
            }

            var currentTask = new BoardBackgroundWorker<object, ServerResponse>();
            currentTask.DoWork += (object o, DoWorkEventArgs<object, ServerResponse> workEvents) =>
            {
                workEvents.Result = BoardServerInterface.BoardServerInterface.CubeDelete(CurrentDatabase, toDelete.Name, groups);
            };
            currentTask.RunWorkerCompleted += (param0, param1) =>
            {
                UpdateDataDictionary(null);
            };

            currentTask.RunWorkerFailed += (param0, param1) =>
            {
                BoardMessageBox.Show("Cannot delete cube.", "Internal Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                EnableGUI();
            };

            currentTask.RunWorkerAsync();
        }

        /// <summary>
        /// Captures GroupList on the calling thread before the worker starts, so the background
        /// define uses the layout as it is at that moment. When it completes, the dictionary is
        /// reloaded with onAfterUpdate and the cube analysis runs on newCube.
        /// </summary>
        public void AddCube(Cube newCube, CubeVersionsCreationMode versionsCreationMode, OperationCallback onAfterUpdate)
        {
            m_DoNotScrollTo0 = true;
            var groups = GroupList;
            BoardDoWorkEventHandler<object, object> BGWork =
                (sender, args) =>
                    {
                        // define cube
                        ServiceLocator.BoardServerService.CubeDefine(CurrentDatabase, newCube, versionsCreationMode, groups, false, false);
                    };
            RunWorkerCompletedDelegate<object> BGDone = (result) =>
                {
                    UpdateDataDictionary(onAfterUpdate);
                    BoardClientLibrary.CubeAnalyzer.RunAnalysis(DataDictionary, newCube, false);
                };
            LaunchBackgroundWorker(BGWork, BGDone, null);
        }

        /// <summary>
        /// Asks for confirmation, saves the groups, then clears the cube and fetches sizes in the
        /// same worker, so the size column reflects the cleared cube.
        /// </summary>
        private void Clear(Cube cube)
        {
            if (BoardMessageBox.Show("Are you sure you want to clear this cube (this operation cannot be undone)?", "Clear Cube", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            m_DoNotScrollTo0 = true;

            SaveGroupsSync();
            BoardDoWorkEventHandler<object, GenericSerializableHashtable<int, TypedPair<CubeSize, CubesLoadedPeriodsType>>> BGWork =
                    (object o, DoWorkEventArgs<object, GenericSerializableHashtable<int, TypedPair<CubeSize, CubesLoadedPeriodsType>>> workEvents) =>
                    {
                        ServiceLocator.BoardServerService.ClearCube(CurrentDatabase, cube.Name, false, (ClientFilters)null);
                        workEvents.Result = BoardServerInterface.BoardServerInterface.CubeSizesAndPeriodsRequest(CurrentDatabase);
                    };
            RunWorkerCompletedDelegate<GenericSerializableHashtable<int, TypedPair<CubeSize, CubesLoadedPeriodsType>>> BGDone =
                result =>
                {
                    if (result == null)
                    {
                        FileSizeDictionary = null;
                    }
                    else
                    {
                        var tempDict = new GenericSerializableHashtable<int, string>();
                        foreach (int key in result.Keys)
                            tempDict.Add(key, result[key].First.FormattedSize);
                        FileSizeDictionary = tempDict;
                    }

                    // The dictionary is reloaded whether or not sizes came back.
                    UpdateDataDictionary(null);
                };
            LaunchBackgroundWorker(BGWork, BGDone, null);
        }

        /// <summary>
        /// The dialog offers a page size, starting from the dictionary's PageSize; only the OK
        /// button triggers the group save and the clear-all request with the selected page size.
        /// </summary>
        private void ClearAll()
        {
            var cc = new ClearAllBox(Localize.Me("Are you sure you want to clear all cubes?\r\nPlease note that this operation cannot be undone."), DataDictionary.PageSize);
            var mw = new BoardModalWindow(cc, new[] { cc.OkButton, cc.CancelButton }) { Title = Localize.Me("Clear All") };
            mw.WindowClosed += delegate(object s1, DialogCloseEventArgs args)
            {
                if (args.ClickedClosingButton == cc.OkButton)
                {
                    SaveGroupsSync();
                    BoardDoWorkEventHandler<object, ServerResponse> BGWork =
                        (object o, DoWorkEventArgs<object, ServerResponse> workEvents) =>
                            {
                                workEvents.Result = BoardServerInterface.BoardServerInterface.CubesClearAllAction(CurrentDatabase, cc.SelectedPageSizeEnum);
                            };
                    RunWorkerCompletedDelegate<ServerResponse> BGDone =
                        param => UpdateDataDictionary(null);
                    LaunchBackgroundWorker(BGWork, BGDone, null);
                }
            };
            mw.ShowDialog(false);
        }

        /// <summary>
        /// Unlike AddCube, pending group changes are saved first, and the cube is then defined with
        /// the group list read after that save.
        /// </summary>
        public void SaveCube(Cube cube, CubeVersionsCreationMode versionsCreationMode, OperationCallback onAfterUpdate)
        {
            m_DoNotScrollTo0 = true;
            SaveGroupsSync();
            var groups = GroupList;
            BoardDoWorkEventHandler<object, object> BGWork =
                (param0, param1) =>
                {
                    ServiceLocator.BoardServerService.CubeDefine(CurrentDatabase, cube, versionsCreationMode, groups, false, false);
                };
            RunWorkerCompletedDelegate<object> BGDone = (result) =>
                {
                    UpdateDataDictionary(onAfterUpdate);
                    CubeAnalyzer.RunAnalysis(DataDictionary, cube, false);
                };
            LaunchBackgroundWorker(BGWork, BGDone, null);
        }
        #endregion


        #region For Help
        /// <summary>
        /// This control shows no footer buttons.
        /// </summary>
        public override System.Windows.Controls.Button[] GetFooterButtons()
        {
            return new System.Windows.Controls.Button[0];
        }

        /// <summary>
        /// No closing buttons either, so the host gets empty arrays.
        /// </summary>
        public override System.Windows.Controls.Button[] GetClosingButtons()
        {
            return new System.Windows.Controls.Button[0];
        }

        protected override void InitializeButtons()
        {
        }
        #endregion

        /// <summary>
        /// Unregisters both message types, so the messenger no longer calls into a disposed
        /// control.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Messenger.Default.Unregister<UpdateCubesTabMessage>(this);
            Messenger.Default.Unregister<UpdateCubesTabDataDictionaryMessage>(this);
        }

        private void SetVariance_OnClick(object sender, ExecuteRoutedEventArgs e)
        {
            // The cast requires the sender to be a Ribbon Button whose Tag is a Cube.
            Cube sourceCube = (Cube)((ActiproSoftware.Windows.Controls.Ribbon.Controls.Button)sender).Tag;
            var cvcc = new CubeVarianceConfigurationControl(CurrentDatabase, sourceCube);
            var mw = new BoardModalWindow(cvcc, cvcc.GetClosingButtons()) { Title = sourceCube.Extended };
            mw.ShowDialog();
            // Runs after the modal dialog closes, so bindings reread the cube's variance modes
            // with any changes made there.
            sourceCube.NotifyChanged("VarianceModeList");
        }
        
        
    }
}
