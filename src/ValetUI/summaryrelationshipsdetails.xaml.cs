/*
 * Shows a valet model's relationship hierarchy in a tree bound to a
 * SummaryRelationshipsDetailsViewModel. The control itself subscribes to RefreshValetModelMessage,
 * and on each broadcast it refreshes the trvMenu items so the tree re-reads its source. Dispose
 * cleans up the view model and unsubscribes.
 */
using GalaSoft.MvvmLight;
using System.Windows.Controls;
using System.Windows;
using BoardClientLibrary.Valet;
using GalaSoft.MvvmLight.Messaging;

namespace ValetUI
{
    /// <summary>
    /// Interaction logic for SummaryRelationshipsDetails.xaml
    /// </summary>
    public partial class SummaryRelationshipsDetails : UserControl
    {
        private SummaryRelationshipsDetailsViewModel m_viewModel;

        public SummaryRelationshipsDetailsViewModel ViewModel
        {
            get { return m_viewModel; }
        }

        public SummaryRelationshipsDetails(BoardClientLibrary.Valet.ValetModel model)
        {
            Messenger.Default.Register<RefreshValetModelMessage>(this, mess => RefreshValetModel());
            m_viewModel = new SummaryRelationshipsDetailsViewModel(model);
            ViewModel.Model = model;
            this.DataContext = ViewModel;
            InitializeComponent();
        }

        private void RefreshValetModel()
        {
            // Re-reads the item view in place without replacing the tree's items source.
            trvMenu.Items.Refresh();
        }

        public void Dispose()
        {
            ViewModel.Cleanup();
            m_viewModel = null;
            Messenger.Default.Unregister<RefreshValetModelMessage>(this);
        }
    }
}
