/*
 * View for the load step, set up like the discovery view. The view model is built from the shared
 * model and set as DataContext before the XAML loads, and Dispose ends its message subscription.
 */
namespace ValetUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using BoardClientLibrary.Valet;

    public partial class Load : UserControl, IDisposable
    {
        private LoadViewModel m_viewModel;
        public LoadViewModel ViewModel { get { return m_viewModel; } }
        public Load(ValetModel model)
        {
            m_viewModel = new LoadViewModel(model);
            ViewModel.Model = model;
            this.DataContext = ViewModel;
            
            InitializeComponent();
        }

        public void Dispose()
        {
            ViewModel.Cleanup();
            m_viewModel = null;
        }
    }
}
