/*
 * Lets the view model veto a configuration change: when it refuses a new string selection in the
 * protocols combo box, the combo box is put back to its previous item.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.DragDrop;
using TelriVio.FastTrack.ViewModel;

namespace TelriVio.FastTrack.View
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }

        private void cbProtocols_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Only a string selection is handled; clearing the selection or selecting another type
            // is ignored.
            if (e.AddedItems == null || e.AddedItems.Count == 0 || !(e.AddedItems[0] is string))
            {
                return;
            }

            var selectedConfiguration = e.AddedItems[0] as string;
            object removedConfiguration = null;
            if (e.RemovedItems != null && e.RemovedItems.Count != 0)
            {
                removedConfiguration = e.RemovedItems[0];
            }
            if (!viewModel.TrySelectConfiguration(selectedConfiguration))
            {
                var comboBox = (ComboBox)sender;
                // The handler is detached while the old item is restored, so the reverting change
                // does not re-enter this method and ask the view model again.
                comboBox.SelectionChanged -= cbProtocols_SelectionChanged;
                comboBox.SelectedItem = removedConfiguration;
                comboBox.SelectionChanged += cbProtocols_SelectionChanged;
            }
        }
    }
}
