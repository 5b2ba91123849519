/*
 * Code-behind for a login view that makes the given LoginViewModel its data context, copies the
 * password box text into the model, rejects typed connection-name text the model refuses, and
 * pushes the model's password back into the box when the name changes.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using TelriVio.Salesforce.ViewModel;

namespace TelriVio.Salesforce.View
{
    [Serializable]
    public partial class LoginView
    {
        public LoginViewModel Model => DataContext as LoginViewModel;
        private LoginViewModel _model;

        public LoginView(LoginViewModel model)
        {
            // This call is required by the Visual Studio designer.
            InitializeComponent();
            DataContext = model;
            _model = model;
        }

        private void PasswordTextBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // The model's Password is updated from the box on every change, because the box
            // content is only reached here.
            _model.Password = ((PasswordBox) sender).Password;
        }

        private void ConnectionNameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled stops the typed text from reaching the box, so only text
            // accepted by CheckValidName is inserted.
            e.Handled = !_model.CheckValidName(e.Text);
        }

        private void ConnectionNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // When the name changes, the box is rewritten only if its content differs from a
            // non-empty model password, and is emptied when the model has none.
            if (!string.IsNullOrEmpty(_model.Password) && PasswordTextBox.Password != _model.Password)
                PasswordTextBox.Password = _model.Password;
            if (string.IsNullOrEmpty(_model.Password))
                PasswordTextBox.Password = "";
        }
    }
}
