/*
 * Code-behind for the OData query editor view. It restricts the chunk box to numeric input,
 * rejects characters in a name box using the MainViewModel's name check, and pushes the
 * autocomplete combo's selection into the view model.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSharedStructures.Odata;
using TelriVio.Odata.ViewModel;
using BoardUtilities;

namespace TelriVio.Odata.View
{
  [Serializable]
  public partial class MainView : UserControl
  {
    public MainView(MainViewModel model)
    {
      this.InitializeComponent();
      DataContext = model;
    }

    void ChunkTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !ODataUtils.ValidateStringAsNumber(e.Text);
    }

    void ChunkTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      ODataUtils.isTextPasteValid(sender, e);

    }

    private void ConnectionsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The cast assumes the sender is an AutocompleteComboBox; a selection that is not a
      // connection wrapper, such as null after clearing, is ignored and the event stays unhandled.
      var cmb = sender as AutocompleteComboBox;
      BoardConnectorConnectionWrapper connectionWrapper = cmb.SelectedItem as BoardConnectorConnectionWrapper;
      if (connectionWrapper != null)
      {
        ((MainViewModel)DataContext).SelectedCurrentConnection = cmb.SelectedItem as BoardConnectorConnectionWrapper;
        e.Handled = true;
      }
    }

    void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !((MainViewModel)DataContext).CheckValidName(e.Text);
    }

  }
}
