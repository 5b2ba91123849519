/*
 * Code-behind for a user control that passes UI events to the MainViewModel held in DataContext.
 * Text typed in the table and field search boxes goes to the matching search commands, and a
 * connection chosen in the combo box becomes the model's current connection. Typed characters are
 * cancelled when the model's name check rejects them. The control keeps no state of its own and
 * reads the model from DataContext, which the constructor sets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoardClientLibrary;
using TelriVio.Salesforce.ViewModel;
using BoardSharedStructures;

namespace TelriVio.Salesforce.View
{
    [Serializable]
    public partial class MainView : UserControl
    {
        public MainViewModel Model
        {
            // Gives null when DataContext holds anything other than a MainViewModel.
            get { return DataContext as MainViewModel; }
        }

        public MainView(MainViewModel model)
        {
            InitializeComponent();
            DataContext = model;
        }

        private void TableSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var vmodel = this.DataContext as MainViewModel;
            // The command is skipped when DataContext is not a MainViewModel.
            if (vmodel != null)
            {
                vmodel.SearchTableTextCommand.Execute(((TextBox)sender).Text);
            }            
        }

        private void FieldSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var vmodel = this.DataContext as MainViewModel;
            if (vmodel != null)
            {
                vmodel.SearchFieldTextCommand.Execute(((TextBox)sender).Text);
            }
        }

        private void ConnectionsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var conn = (sender as AutocompleteComboBox).SelectedItem as BoardConnectorConnectionWrapper;
            // Only a selection that resolves to a connection wrapper is forwarded, so clearing the
            // combo box leaves the model's current connection as it was.
            if (conn != null)
            {
                var vmodel = this.DataContext as MainViewModel;
                vmodel.SelectedCurrentConnection = (sender as AutocompleteComboBox).SelectedItem as BoardConnectorConnectionWrapper;
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var model = this.DataContext as MainViewModel;
            // Setting Handled to true cancels the input, so a character the name check rejects
            // never reaches the box.
            e.Handled = !model.CheckValidName(e.Text);
        }

    }
}
