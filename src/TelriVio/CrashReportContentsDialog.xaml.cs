using System;
using System.Windows;
using System.Windows.Controls;
using System.Net.Mail;
using BoardSharedStructures;
using BoardUtilities;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for CrashReportContentsDialog.xaml
    /// </summary>
    public partial class CrashReportContentsDialog : UserControl
    {
        /// <summary>
        /// Full report text.
        /// </summary>
        private new string Content;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="content">Full report.</param>
        public CrashReportContentsDialog(string content)
        {
            // Content must be stored before InitializeComponent, because OnInitialized reads it
            // while the XAML is being loaded.
            this.Content = content;
            InitializeComponent();
        }

        /// <summary>
        /// Fills the text box here, after the named elements from the XAML exist.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            txtContent.Text = this.Content;
        }

        /// <summary>
        /// Buttons that can be used to close the window.
        /// </summary>
        public Button[] ClosingButtons { get { return new Button[] { ButtonClose }; } }

    }
}
