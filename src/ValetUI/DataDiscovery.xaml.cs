/*
 * View for data discovery. It builds its view model from the shared model and sets it as
 * DataContext before InitializeComponent, so bindings resolve against it when the XAML loads.
 * Dispose calls Cleanup to end the view model's message subscription, and ViewModel is null
 * afterwards.
 */
namespace ValetUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Editors;

    using ValetSharedStructures.TYPES_VLT;
    using BoardClientLibrary.Valet;

    /// <summary>
    /// Interaction logic for DataDiscovery.xaml
    /// </summary>
    public partial class DataDiscovery : UserControl, IDisposable
    {
        private DataDiscoveryViewModel m_viewModel;
        public DataDiscoveryViewModel ViewModel { get { return m_viewModel; } }
        public DataDiscovery(ValetModel model)
        {
            m_viewModel = new DataDiscoveryViewModel(model);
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
