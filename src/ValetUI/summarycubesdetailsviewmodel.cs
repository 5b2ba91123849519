/*
 * Supplies the cube list for the cube details control. On every read, Cubes asks the server for
 * the data dictionary of the selected database and passes it to the model to get the new and
 * merged cubes. The constructor subscribes to RefreshValetModelMessage, so each renew broadcast
 * re-raises Cubes and bindings fetch the list again; Cleanup unsubscribes.
 */
using System;
using System.Collections.Generic;
using BoardClientLibrary.Valet;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using BoardSharedStructures;
using BoardUtilities.Globalization;
namespace ValetUI
{
    public class SummaryCubesDetailsViewModel : ViewModelBase
    {
        #region Variables

        private BoardClientLibrary.Valet.ValetModel _model;

        #endregion

        #region Properties

        public BoardClientLibrary.Valet.ValetModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        /// <summary>
        /// Return a list with all the new and merged cubes for the model
        /// </summary>
        public List<CubeClass> Cubes
        {
            get
            {
                // Fetched from the server on each read, so every refresh notification re-queries
                // the server instead of reusing m_DataDictionary.
                DataDictionary dataDictionary = ServerCallService.Service.GetDataDictionary(Model.SelectedDatabase);
                return Model.GetNewAndMergedCubes(dataDictionary);
            }
        }

        private DataDictionary m_DataDictionary;
        /// <summary>
        /// Caches the dictionary after the first fetch. A null or empty SelectedDatabase throws a
        /// localized error instead.
        /// </summary>
        private DataDictionary DataDictionary
        {
            get
            {
                if (String.IsNullOrEmpty(Model.SelectedDatabase))
                {
                    throw new Exception(Localize.Me("No db selected"));
                }

                if (m_DataDictionary == null)
                {
                    m_DataDictionary = ServerCallService.Service.GetDataDictionary(Model.SelectedDatabase);
                }

                return m_DataDictionary;
            }
        }

        #endregion

        // CONSTRUCTOR
        #region Constructors

        public SummaryCubesDetailsViewModel(BoardClientLibrary.Valet.ValetModel model)
        {
            // Subscribes before Model is set; the subscription lasts until Cleanup.
            Messenger.Default.Register<RefreshValetModelMessage>(this, mess => RefreshValetModel());
            Model = model;
        }

        #endregion

        #region UI Methods

        private void RefreshValetModel()
        {
            RaisePropertyChanged(() => Cubes);
        }

        public override void Cleanup()
        {
            base.Cleanup();
            Messenger.Default.Unregister<RefreshValetModelMessage>(this);
        }
        #endregion
    }
}
