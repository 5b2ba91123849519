/*
 * Provides the content of a modal dialog for editing a description, exposing its OK and Cancel
 * buttons for the hosting window. Both description properties start with the old text.
 */
using System.Windows;
using System.Windows.Controls;
using TelriVio;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for EditDescriptionDialog.xaml
    /// </summary>
    public partial class EditDescriptionDialog : UserControl
    {
        public string CurrentDescription { get; set; }
        public string NewDescription { get; set; }

        public Button OkButton
        {
            get { return this.ButtonOk; }
        }

        public Button CancelButton
        {
            get { return this.ButtonCancel; }
        }

        public EditDescriptionDialog(string oldDescription, int maxLength)
        {
            NewDescription = oldDescription;
            CurrentDescription = oldDescription;
            InitializeComponent();

            // Done after InitializeComponent, when the text box exists: the length cap is set and
            // the text is selected so typing replaces it.
            NewDescriptionTextBox.MaxLength = maxLength;
            NewDescriptionTextBox.Focus();
            NewDescriptionTextBox.SelectAll();
        }

    }
}
