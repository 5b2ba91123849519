/*
 * Shows the new and merged cubes of a valet model through a SummaryCubesDetailsViewModel data
 * context. CubeTemplateSelector chooses the cube template by merge type, and Dispose unsubscribes
 * the view model from refresh messages through Cleanup.
 */
using System;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using BoardClientLibrary.Valet;

namespace ValetUI
{
    /// <summary>
    /// Interaction logic for SummaryCubesDetails.xaml
    /// </summary>
    public partial class SummaryCubesDetails : UserControl, IDisposable
    {
        private SummaryCubesDetailsViewModel m_viewModel;

        public SummaryCubesDetailsViewModel ViewModel
        {
            get { return m_viewModel; }
        }

        public SummaryCubesDetails(BoardClientLibrary.Valet.ValetModel model)
        {
            m_viewModel = new SummaryCubesDetailsViewModel(model);
            ViewModel.Model = model;
            this.DataContext = ViewModel;
            InitializeComponent();
         }

        public void Dispose()
        {
            // Cleanup has to run while the reference still exists, because it removes the refresh
            // subscription; ViewModel is null afterwards.
            ViewModel.Cleanup();
            m_viewModel = null;
        }
    }

    public class CubeTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item,
            DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            // An item that is not a MergeTypeEnum, or a container that is not a FrameworkElement,
            // gets null.
            if (element != null && item != null && item is MergeTypeEnum)
            {
                MergeTypeEnum mergeType = (MergeTypeEnum)item;
                // Merged maps to MergedCube and any other value maps to NewCube; FindResource
                // throws when the key is missing.
                if (mergeType == MergeTypeEnum.Merged)
                {
                    return
                        element.FindResource("MergedCube") as DataTemplate;

                }

                return
                    element.FindResource("NewCube") as DataTemplate;


            }
            // else
            return null;
        }
    }
}
