/*
 * Hosts the analysis step. It gives the shared ValetModel to a lazily created AnalyzeViewModel and
 * makes that view model the binding context before the XAML loads. It then fills two placeholders
 * with a source preview and a processing result view built on the same model. Dispose releases the
 * view model through Cleanup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using BoardUtilities;
using System.Windows.Controls.Primitives;
using BoardClientLibrary.Valet;

namespace ValetUI
{
    public partial class Analyze : UserControl, IDisposable
    {
        #region Member data

        private AnalyzeViewModel m_viewModel = null;

        #endregion Member data

        public AnalyzeViewModel ViewModel
        {
            get
            {
                return this.m_viewModel ?? (this.m_viewModel = new AnalyzeViewModel());
            }
        }


        #region Constructors

        public Analyze(ValetModel model)
        {
            // Reading ViewModel creates the instance on first access, so the model is set before
            // DataContext is assigned.
            ViewModel.Model = model;
            this.DataContext = this.ViewModel;

            InitializeComponent();

            // The placeholders exist only after InitializeComponent.
            SourcePreviewPlaceHolder.Child = new SourcePreview(model);
            ProcessingResultPlaceHolder.Child = new ProcessingResult(model);
            
        }

        public void Dispose()
        {
            this.ViewModel.Cleanup();
        }

        #endregion Constructors


    }
}
