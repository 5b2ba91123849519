/*
 * Code-behind for the login form that keeps the PasswordBox and the LoginViewModel in step, since
 * WPF cannot bind a PasswordBox's Password. Typing a password pushes it into the model, keystrokes
 * in the name box are filtered through the model's CheckValidName, and a change of connection name
 * copies the model's password back into the box.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using TelriVio.GoogleBigQuery.ViewModel;

namespace TelriVio.GoogleBigQuery.View
{
    ///<inheritdoc cref="IComponentConnector" />
    [Serializable]
    public partial class LoginView : IComponentConnector
    {
        private LoginViewModel _model;

        public LoginView(LoginViewModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;
        }

        
        private void TimeoutTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        private void TimeoutTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _model.Password = ((PasswordBox)sender).Password;
        }

        private void ConnectionNameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled drops the keystroke, so any text that CheckValidName rejects never
            // reaches the box.
            e.Handled = !((LoginViewModel)DataContext).CheckValidName(e.Text);
        }

        private void ConnectionNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The stored password is copied back only when it differs from the box, which avoids a
            // needless PasswordChanged round trip. An empty stored password clears the box below.
            if (!string.IsNullOrEmpty(_model.Password) && PasswordTextBox.Password != _model.Password)
            {
                PasswordTextBox.Password = _model.Password;
            }
            if (string.IsNullOrEmpty(_model.Password))
            {
                PasswordTextBox.Password = "";
            }
        }
    }
}
