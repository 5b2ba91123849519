/*
 * Code-behind for a WPF login form bound to a LoginViewModel. It filters keystrokes in the timeout
 * and connection-name boxes, copies the PasswordBox value into the model, and puts the model's
 * password back into the box when the connection name changes.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoardSharedStructures.Odata;
using TelriVio.Odata.ViewModel;
using BoardUtilities;
namespace TelriVio.Odata.View
{
  [Serializable]
  public partial class LoginView : UserControl
  {
    LoginViewModel _model;
    public LoginView(LoginViewModel model)
    {
      this.InitializeComponent();
      _model = model;
      DataContext = model;
    }

    /// <summary>
    /// Typed text that the numeric check rejects is marked handled, so it never reaches the box;
    /// pasted text is checked in the TextChanged handler below instead.
    /// </summary>
    void TimeoutTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !ODataUtils.ValidateStringAsNumber(e.Text);
    }

    void TimeoutTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
      ODataUtils.isTextPasteValid(sender, e);
    }

    void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
      // PasswordBox.Password is not a dependency property and cannot be bound, so each change is
      // copied into the model here.
      _model.Password = ((PasswordBox) sender).Password;
    }

    void ConnectionNameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !_model.CheckValidName(e.Text);
    }

    void ConnectionNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Workaround to not loose the passwordbox value when changing connection name
      if (!string.IsNullOrEmpty(_model.Password) && (PasswordTextBox.Password != _model.Password))
      {
        PasswordTextBox.Password = _model.Password;
      }

      // When the model holds no password, the box is set to that same null or empty value, which
      // clears it.
      if (string.IsNullOrEmpty(_model.Password))
      {
        PasswordTextBox.Password = _model.Password;
      }
    }
  }
}
