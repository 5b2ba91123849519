/*
 * Runs database-manager operations on cubes and entities of the database named in CurrentDatabase,
 * and acts as the owner that a cube versions configurator dialog calls back to save a cube. Every
 * public operation goes through ExecuteDBManagerAction, which takes a lock, checks for a new data
 * dictionary, runs the work and releases the lock. The open and create calls first store the group
 * and the two beam flags in fields, then show the dialog with this helper as owner. The dialog's
 * AddCube or SaveCube reads those fields, defines the cube on the server in the background and
 * raises WindowsUpdated when done.
 */
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TelriVio
{
    public class DBManagerHelper : ICubeVersionsOwner
    {
        public DBManagerHelper(string currentDb)
        {
            CurrentDatabase = currentDb;
        }
        public string CurrentDatabase { get; set; }

        public event SimpleEvent WindowsUpdated;

        protected void ExecuteDBManagerAction(Action task)
        {
            // If the lock manager refuses the lock, the task is skipped and nothing is reported to
            // the caller.
            if (!LockManager.Current.AddDbManager(CurrentDatabase, BoardCapsuleManager.DbManagerLockType.Whatever, 0))
                return;
            try
            {
                // Runs under the lock and before the task, so the task starts only after this
                // check returns.
                ServiceLocator.BoardServerService.CheckIfThereIsANewDataDictionary(CurrentDatabase);
                task();
            }
            finally
            {
                // Placed in finally, so the lock is released even when the check or the task
                // throws.
                LockManager.Current.RemoveDbManager(CurrentDatabase, BoardCapsuleManager.DbManagerLockType.Whatever, 0);
            }
        }

        public void OpenCubeInDBManager(int CubeIdx, bool beamCalling = false, bool beamAutocomplete = false)
        {
            _beamCalling = beamCalling;
            _beamAutocomplete = beamAutocomplete;
            // Clearing the group means a cube saved from this dialog is not added to any cube
            // group in SaveCube.
            _group = null;

            ExecuteDBManagerAction(() => {
                Cube cube = BoardContext.Current.GetDataDictionary(CurrentDatabase).GetCube(CubeIdx);
                if (cube != null)
                    ServiceLocator.DialogService.ShowCubeVersionsConfigurator(cube, this);
            });
        }

        public void DBManagerClearCube(int CubeIdx, bool useFilters = false, ClientFilters filters = null, bool showMessage = true)
        {
            ExecuteDBManagerAction(() =>
            {
                Cube cube = BoardContext.Current.GetDataDictionary(CurrentDatabase).GetCube(CubeIdx);
                if (cube != null)
                {
                    // With showMessage false the cube is cleared without asking; otherwise any
                    // answer other than Yes leaves it untouched.
                    if (showMessage && ServiceLocator.MessageBoxService.Show("Are you sure you want to clear this cube (this operation cannot be undone)?", "Clear Cube",
                                 MessageBoxButton.YesNo, MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                        return;

                    ServiceLocator.BoardServerService.ClearCube(CurrentDatabase, cube.Name, useFilters, filters);
                }
            });
        }

        public void DBManagerClearCubes(List<string> cubes, bool useFilters, ClientFilters filters)
        {
            ExecuteDBManagerAction(() =>
            {
                if (ServiceLocator.MessageBoxService.Show("Are you sure you want to clear this cubes (this operation cannot be undone)?", "Clear Cubes",
                             MessageBoxButton.YesNo, MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                    return;

                ServiceLocator.BoardServerService.ClearCubes(CurrentDatabase, useFilters, filters, cubes);
            });
        }

        public void DBManagerClearEntity(int EntityIdx)
        {
            ExecuteDBManagerAction(() =>
            {
                Entity entity = BoardContext.Current.GetDataDictionary(CurrentDatabase).GetEntity(EntityIdx);  
                if (entity != null)
                {
                    if (ServiceLocator.MessageBoxService.Show("Are you sure you want to clear this entity?\r\nEvery cube version structured by this entity will be cleared.", "Clear",
                                 MessageBoxButton.YesNo, MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                        return;

                    ServiceLocator.BoardServerService.ClearEntity(CurrentDatabase, string.Empty, string.Empty, entity.Idx);
                }
            });
        }

        string _group;
        bool _beamAutocomplete;
        bool _beamCalling;
        Cube _cube;

        public Cube CreateNewCubeInDBManager(string group, bool beamCalling, bool beamAutocomplete)
        {
            _beamCalling = beamCalling;
            _beamAutocomplete = beamAutocomplete;
            _group = group;
            Cube newCube = new Cube();
            ExecuteDBManagerAction(() =>
            {
                if (newCube != null)
                    ServiceLocator.DialogService.ShowCubeVersionsConfigurator(newCube, this);
            });
            // _cube is set by SaveCube and is not reset here, so this returns the new cube only if
            // SaveCube ran during the dialog call, and otherwise whatever an earlier save left, or
            // null.
            return _cube;
        }

        #region ICubeVersionsOwner Members

        public void AddCube(Cube cube, CubeVersionsCreationMode versionsCreationMode, OperationCallback onAfterUpdate)
        {
            SaveCube(cube, versionsCreationMode, onAfterUpdate);
        }

        public void SaveCube(Cube cube, CubeVersionsCreationMode versionsCreationMode, OperationCallback onAfterUpdate)
        {
            // The group is matched by substring of its description, so _group "Sales" finds a
            // group described as "Regional Sales". When no description contains it, a new group is
            // created and added to the dictionary's groups before the cube's Idx is appended to
            // its items.
            if (!string.IsNullOrEmpty(_group))
            {
                var grp = DataDictionary.CubeGroups.FirstOrDefault(gr => gr.Description.Contains(_group));
                if (grp == null)
                {
                    grp = new DB_Group(_group);
                    DataDictionary.CubeGroups.Add(grp);
                }
                grp.Items.Add(cube.Idx);
            }
            _cube = cube;
            BoardUtilities.MouseManager.SetWait();
            // The server definition runs on a background worker while the wait cursor is shown.
            // Both the success and the error callbacks reset the cursor, and only the success
            // callback raises WindowsUpdated and runs the cube analysis.
            ServiceLocator.BackgroundWorkerService.Execute<object, object>(null, args =>
            {
                ServiceLocator.BoardServerService.CubeDefine(CurrentDatabase, cube, versionsCreationMode, DataDictionary.CubeGroups, _beamCalling, _beamAutocomplete);
                return null;
            }, res =>
            {
                MouseManager.SetToNull();
                if (WindowsUpdated != null)
                    WindowsUpdated(this, EventArgs.Empty);
                CubeAnalyzer.RunAnalysis(DataDictionary, cube, false);
            }, ex =>
            {
                MouseManager.SetToNull();
                ServiceLocator.MessageBoxService.Show("The cube could not be saved.", "Save Cube",
                             MessageBoxButton.OK, MessageBoxImage.Error);
            });
        }

        #endregion

        /// <summary>
        /// Looked up again on every access, so it follows changes to CurrentDatabase.
        /// </summary>
        public DataDictionary DataDictionary
        {
            get { return BoardContext.Current.GetDataDictionary(CurrentDatabase); }
        }
    }
}
