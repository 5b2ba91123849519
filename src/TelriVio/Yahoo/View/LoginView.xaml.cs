/*
 * Code-behind for a connection login form that keeps a PasswordBox in step with the
 * LoginViewModel's Password. Edits in the box are copied into the model, and when the name box
 * changes, the box is refilled from the model or cleared when the model has no password.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelriVio.Yahoo.ViewModel;

namespace TelriVio.Yahoo.View
{
    [Serializable]
    public partial class LoginView : UserControl
    {        
        private LoginViewModel _model;

        public LoginView(LoginViewModel model)
        {
            InitializeComponent();

            DataContext = model;
            _model = model;
        }

        private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
             _model.Password = ((PasswordBox)sender).Password;
        }

        private void ConnectionNameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejected characters are dropped by marking the input as handled.
            e.Handled = !_model.CheckValidName(e.Text);
        }

        private void ConnectionNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // When the model loads a connection, it sets Password before ConnectionName, so the
            // new password is ready to copy when the name box changes; the comparison skips
            // rewriting an identical value.
            if ((!String.IsNullOrEmpty(this._model.Password)) && (this.PasswordTextBox.Password != this._model.Password))
            {
                this.PasswordTextBox.Password = this._model.Password;
            }

            if (String.IsNullOrEmpty(this._model.Password))
            {
                this.PasswordTextBox.Password = "";
            }
        }
    }
}
