/*
 * Message entry panel exposing the text, a DisconnectUsers flag and its OK and Cancel buttons; the
 * constructor focuses and selects the description box.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelriVio
{
    public partial class SendMessageWindow : UserControl
    {
        public SendMessageWindow()
        {
            InitializeComponent();

            NewDescriptionTextBox.Focus();
            NewDescriptionTextBox.SelectAll();
        }

        public string Text { get; set; }

        public bool DisconnectUsers { get; set; }

        public Button OkButton { get { return ButtonOk; } }

        public Button CancelButton { get { return ButtonCancel; } }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Text))
            {
                // Marking the click handled keeps later handlers, which ignore handled events by
                // default, from acting on an empty message.
                e.Handled = true;
            }
        }
    }
}
