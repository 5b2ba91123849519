/*
 * Hosts the source preview: the constructor creates a SourcePreviewViewModel, gives it the valet
 * model and makes it the data context before the XAML loads. Dispose calls the view model's
 * Cleanup and drops the reference.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BoardClientLibrary;
using BoardClientLibrary.Valet;
using BoardUtilities.Forms;
using BoardUtilities.Utilities;

namespace ValetUI
{
    /// <summary>
    /// Interaction logic for SourcePreview.xaml
    /// </summary>
    public partial class SourcePreview : UserControl, INotifyPropertyChanged, IDisposable
    {
        private SourcePreviewViewModel m_viewModel;
        public SourcePreviewViewModel ViewModel
        {
            get
            {
                // If the field is null, a new view model is created, so reading ViewModel after
                // Dispose yields one with no valet model.
                return m_viewModel ?? (m_viewModel = new SourcePreviewViewModel());
            }
        }


        public SourcePreview(ValetModel model)
        {
            m_viewModel = new SourcePreviewViewModel();
            m_viewModel.Model = model;
            DataContext = ViewModel;

            InitializeComponent();
        }

        public void Dispose()
        {
            ViewModel.Cleanup();
            m_viewModel = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
