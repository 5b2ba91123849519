/*
 * Asks for a new password twice and validates it when OK is clicked. The checks run in order:
 * non-empty, both entries equal, complexity accepted by the security service, and not among the
 * last used passwords. Only when every check passes does Password receive the computed hash. The
 * host reads Password after the dialog closes and gets null if no attempt succeeded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BoardUtilities;
using BoardSharedStructures;
using BoardSharedStructures.Security;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for SetPasswordDialog.xaml
    /// </summary>
    public partial class SetPasswordDialog : UserControl
    {
        /// <summary>
        /// Passed with the computed hash to the service's history check.
        /// </summary>
        private List<string> _lastUsedPasswords;
        public static DependencyProperty UsernameProperty = DependencyProperty.Register("Username", typeof(string), typeof(SetPasswordDialog));

        public string Username
        {
            get { return (string)GetValue(UsernameProperty); }
            set { SetValue(UsernameProperty, value); }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public Button OkButton
        {
            get
            {
                return ButtonOk;
            }
        }

        public Button CancelButton
        {
            get
            {
                return ButtonCancel;
            }
        }

        /// <summary>
        /// Read from the security service on each get. No change notification is raised, so
        /// bindings see the value current when they first evaluate.
        /// </summary>
        public Visibility ManagePasswordVisibility
        {
            get
            {
                if (!ServiceLocator.SecurityService.ManagePassword)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Defaults to true and is only stored here.
        /// </summary>
        private bool _forceOnFirstLogin = true;
        public bool ForceOnFirstLogin
        {
            get
            {
                return _forceOnFirstLogin;
            }

            set
            {
                _forceOnFirstLogin = value;
            }
        }

        public SetPasswordDialog(string username, List<string> lastUsedPasswords)
        {
            // InitializeComponent runs first so the Username binding targets exist when the value
            // is set.
            InitializeComponent();
            this.Username = username;
            _lastUsedPasswords = lastUsedPasswords;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(PasswordTextBox.Password))
            {
                BoardMessageBox.Show("Please enter a password.", "Invalid Password", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                e.Handled = true;
                return;
            }

            if (PasswordTextBox.Password != PwdConfirmTextBox.Password)
            {
                BoardMessageBox.Show("The passwords you entered do not match.", "Invalid Password", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                e.Handled = true;
                return;
            }

            // The service shows its own error message, so only the click is marked handled here.
            if (!ServiceLocator.SecurityService.CheckPasswordComplexityAndShowErrorMessage(PasswordTextBox.Password))
            {
                e.Handled = true;
                return;
            }

            // The hash is computed before the history check because the check compares hashes.
            string hashedPassword = BoardAuthenticationObject.ComputePasswordHash(PasswordTextBox.Password);

            if (ServiceLocator.SecurityService.IsPasswordInsideLastUsedAndShowErrorMessage(hashedPassword, _lastUsedPasswords))
            {
                e.Handled = true;
                return;
            }

            // Only the hash is kept. The plain text stays in the password boxes.
            this.Password = hashedPassword;
        }
    }
}
