/*
 * Lets the user change their password. OK checks the entered values in a fixed order: the new
 * password is not empty, differs from the old one, matches the confirmation, is complex enough and
 * is not among the recently used passwords. The first failed check marks the click handled and
 * stops. When all pass, both passwords are hashed and sent to the server, and only a successful
 * call updates the selected host's password and sets Result to true.
 */
namespace TelriVio
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using BoardBaseClasses;
    using BoardSharedStructures;
    using BoardSharedStructures.Security;
    using BoardServerInterface;

    public partial class ChangePasswordDialog : UserControl
    {
        #region Private data members

        /// <summary>
        /// Once validation passes these hold the hashed passwords, not the typed text.
        /// </summary>
        private string _oldPassword;
        private string _newPassword;
        /// <summary>
        /// Stays false unless the server accepted the change in ButtonOk_Click.
        /// </summary>
        private bool _result;

        #endregion

        #region Public Properties

        public string NewPassword
        {
            get
            {
                return _newPassword;
            }
            set
            {
                _newPassword = value;
            }
        }
        public string OldPassword
        {
            get
            {
                return _oldPassword;
            }
            set
            {
                _oldPassword = value;
            }
        }

        /// <summary>
        /// Get the dialog's result
        /// </summary>
        public bool Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
            }
        }

        public Button OkButton { get { return this.ButtonOk; } }

        public Button CancelButton { get { return this.ButtonCancel; } }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ChangePasswordDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Puts the cursor in the old password box as soon as the control is initialized.
        /// </summary>
        private void This_Initialized(object sender, EventArgs e)
        {
            this.OldPasswordBox.Focus();
        }

        /// <summary>
        /// Make sure the passwords are acceptable
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments</param>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Each rejected check marks the click handled and returns, and Result stays false.
            if (string.IsNullOrEmpty(this.NewPasswordBox.Password))
            {
                ServiceLocator.MessageBoxService.Show("Please enter a password.");
                e.Handled = true;
                return;
            }

            // Compares the typed text, so an identical new password is refused before any hashing
            // or server call.
            if (this.NewPasswordBox.Password == this.OldPasswordBox.Password)
            {
                ServiceLocator.MessageBoxService.Show("New Password should not be same as old password.");
                e.Handled = true;
                return;
            }


            if (this.NewPasswordBox.Password != this.ConfirmPasswordBox.Password)
            {
                ServiceLocator.MessageBoxService.Show("The passwords you entered do not match.");
                e.Handled = true;
                return;
            }

            // The security service shows its own error message when the rules are not met, so this
            // method only marks the click handled.
            bool checkForComplexity = ServiceLocator.SecurityService.CheckPasswordComplexityAndShowErrorMessage(this.NewPasswordBox.Password);
            if (!checkForComplexity)
            {
                e.Handled = true;
                return;
            }

            // The check against recent passwords is given a hash, so the new password is hashed
            // first; that same hash is what gets sent to the server.
            var newHashedPasswordAttempt = BoardAuthenticationObject.ComputePasswordHash(this.NewPasswordBox.Password);
            var checkIfInsideLastUsedPasswords = ServiceLocator.SecurityService.IsPasswordInsideLastUsedAndShowErrorMessage(newHashedPasswordAttempt);
            if (checkIfInsideLastUsedPasswords)
            {
                e.Handled = true;
                return;
            }

            this.NewPassword = newHashedPasswordAttempt;
            // The old password is hashed the same way, so the server receives both values in
            // hashed form.
            this.OldPassword = BoardAuthenticationObject.ComputePasswordHash(this.OldPasswordBox.Password);

            try
            {
                BoardServerInterface.ChangePassword(this.OldPassword, this.NewPassword);

                //prompt user for success.                          
                ServiceLocator.MessageBoxService.Show("Your password has been changed.", "Change Password", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            }
            catch (Exception ex)
            {
                // A failed server call shows the exception text, keeps the click handled and
                // leaves Result and the host's password unchanged.
                ServiceLocator.MessageBoxService.Show(ex.Message);
                e.Handled = true;
                return;
            }
            //ChangePassword is successful..so set the current logged in password to the new value                        
            BoardContext.Current.SelectedHost.SetPassword(this.NewPasswordBox.Password);
            // Result is set to true only here, after the server call succeeded.
            this.Result = true;
        }

        #endregion
    }
}
