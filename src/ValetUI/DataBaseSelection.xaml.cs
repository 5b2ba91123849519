/*
 * Database selection view: the constructor builds a DataBaseSelectionViewModel over the shared
 * ValetModel and binds it as DataContext before loading the XAML. Dispose calls Cleanup, which
 * removes the view model's refresh-message registration from the default messenger.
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
using System.Windows.Threading;
using BoardClientLibrary.Valet;

namespace ValetUI
{
    public partial class DataBaseSelection : UserControl, IDisposable
    {

        #region Member data

        private DataBaseSelectionViewModel m_viewModel;
        #endregion Member data

        public DataBaseSelectionViewModel ViewModel
        {
            get { return this.m_viewModel; }
        }

        #region Constructors

        public DataBaseSelection(ValetModel model)
        {
            // Created eagerly in the constructor; the ViewModel property only returns it.
            this.m_viewModel = new DataBaseSelectionViewModel(model);
            this.DataContext = ViewModel;
            InitializeComponent();
        }

        public void Dispose()
        {
            this.ViewModel.Cleanup();
        }

        #endregion Constructors
    }
}
