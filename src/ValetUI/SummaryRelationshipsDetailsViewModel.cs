/*
 * Exposes a valet model's relationship pairs for binding and re-announces them whenever
 * RefreshValetModelMessage is broadcast, as the property dialog does on OK. It registers with the
 * default Messenger in the constructor, and Cleanup must be called to unregister.
 */
using BoardClientLibrary.Valet;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using System.Windows;

namespace ValetUI
{
    public class SummaryRelationshipsDetailsViewModel : ViewModelBase
    {
        private ValetModel _model;

        public ValetModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }


        public List<RelationshipPair> RelationshipsFlat
        {
            get
            {
                // A plain List raises no notifications of its own, so bindings re-read it only
                // when RefreshValetModel raises a change for this property.
                return Model.RelationshipPairs;
            }
        }
 

        public SummaryRelationshipsDetailsViewModel(ValetModel model)
        {
            Messenger.Default.Register<RefreshValetModelMessage>(this, mess =>
                {
                    RefreshValetModel();
                });
            Model = model;
        }

        private void RefreshValetModel()
        {
            RaisePropertyChanged(() => RelationshipsFlat);
            RaisePropertyChanged(() => Model);
        }


        public override void Cleanup()
        {
            base.Cleanup();
            Messenger.Default.Unregister<RefreshValetModelMessage>(this);
        }
    }
}
