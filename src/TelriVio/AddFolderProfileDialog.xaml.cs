using System.Windows;
using System.Windows.Controls;
using BoardSharedStructures.Security;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for AddFolderProfileDialog.xaml
    /// </summary>
    public partial class AddFolderProfileDialog : UserControl
    {
        private FolderProfilePanelViewModel _model;
        private AddFolderProfileDialogViewModel _viewModel;

        /// <summary>
        /// Il folder profile corrente: è nello stato nullable nel caso sia un nuovo profilo
        /// Se effettuo l'inizializzazione del viewModel all'interno dell'inizializzazione dell'oggetto indicizzato
        /// il DataContext potrebbe non essere ancora disponibile: per ovviare a questo, faccio l'inizializzazione in
        /// get dell'oggetto.
        /// </summary>
        private FolderProfile CurrentFolderProfile { get; set; }

        /// <summary>
        /// Model
        /// </summary>
        public FolderProfilePanelViewModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
            }
        }

        /// <summary>
        /// ViewModel
        /// </summary>
        public AddFolderProfileDialogViewModel ViewModel
        {
            get
            {
                return (_viewModel) ?? (_viewModel = new AddFolderProfileDialogViewModel(Model, CurrentFolderProfile));
            }
        }

        /// <summary>
        /// currentFolderProfile is null when a new profile is being created and set when an
        /// existing one is renamed.
        /// </summary>
        public AddFolderProfileDialog(FolderProfilePanelViewModel model, FolderProfile currentFolderProfile = null)
        {
            Model = model;
            CurrentFolderProfile = currentFolderProfile;

            // The view model is created lazily on first read of ViewModel, after Model and
            // CurrentFolderProfile are assigned, so it sees both.
            InitializeComponent();
            this.DataContext = ViewModel;
        }
    }
}
