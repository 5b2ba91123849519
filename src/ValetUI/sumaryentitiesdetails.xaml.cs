/*
 * Shows the new and merged entities of a valet model. The control builds a
 * SummaryEntityDetailsViewModel as its data context, and EntityTemplateSelector picks an entity
 * template by merge type. Dispose cleans up the view model and drops the reference.
 */
using System;
using System.Windows.Controls;
using BoardClientLibrary.Valet;

namespace ValetUI
{
    /// <summary>
    /// Interaction logic for SummaryEntitiesDetails.xaml
    /// </summary>
    public partial class SummaryEntitiesDetails : UserControl, IDisposable
    {
        private SummaryEntityDetailsViewModel m_viewModel;

        public SummaryEntityDetailsViewModel ViewModel
        {
            get { return m_viewModel; }
        }
        
        public SummaryEntitiesDetails(BoardClientLibrary.Valet.ValetModel model)
        {
            m_viewModel = new SummaryEntityDetailsViewModel(model);
            ViewModel.Model = model;
            this.DataContext = ViewModel;
            InitializeComponent();
        }

        public void Dispose()
        {
            // Cleanup runs before the field is cleared; after Dispose, ViewModel returns null.
            ViewModel.Cleanup();
            m_viewModel = null;
        }
    }

    public class EntityTemplateSelector : DataTemplateSelector
    {
        public override System.Windows.DataTemplate SelectTemplate(object item,
        System.Windows.DependencyObject container)
        {
            System.Windows.FrameworkElement element = container as System.Windows.FrameworkElement;

            // Only a MergeTypeEnum item inside a FrameworkElement gets a template; anything else
            // yields null.
            if (element != null && item != null && item is MergeTypeEnum)
            {
                MergeTypeEnum mergeType = (MergeTypeEnum)item;
                // Merged uses the MergedEntity resource and every other merge value falls through
                // to NewEntity. FindResource throws when the key cannot be found from the element.
                if (mergeType == MergeTypeEnum.Merged)
                {
                    return
                        element.FindResource("MergedEntity") as System.Windows.DataTemplate;

                }

                return
                    element.FindResource("NewEntity") as System.Windows.DataTemplate;


            }
            // else
            return null;
        }
    }
}
