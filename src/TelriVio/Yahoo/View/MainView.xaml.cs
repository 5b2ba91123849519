/*
 * Code-behind for a query editing control that forwards combo box and text input events to the
 * MainViewModel in DataContext. A chosen connection becomes the model's current connection, and a
 * chosen query type becomes its current query type; each of these updates rebuilds the model's
 * command text. Typed characters are cancelled when the model's name check rejects them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelriVio.Yahoo.ViewModel;
using BoardClientLibrary;
using BoardSharedStructures;

namespace TelriVio.Yahoo.View
{
    [Serializable]
    public partial class MainView : UserControl
    {

        public MainView(MainViewModel model)
        {
            InitializeComponent();

            DataContext = model;
        }

        private void ConnectionsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var conn = (sender as AutocompleteComboBox).SelectedItem as BoardConnectorConnectionWrapper;
            // A cleared selection is ignored, so the model keeps its previous connection.
            if (conn != null)
            {
                var vmodel = this.DataContext as MainViewModel;
                vmodel.SelectedCurrentConnection = (sender as AutocompleteComboBox).SelectedItem as BoardConnectorConnectionWrapper;
            }
        }


        private void QueryTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception thrown while casting the item or updating the model is caught and
            // discarded here, so a bad selection leaves the previous query type in place.
            try
            {
                if ((sender as AutocompleteComboBox).SelectedItem != null)
                {
                    // The item is cast directly, so the combo box must hold QueryTypeDefinition
                    // values.
                    var selectedQueryType = (QueryTypeDefinition)(sender as AutocompleteComboBox).SelectedItem;
                    var vmodel = this.DataContext as MainViewModel;
                    vmodel.CurrentQueryType = selectedQueryType;
                }
            }
            catch { }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var model = this.DataContext as MainViewModel;
            e.Handled = !model.CheckValidName(e.Text);
        }
    }
}
