/*
 * Collects a new capsule password from two password boxes that must match. On OK it stores the
 * typed text in NewPassword and sets Result, which GiveMeNewPassword checks before hashing the
 * text. When a password is already set, both boxes are prefilled with the FAKE_PWD text and the
 * clear button is enabled. Focusing the first box removes that text.
 */
using System;
using System.Windows;
using BoardUtilities;
using TelriVio;
using BoardSharedStructures;
using System.Windows.Controls;
using BoardBaseClasses;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for NewPasswordDialog.xaml
    /// </summary>
    public partial class NewPasswordDialog : BoardBindableUserControl
    {
        bool _result = false;
        string _newPassword;
        string FAKE_PWD = "94dd-1d84b";
        bool _isPasswordCurrentlySet = false;

        public NewPasswordDialog(bool passwordIsCurrentlySet)
        {
            // Stored before InitializeComponent because OnInitialized reads it to choose the
            // button state and prefill.
            _isPasswordCurrentlySet = passwordIsCurrentlySet;
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.ButtonClearPassword.IsEnabled = _isPasswordCurrentlySet;

            if (_isPasswordCurrentlySet)
            {
                this.PwdBox.Password = FAKE_PWD;
                this.ConfirmPwdBox.Password = FAKE_PWD;
            }
        }

        public bool Result
        {
            get { return _result; }
            set { _result = value; }
        }

        public string NewPassword
        {
            get
            {
                return _newPassword;
            }
            set
            {
                _newPassword = value;
                NotifyPropertyChanged("NewPassword");
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (this.PwdBox.Password != this.ConfirmPwdBox.Password)
            {
                BoardMessageBox.Show("Please enter two matching passwords.", "Confirmation Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                e.Handled = true;
                return;
            }

            // Both boxes still hold the FAKE_PWD text, so Result stays false and GiveMeNewPassword
            // returns null instead of hashing it.
            if (this.PwdBox.Password == FAKE_PWD)
            {
                return;
            }

            if (this.PwdBox.Password == null)
            {
                NewPassword = string.Empty;
            }
            else
            {
                NewPassword = this.PwdBox.Password;
            }

            Result = true;
        }


        /// <summary>
        /// An empty NewPassword with Result true makes GiveMeNewPassword return the hash of the
        /// empty string.
        /// </summary>
        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            NewPassword = string.Empty;
            Result = true;
        }

        private void PwdBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears both boxes only when they still hold the FAKE_PWD text, so typed input is
            // kept.
            if ((sender as PasswordBox).Password == FAKE_PWD)
            {
                this.PwdBox.Password = string.Empty;
                this.ConfirmPwdBox.Password = string.Empty;
            }
        }


    }
}
