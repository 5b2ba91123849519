/*
 * Supplies the data discovery view with the cube list and the entity tree of the selected
 * database. Both come from a data dictionary fetched from the server. When a
 * RefreshValetModelMessage arrives, change notifications make the view read them again. The
 * Messenger subscription made in the constructor lasts until Cleanup.
 */
namespace ValetUI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight;

    using GalaSoft.MvvmLight.Command;
    using BoardClientLibrary.Valet;
    using BoardSharedStructures;
    using BoardUtilities;

    public class DataDiscoveryViewModel : ValetViewModelBase
    {
        private ValetModel _model;
        private DataDictionary m_DataDictionary;
        private string m_selectedDataBase = string.Empty;

        /// <summary>
        /// The model.
        /// </summary>
        public ValetModel Model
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

        public List<CubeClass> Cubes
        {
            get
            {
                return Model.GetCubeList(DataDictionary);
            }            
        }

        private DataDictionary DataDictionary
        {
            get
            {
                // If no database is selected, reading Cubes throws here instead of asking the
                // server.
                if (string.IsNullOrEmpty(Model.SelectedDatabase))
                {
                    throw new Exception(BoardUtilities.Globalization.Localize.Me("No db selected")); 
                }
                else if (m_DataDictionary == null || m_selectedDataBase != Model.SelectedDatabase)
                {
                    m_DataDictionary = ServerCallService.Service.GetDataDictionary(Model.SelectedDatabase);
                    m_selectedDataBase = Model.SelectedDatabase;
                }

                return m_DataDictionary;
            }
        }
        public List<DataDiscoveryEnt> Entities
        {
            get
            {
                BoardUtilities.MouseManager.SetWait();
                // This path asks the server for the dictionary on every read instead of using the
                // cached property. Each wrapper's initializer writes its default include flag into
                // the model's ReportEntities.
                List<DataDiscoveryEnt> entcol = Model.GetEntitiesTree(ServerCallService.Service.GetDataDictionary(Model.SelectedDatabase)).Select(
                    entcl => new DataDiscoveryEnt(Model) { EntityClass = entcl, IncludeInReport = DetermineInclude((BoardClientLibrary.Valet.EntityTreeItem)entcl) }).ToList();
                BoardUtilities.MouseManager.SetToNull();

                return entcol;
            }
        }

        public static bool DetermineInclude(EntityTreeItem ent)
        {
            // Only lt counts as excluded, and every other merge type is included by default.
            return ent.MergeType != MergeTypeEnum.lt;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The model.</param>
        public DataDiscoveryViewModel(ValetModel model)
        {
            Model = model;
            Messenger.Default.Register<RefreshValetModelMessage>(this, (mess) => RefreshValetModel());
        }

        private void RefreshValetModel()
        {
            // Raising these makes bound views re-read the getters, which fetches the entity tree
            // again and resets every include flag to its default.
            RaisePropertyChanged(() => Entities);
            RaisePropertyChanged(() => Cubes);
            RaisePropertyChanged(() => Model);
        }    

        public override void Cleanup()
        {
            base.Cleanup();
            Messenger.Default.Unregister<RefreshValetModelMessage>(this);
        }        

        protected override bool IsFormValid()
        {
            return true;
        }
    }
}
