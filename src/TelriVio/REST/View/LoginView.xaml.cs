/*
 * Code-behind that binds the login view to its view model and keeps the password box in step with
 * it. WPF does not let PasswordBox.Password be data-bound, so the handlers copy the password into
 * the model and back by hand. The model's CheckValidName also decides which typed characters the
 * connection name box accepts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelriVio.REST.ViewModel;

namespace TelriVio.REST.View
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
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
            // The model's Password is overwritten with the box's full contents on every keystroke.
            _model.Password = ((PasswordBox) sender).Password;
        }

        private void ConnectionNameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true discards the typed text, so any character CheckValidName
            // rejects never reaches the box.
            e.Handled = !_model.CheckValidName(e.Text);
        }

        private void ConnectionNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            #region Set the password blank if a new connection is inserted

            // When the name text changes, for example after another connection is loaded, a
            // non-empty model password is pushed into the box, and an empty or null one clears the
            // box.
            if (!string.IsNullOrEmpty(_model.Password) && PasswordTextBox.Password != _model.Password)
            {
                PasswordTextBox.Password = _model.Password;
            }
            if (string.IsNullOrEmpty(_model.Password))
            {
                PasswordTextBox.Password = "";
            }

            #endregion
        }
    }
}
