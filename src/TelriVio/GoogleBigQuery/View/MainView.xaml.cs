/*
 * Code-behind for the query editor that uses a MainViewModel as its DataContext. It passes the
 * chosen connection from the autocomplete combo box into SelectedCurrentConnection. It also
 * filters text typed into a name box through the model's CheckValidName.
 */
using System.CodeDom.Compiler;
using System.Windows.Input;
using System.Windows.Markup;
using BoardClientLibrary;
using BoardSharedStructures;
using TelriVio.GoogleBigQuery.ViewModel;
using BoardUtilities;
using ActiproSoftware.Windows.Themes;
using System.Windows;
using System.Windows.Controls;
using BoardSharedStructures.BoardConnector.Services;
using BoardSharedStructures.Properties;
using BoardSharedStructures.SQLServer;
using BoardSharedStructures.SQLServer.Model;
using System;

namespace TelriVio.GoogleBigQuery.View
{
    /// <summary>
    ///     Interaction logic for MainView.xaml
    /// </summary>
    ///<inheritdoc cref="IComponentConnector" />
    [Serializable]
    public partial class MainView : IComponentConnector
    {      

        /// <summary>
        /// Returns null when the DataContext is not a MainViewModel.
        /// </summary>
        public MainViewModel Model => DataContext as MainViewModel;

        public MainView(MainViewModel model)
        {
            InitializeComponent();
            DataContext = model;
        }
   

        private void ConnectionsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared selections (null) and items that are not connection wrappers are ignored, so
            // the view model keeps its last connection.
            var connection = ((AutocompleteComboBox)sender).SelectedItem as BoardConnectorConnectionWrapper;
            if (connection != null)
            {
                ((MainViewModel)DataContext).SelectedCurrentConnection = (BoardConnectorConnectionWrapper)((AutocompleteComboBox)sender).SelectedItem;
            }
            

        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input as handled discards any text that CheckValidName rejects before it
            // reaches the box.
            e.Handled = !((MainViewModel)DataContext).CheckValidName(e.Text);
        }


    }
}
