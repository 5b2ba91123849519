/*
 * Supplies the entity tree items for the entity details control. On every read, Entities fetches
 * the selected database's data dictionary from the server and asks the model for the new and
 * merged entities. The constructor subscribes to RefreshValetModelMessage, so each renew broadcast
 * re-raises Entities and bindings read the list again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BoardClientLibrary.Valet;
using ValetSharedStructures;
using GalaSoft.MvvmLight;
using BoardSharedStructures;
using GalaSoft.MvvmLight.Messaging;
using BoardUtilities.Globalization;
namespace ValetUI
{
    public class SummaryEntityDetailsViewModel : ViewModelBase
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
        /// Return a list with all the new and merged entities for the model
        /// </summary>
        public List<EntityTreeItem> Entities
        {
            get
            {
                // Makes a server call on each read, so every refresh notification reflects the
                // server's current dictionary.
                DataDictionary dataDictionary = ServerCallService.Service.GetDataDictionary(Model.SelectedDatabase);
                return Model.GetNewAndMergedEntities(dataDictionary);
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

        public SummaryEntityDetailsViewModel( BoardClientLibrary.Valet.ValetModel model)
        {
            // Registers with the default messenger, which calls RefreshValetModel for each
            // broadcast the processing result view model sends.
            Messenger.Default.Register<RefreshValetModelMessage>(this, mess => RefreshValetModel());
            Model = model;
        }

        #endregion
        
        #region UI Methods

        private void RefreshValetModel()
        {
            RaisePropertyChanged(() => Entities);
        }

        #endregion
    }
}
