/*
 * Shows counts of new and merged cubes, entities and relationships for a valet model. Each time
 * Model is set, and on every RefreshValetModelMessage, it fetches the data dictionary for the
 * model's selected database from ServerCallService, passes both to ManageNewAndMergedCounts and
 * copies the returned summary into the bindable counts. The constructor registers for the message
 * before setting Model, and Cleanup unregisters.
 */
using BoardClientLibrary.Properties;
using BoardClientLibrary.Valet;
using BoardUtilities.Forms;
using BoardUtilities.Utilities;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;

namespace ValetUI
{
    public class SummaryResultViewModel : ViewModelBase
    {
        private ValetModel _model;
        public ValetModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged(() => Model);
                // Two service calls run on every assignment, including the one in the constructor;
                // a null model fails when SelectedDatabase is read.
                UpdateNewMergeCount(ServerCallService.Service.ManageNewAndMergedCounts(Model, ServerCallService.Service.GetDataDictionary(Model.SelectedDatabase)));
            }
        }

        private void UpdateNewMergeCount(NewMergeSummary newMergeResult)
        {
            // Five counts are filled from the summary; MergedRelationshipsCount is not set here
            // and keeps its previous value, 0 unless assigned elsewhere.
            MergedCubesCount = newMergeResult.MergedCubesCount;
            NewCubesCount = newMergeResult.NewCubesCount;
            MergedEntitiesCount = newMergeResult.MergedEntitiesCount;
            NewEntitiesCount = newMergeResult.NewEntitiesCount;
            NewRelationshipsCount = newMergeResult.NewRelationshipsCount;
        }

        private int m_MergedRelationshipsCount;
        /// <summary>
        /// Each count setter raises its own change notification, so UpdateNewMergeCount alone is
        /// enough to refresh the bound values.
        /// </summary>
        public int MergedRelationshipsCount
        {
            get { return m_MergedRelationshipsCount; }
            set
            {
                m_MergedRelationshipsCount = value;
                RaisePropertyChanged(() => MergedRelationshipsCount);
            }
        }

        private int m_NewRelationshipsCount;
        public int NewRelationshipsCount
        {
            get { return m_NewRelationshipsCount; }
            set
            {
                m_NewRelationshipsCount = value;
                RaisePropertyChanged(() => NewRelationshipsCount);
            }
        }

        private int m_MergedCubesCount;
        public int MergedCubesCount
        {
            get { return m_MergedCubesCount; }
            set
            {
                m_MergedCubesCount = value;
                RaisePropertyChanged(() => MergedCubesCount);
            }
        }

        private int m_NewCubesCount;
        public int NewCubesCount
        {
            get { return m_NewCubesCount; }
            set
            {
                m_NewCubesCount = value;
                RaisePropertyChanged(() => NewCubesCount);
            }
        }

        private int m_MergedEntitiesCount;
        public int MergedEntitiesCount
        {
            get { return m_MergedEntitiesCount; }
            set
            {
                m_MergedEntitiesCount = value;
                RaisePropertyChanged(() => MergedEntitiesCount);
            }
        }

        private int m_NewEntitiesCount;
        public int NewEntitiesCount
        {
            get { return m_NewEntitiesCount; }
            set
            {
                m_NewEntitiesCount = value;
                RaisePropertyChanged(() => NewEntitiesCount);
            }
        }


        public SummaryResultViewModel(ValetModel model)
        {
            Messenger.Default.Register<RefreshValetModelMessage>(this, mess =>
            {
                RefreshValetModel();
            });
            Model = model;
        }

        private void RefreshValetModel()
        {
            // These notifications carry the previous counts; the new ones arrive through the
            // setters when UpdateNewMergeCount runs below.
            RaisePropertyChanged(() => Model);
            RaisePropertyChanged(() => MergedCubesCount);
            RaisePropertyChanged(() => MergedEntitiesCount);
            RaisePropertyChanged(() => MergedRelationshipsCount);
            RaisePropertyChanged(() => NewCubesCount);
            RaisePropertyChanged(() => NewEntitiesCount);
            RaisePropertyChanged(() => NewRelationshipsCount);

            UpdateNewMergeCount(ServerCallService.Service.ManageNewAndMergedCounts(Model, ServerCallService.Service.GetDataDictionary(Model.SelectedDatabase)));
        }

        public override void Cleanup()
        {
            // Unregistering stops the default Messenger from delivering further refresh messages
            // to this instance.
            base.Cleanup();
            Messenger.Default.Unregister<RefreshValetModelMessage>(this);
        }
    }
}
