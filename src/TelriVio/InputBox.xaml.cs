/*
 * Asks for a single text value and validates it when OK is clicked. The text must be non-empty,
 * may be required to avoid invalid characters, and is compared case-insensitively against a list
 * of forbidden values. A forbidden value is either refused or offered for overwrite. Each failed
 * check sets Handled on the click, and the constructor fixes every option before
 * InitializeComponent runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BoardBaseClasses;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace TelriVio
{
    public partial class InputBox : UserControl
    {
        public string FancyWindowTitle { get; set; }
        public string WindowText { get; set; }
        public string Text { get; set; }

        public Button OkButton { get { return ButtonOk; } }
        public Button CancelButton { get { return ButtonCancel; } }

        /// <summary>
        /// These validation options are fixed at construction. _forbiddenText is never null once
        /// the constructor has run.
        /// </summary>
        readonly bool _mustCheckForInvalidChar;
        readonly ForbiddenTextAction _forbiddenTextAction;
        readonly List<string> _forbiddenText;
        readonly string _errorMessage;
        
        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Empty or null text is rejected first and returns at once, so the later checks never
            // see a null Text.
            if (string.IsNullOrEmpty(Text))
            {
                BoardMessageBox.Show("Invalid text.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                e.Handled = true;
                return;
            }

            string invalidChar;
            // Unlike the empty case, this branch does not return. Text with invalid characters
            // that also matches a forbidden entry reaches the next check as well.
            if (_mustCheckForInvalidChar && Utils.StringContainsInvalidChars(Text, out invalidChar))
            {
                BoardMessageBox.Show(string.Format("'{0}' is not a valid text because it includes characters that cannot be used in this context, such as {1}.\nYou should rename this text.", Text, invalidChar), "Text validation error", MessageBoxButton.OK, MessageBoxImage.Warning);
                e.Handled = true;
            }

            // check for a forbidden text
            if (_forbiddenText.Any(ft => string.Equals(ft, Text, StringComparison.CurrentCultureIgnoreCase)))
            {
                // if AskOverwrite is specified --> then it's valid but it must ask
                if (_forbiddenTextAction == ForbiddenTextAction.AskOverwrite)
                {
                    // Answering Yes leaves Handled untouched, so a forbidden name is accepted as
                    // an overwrite.
                    var msgResult = BoardSharedStructures.ServiceLocator.MessageBoxService.Show(string.Format(Localize.Me("Do you want to overwrite '{0}'?"), Text), "", MessageBoxButton.YesNo, MessageBoxImage.Question, false);
                    if (msgResult == MessageBoxResult.No)
                    {
                        // The handled is maintained true so that the dialog won't be closed
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    // This is the Refuse path, which is also the constructor default. It shows
                    // either the caller's message or the localized fallback.
                    BoardSharedStructures.ServiceLocator.MessageBoxService.Show(_errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    e.Handled = true;
                }
            }
        }

        public InputBox(string fancyWindowTitle,
                        string windowText,
                        List<string> forbiddenText,
                        string textShown,
                        Visibility cancelButtonVisibility,
                        string errorMessage,
                        bool mustCheckForInvalidChar,
                        ForbiddenTextAction forbiddenTextAction = ForbiddenTextAction.Refuse)
        {
            this.FancyWindowTitle = fancyWindowTitle;
            this.WindowText = windowText;
            // A null list becomes empty, so OkClick can call Any without a null check.
            _forbiddenText = forbiddenText ?? new List<string>();
            this.Text = textShown;
            _mustCheckForInvalidChar = mustCheckForInvalidChar;
            _forbiddenTextAction = forbiddenTextAction;
            // If errorMessage is null or empty, the localized "Invalid text." is used instead.
            _errorMessage = !string.IsNullOrEmpty(errorMessage) ? errorMessage : Localize.Me("Invalid text.");

            InitializeComponent();

            // CancelButton returns the XAML-created ButtonCancel, so this line must come after
            // InitializeComponent.
            CancelButton.Visibility = cancelButtonVisibility;

            // Focusing and selecting all of the text lets typing replace the preset text
            // immediately.
            NewDescriptionTextBox.Focus();
            NewDescriptionTextBox.SelectAll();
        }
    }

}
