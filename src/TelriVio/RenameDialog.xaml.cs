/*
 * Renames a file or folder through a bound NewFileName that starts as the current name. OK does
 * nothing when the name is unchanged, rejects blank names and invalid file-name characters with a
 * message, and for files puts back a dropped or changed extension before setting Result to true. A
 * caller reads NewFileName only once Result is true.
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
	/// Interaction logic for RenameDialog.xaml
	/// </summary>
	public partial class RenameDialog : BoardBindableUserControl
    {
        private bool m_result;

        public bool Result
        {
            get { return m_result; }
            set { m_result = value; NotifyPropertyChanged("Result"); }
        }

        private string m_newFileName;

        public string NewFileName
        {
            get { return m_newFileName; }
            set { m_newFileName = value; NotifyPropertyChanged("NewFileName"); }
        }

        private string m_originalName;

        private bool m_isFolder;

        public RenameDialog(string fileName, bool isFolder)
        {
            NewFileName = fileName;
            // Kept unchanged so OK can detect a no-op rename and recover the original extension.
            m_originalName = fileName;
            m_isFolder = isFolder;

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
            // gobble up return key if no change is made (forcing the use of the X to bail).
            if (NewFileName == m_originalName)
                return;

            // Whitespace-only input trims to empty and is rejected.
            if (string.IsNullOrEmpty(NewFileName.Trim()))
            {
                BoardMessageBox.Show("Please enter a name for the file.");
                e.Handled = true;
                return;
            }

            foreach (var ch in System.IO.Path.GetInvalidFileNameChars())
            {
                if (NewFileName.Contains(ch.ToString()))
                {
                    BoardMessageBox.Show("A file name cannot contain any of the following characters: \\ / : * ? \" < > |");
                    e.Handled = true;
                    return;
                }
            }

            // For a file whose original name has an extension, a differing new extension gets the
            // original appended: "report.txt" renamed "summary" becomes "summary.txt", and
            // "summary.doc" becomes "summary.doc.txt". The comparison is case-sensitive, so ".TXT"
            // also differs from ".txt"; folders skip this step.
            if (!m_isFolder && !String.IsNullOrEmpty(System.IO.Path.GetExtension(m_originalName)) && System.IO.Path.GetExtension(m_originalName) != System.IO.Path.GetExtension(NewFileName))
            {
                NewFileName += System.IO.Path.GetExtension(m_originalName);
            }
            Result = true;
        }
    }
}
