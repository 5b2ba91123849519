/*
 * Displays a valet model's alerts by binding the XAML directly to the model, with no view model in
 * between.
 */
using System.Windows.Controls;

namespace ValetUI
{
    /// <summary>
    /// Interaction logic for SummaryAlertsDetails.xaml
    /// </summary>
    public partial class SummaryAlertsDetails : UserControl
    {
        public SummaryAlertsDetails(BoardClientLibrary.Valet.ValetModel model)
        {
            DataContext = model;
            InitializeComponent();
        }

    }
}
