using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Security;
using GalaSoft.MvvmLight;
using BoardUtilities;
using System.Windows.Markup;
using BoardSharedStructures;
using GalaSoft.MvvmLight.Threading;
using BoardSharedStructures.Resources.DB_Manager_Resources.ViewModel;
using System.Windows;
using System.Linq.Expressions;
using GalaSoft.MvvmLight.CommandWpf;
using BoardSharedStructures.Static_Objects_and_Exstensions;

namespace EvvaRex.DB_Manager
{
    public abstract partial class BeamScenarioViewModelBase : ViewModelBase
    {
        /// <summary>
        /// hash of the original database to check if any change to the database was made
        /// </summary>
        private string originalModelHash;

        /// <summary>
        /// The current database of the scenario.
        /// </summary>
        public abstract string CurrentDatabase { get; set; }

        /// <summary>
        /// Gets or sets the name of the scenario.
        /// </summary>
        public abstract string Name { get; set; }

        public abstract CoreLayout CoreLayout { get; }

        #region Beam Blocks

        /// <summary>
        /// Blokcs that are associated to Beams.
        /// </summary>
        private ObservableCollection<BeamBlockViewModel> _blocks;

        /// <summary>
        /// Blokcs that are associated to Beams.
        /// </summary>
        public ObservableCollection<BeamBlockViewModel> BeamBlocks
        {
            get
            {
                // Created on first read, so BeamBlocks is never null unless a caller sets it to
                // null.
                return _blocks ?? (_blocks = new ObservableCollection<BeamBlockViewModel>());
            }
            set
            {
                _blocks = value;
                RaisePropertyChanged(() => BeamBlocks);
            }
        }

        /// <summary>
        /// Deletes the selected beam. 
        /// </summary>
        public RelayCommand<BeamBlockViewModel> DeleteBeamBlock
        {
            get;
            private set;
        }

        protected abstract void UpdateBeamBlocks(List<Block> BlocksDisplayTable);

        #endregion Beam Blocks

        public RelayCommand<int> OpenBlockWindowCommand { get; private set; }

        /// <summary>
        /// Constructor of BeamScenarioViewModelBase
        /// </summary>
        public BeamScenarioViewModelBase() : base()
        {
            OpenBlockWindowCommand = new RelayCommand<int>(p => OpenBlockWindow(p));
            DeleteBeamBlock = new RelayCommand<BeamBlockViewModel>(DeleteThisBeamBlock);
        }


        /// <summary>
        /// This method is to identify if a save is needed
        /// </summary>
        /// <returns><see langword="true"/> if a save is needed to preserve the DB consistency; otherwise <see langword="false"/></returns>
        public virtual bool IsSaveNeed()
        {
            // Default is "no save needed"; derived models override this, usually by calling the
            // protected overload with their model.
            return false;
        }


        /// <summary>
        /// Gives true until CalculateHash has recorded a baseline, because the stored hash is still
        /// null.
        /// </summary>
        protected bool IsSaveNeed(Object Model)
        {
            //check if changes are made to the scenario model to identify if a save is needed
            return (originalModelHash != CreateHash(Model));
        }

        protected void CalculateHash(object Model)
        {
            //calculate the hash of the model
            originalModelHash = CreateHash(Model);
        }

        private string CreateHash(object Model)
        {
            // The model is hashed through its XAML serialization, so only what XamlWriter writes
            // counts as a change, and the model must be serializable by XamlWriter or this throws.
            string objectString = XamlWriter.Save(Model);
            string objectHash = Utils.ComputeHash(objectString, "SHA1", new byte[] { 0x00 });
            return objectHash;
        }

        public void OpenBlockWindow(int SelectedIndex)
        {
            // The update runs only from the BlockWindow OK callback, so cancelling leaves
            // BeamBlocks unchanged.
            ServiceLocator.DialogService.ShowBlockWindow(SelectedIndex, new BoardSharedStructures.DataViewLayout { CoreLayout = CoreLayout }, false, false, () =>
            {
                // Called from the BlockWindow OKButton
                UpdateBeamBlocks(CoreLayout.BlocksDisplayTable);
            });
        }

        /// <summary>
        /// Updates the <see cref="BeamBlocks" /> list with the given table.
        /// </summary>
        public void UpdateBeamBlocks(List<Block> BlocksDisplayTable, Func<Block, int, BeamBlockViewModel> itemFactory)
        {
            if (BlocksDisplayTable != null)
            {
                for (var i = 0; i < BlocksDisplayTable.Count; i++)
                {
                    var block = BlocksDisplayTable[i];
                    // Matching is by block ID, and any placeholder matches any other placeholder,
                    // so there is at most one placeholder entry. Existing entries are updated in
                    // place; new ones are inserted at the table position, or appended when the list
                    // is shorter. Entries missing from the
                    // table are never removed.
                    var current = BeamBlocks.FirstOrDefault(bl => bl.Block.ID == block.ID || (bl.Block is PlaceholderBlock && block is PlaceholderBlock));
                    if (current != null)
                        current.Block = block;
                    else
                        BeamBlocks.Insert(Math.Min(i, BeamBlocks.Count), itemFactory(block, i));
                }
            }
        }

        /// <summary>
        /// Realigns CoreLayout with CurrentDatabase when the two differ; it does nothing when they
        /// already match.
        /// </summary>
        protected void TryToRestoreCoreLayout()
        {
            // Sometimes (Insert Block window => Database menu => Open DB Manager => Aggregate...
            // => Select Blocks from Spreadsheet => ...Don't Save) is called before the Board.CoreLayout.SetNewDatabaseWithoutResetting(currDB).
            // In that case Board.CurLayout.CoreLayout != Board.CoreLayout
            // (and the second is a dummy layout created in order to load the currDB, while the first is still not empty). 
            // The following code is intended to solve that issue.
            if (CoreLayout.DatabaseName != CurrentDatabase)
                CoreLayout.SetNewDatabaseWithoutResetting(CurrentDatabase);
        }
    }

}
