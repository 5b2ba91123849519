/*
 * Backs the source preview, where a column's editing command opens a property dialog for that
 * column in a modal window. The model is assigned from outside after construction. A
 * RefreshValetModelMessage only raises a change for Model so that bindings re-read it, and Cleanup
 * ends that subscription.
 */
namespace ValetUI
{
    using System.Windows;
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight;

    using GalaSoft.MvvmLight.Command;
    using BoardClientLibrary.Valet;

    public class SourcePreviewViewModel : ValetViewModelBase
    {
        private ValetModel _model;
                
        public RelayCommand<ValetColumn> ColumnEditingMenu { get; private set; }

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

        public SourcePreviewViewModel() : base()
        {
            ColumnEditingMenu = new RelayCommand<ValetColumn>(col => OpenEditingMenu(col)); 
            Messenger.Default.Register<RefreshValetModelMessage>(this, (mess) => RefreshValetModel());
            Initialize();
        }

        private void RefreshValetModel()
        {
            RaisePropertyChanged(() => Model);
        }

        private void OpenEditingMenu(ValetColumn col)
        {
            // The dialog receives both the column and the model, and its closing buttons become
            // the window's buttons.
            PropertyDialog dia = new PropertyDialog(col, this.Model);
            
            
            TelriVio.BoardModalWindow window = new TelriVio.BoardModalWindow(
                                        dia,
                                        dia.ClosingButtons);

            // ShowDialog blocks until the window closes, so the command returns only after editing
            // ends.
            window.ShowDialog();
        }

        public override void Cleanup()
        {
            base.Cleanup();
            Messenger.Default.Unregister<RefreshValetModelMessage>(this);
        }  

        public void Initialize()
        {
      
        }

        protected override bool IsFormValid()
        {
            return true;
        }
    }
}
