/*
 * Asks for a new folder name, starting from "New Folder" with the text preselected. OK validates
 * the bound FolderName and sets Result to true only when the name is neither blank nor holds a
 * character that is invalid in a file name. Otherwise it shows a message, marks the click handled
 * and leaves Result unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using BoardBaseClasses;
using BoardUtilities;

namespace TelriVio
{
	/// <summary>
	/// Interaction logic for NewFolderDialog.xaml
	/// </summary>
	public partial class NewFolderDialog : BoardBindableUserControl
    {
        private bool m_result;

        public bool Result
        {
            get { return m_result; }
            set { m_result = value; NotifyPropertyChanged("Result"); }
        }

        private string m_folderName;

        public string FolderName
        {
            get { return m_folderName; }
            set { m_folderName = value; NotifyPropertyChanged("FolderName"); }
        }

        public System.Windows.Controls.Button OkButton
        {
            get { return ButtonOk; }
        }

        public System.Windows.Controls.Button CancelButton
        {
            get { return ButtonCancel; }
        }

        public NewFolderDialog()
        {
            // Set before InitializeComponent so the bound text box starts with the default, which
            // OnInitialized then selects so typing replaces it.
            FolderName = "New Folder";
            this.InitializeComponent();
		}

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            TextBox.Focus();
            TextBox.SelectAll();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Trimming rejects whitespace-only input, e.g. "   " becomes "" and fails.
            if (string.IsNullOrEmpty(FolderName.Trim()))
            {
                BoardMessageBox.Show("Please enter a name for the folder.");
                e.Handled = true;
                return;
            }

            // Any character in the platform's invalid set rejects the name, e.g. "a/b" fails on
            // '/'.
            foreach (var ch in System.IO.Path.GetInvalidFileNameChars())
            {
                if (FolderName.Contains(ch.ToString()))
                {
                    BoardMessageBox.Show("A file name cannot contain any of the following characters: \\ / : * ? \" < > |");
                    e.Handled = true;
                    return;
                }
            }

            // Reached only after both checks pass.
            Result = true;
        }

    }
}
