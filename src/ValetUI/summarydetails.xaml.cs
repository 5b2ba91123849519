/*
 * Shows the overall summary of a valet model. A SummaryResultViewModel is set as data context
 * before InitializeComponent, so bindings resolve against it from the start.
 */
using System.Windows.Controls;
using BoardClientLibrary.Valet;

namespace ValetUI
{
    /// <summary>
    /// Interaction logic for SummaryDetails.xaml
    /// </summary>
    public partial class SummaryDetails : UserControl
    {
        private SummaryResultViewModel m_viewModel;

        public SummaryResultViewModel ViewModel
        {
            get { return m_viewModel; }
        }

        public SummaryDetails(BoardClientLibrary.Valet.ValetModel model)
        {
            m_viewModel = new SummaryResultViewModel(model);
            this.DataContext = ViewModel;
            InitializeComponent();
        }
    }
}
