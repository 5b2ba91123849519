/*
 * Prompts for a capsule password under a caller-supplied message. The constructor sets Comment,
 * which raises a change notification for the bound view, and the OK handler copies the password
 * box and save checkbox into plain properties and sets Result to true. Password, SavePassword and
 * Result raise no notification, so a caller reads them after the dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardUtilities;

namespace TelriVio
{
	/// <summary>
	/// Interaction logic for AskCapsulePasswordDialog.xaml
	/// </summary>
	public partial class AskCapsulePasswordDialog : BoardBindableUserControl
    {
        string _comment = null;
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; NotifyPropertyChanged("Comment"); }
        }
        string _password = null;
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        bool _savePassword = false;
        public bool SavePassword
        {
            get { return _savePassword; }
            set { _savePassword = value; }
        }
        bool _result = false;
        public bool Result
        {
            get { return _result; }
            set { _result = value; }
        }

        public AskCapsulePasswordDialog(string comment)
        {
            InitializeComponent();
            
            Comment = comment;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Focuses the password box once the control is initialized, so the user can type at
            // once.
            PwdBox.Focus();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Password = PwdBox.Password;
            SavePassword = CheckBoxSavePw.IsChecked == true;
            Result = true;
        }

    }
}
