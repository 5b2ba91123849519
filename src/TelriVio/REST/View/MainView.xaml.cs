/*
 * Code-behind for the main view. It passes the autocomplete combo box's selected connection to the
 * view model and filters query-name keystrokes through the view model's CheckValidName. Both
 * handlers cast DataContext to MainViewModel, so DataContext must stay the model given to the
 * constructor.
 */
using BoardClientLibrary;
using BoardSharedStructures;
using System.Windows.Controls;
using System.Windows.Input;
using TelriVio.REST.ViewModel;

namespace TelriVio.REST.View
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView(MainViewModel model)
        {
            InitializeComponent();
            DataContext = model;
        }
		
        private void ConnectionsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedConnection = ((AutocompleteComboBox) sender).SelectedItem as BoardConnectorConnectionWrapper;
            // A cleared selection, or an item that is not a BoardConnectorConnectionWrapper,
            // leaves the view model's current connection unchanged.
            if (selectedConnection != null)
            {
                var vm = (MainViewModel) DataContext;
                vm.SelectedCurrentConnection = ((AutocompleteComboBox) sender).SelectedItem as BoardConnectorConnectionWrapper;
            }
        }

        private void QueryNameTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var vm = (MainViewModel) DataContext;
            // Handled set to true drops the character, so only text that CheckValidName accepts is
            // entered.
            e.Handled = !vm.CheckValidName(e.Text);
        }
    }
}
