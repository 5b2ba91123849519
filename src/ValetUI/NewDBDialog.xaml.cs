/*
 * Dialog view for creating a database. The constructor hands the shared ValetModel to a lazily
 * created NewDBDialogViewModel and binds it before loading the XAML. ClosingButtons gives the
 * hosting modal window the OK and Cancel buttons, and keyboard focus goes to the name box once the
 * control is initialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System.Windows.Controls.Primitives;
using BoardClientLibrary.Valet;
namespace ValetUI
{
    public partial class NewDBDialog : UserControl, IDisposable
    {

        #region Member data

        private NewDBDialogViewModel m_viewModel = null;

        #endregion Member data

        public NewDBDialogViewModel ViewModel
        {
            get
            {
                return this.m_viewModel ?? (this.m_viewModel = new NewDBDialogViewModel());
            }
        }

        // Cancel and ok buttons are pased manually in order to create a new instance of the Dialog and be sure the state is cleaned.
        public Button[] ClosingButtons
        {
            // Builds a new array on each read from the XAML buttons, which exist only after
            // InitializeComponent.
            get { return new Button[] { this.OkButton, this.CancelButton }; }
        }

        #region Constructors

        public NewDBDialog(ValetModel model)
        {
            ViewModel.Model = model;
            this.DataContext = ViewModel;
            InitializeComponent();
        }

        #endregion Constructors

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Runs after the XAML content has been loaded, so the name box exists.
            this.dbName.Focus();
        }

        public void Dispose()
        {
            this.ViewModel.Cleanup();            
        }
    }
}
