/*
 * Shows the server's capsule tree in a picker and raises CapsuleOpenRequested with CpsPath when a
 * file is double-clicked. The tree is reloaded on initialization, on the Refresh button and
 * whenever the IsConnected property changes. Each reload checks the global connection state:
 * connected, it fetches the tree and hands it to the picker; disconnected, it only clears the
 * stored tree. Typing in the text box asks the picker to select the matching file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardUtilities;

namespace TelriVio
{
	/// <summary>
	/// Interaction logic for OpenRemoteCapsulePanel.xaml
	/// </summary>
	public partial class OpenRemoteCapsulePanel : BoardBindableUserControl
    {
        /// <summary>
        /// Last tree fetched from the server; replaced by an empty directory while disconnected.
        /// </summary>
        private FullSelectableDirectory remoteStructure;

        #region Dependency properties

        public static DependencyProperty CpsPathProperty = DependencyProperty.Register("CpsPath", typeof(string), typeof(OpenRemoteCapsulePanel));
        public string CpsPath
        {
            get { return (string)GetValue(CpsPathProperty); }
            set { SetValue(CpsPathProperty, value); }
        }

        /// <summary>
        /// The change callback re-runs Refresh, so binding IsConnected to the connection state
        /// reloads the tree on connect.
        /// </summary>
        public static DependencyProperty IsConnectedProperty = DependencyProperty.Register("IsConnected", typeof(bool), typeof(OpenRemoteCapsulePanel), new PropertyMetadata(new PropertyChangedCallback(IsConnectedChanged)));

        public bool IsConnected
        {
            get { return (bool)GetValue(IsConnectedProperty); }
            set { SetValue(IsConnectedProperty, value); }
        }

        #endregion

        public event CapsuleOpenRequestedDelegate CapsuleOpenRequested;

        public OpenRemoteCapsulePanel()
        {
            this.InitializeComponent();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            Refresh();
        }

        private void FPicker_ItemDoubleClicked(object sender, RoutedEventArgs e)
        {
            // Opening needs both a non-empty CpsPath and a file, not a folder, selected in the
            // picker; otherwise the event is only marked handled.
            if (string.IsNullOrEmpty(CpsPath) || !FPicker.IsFileSelected)
                e.Handled = true;
            else if (CapsuleOpenRequested != null)
                CapsuleOpenRequested(CpsPath);
        }

        public static void IsConnectedChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
            var obj = dpo as OpenRemoteCapsulePanel;
            if (dpo == null)
                return;

            obj.Refresh();
        }

        /// <summary>
        /// Updates the displayed server capsule tree view.
        /// </summary>
        public void Refresh()
        {
            // Tests BoardContext.Current.IsConnected, not this control's IsConnected property.
            if (BoardContext.Current.IsConnected)
            {
                // Create tree view from capsules tree.
                remoteStructure = BoardServerInterface.BoardServerInterface.GetCapsulesTree();
                // Passes the tree together with its own IsSelectable flag to switch the picker
                // into remote mode.
                FPicker.SetRemoteMode(remoteStructure, remoteStructure.IsSelectable);
            }
            else
            {
                // The picker is not updated here, so it keeps showing whatever it last displayed.
                remoteStructure = new FullSelectableDirectory();
                return;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change asks the picker to select the file matching the typed text.
            FPicker.TrySelectFile(((TextBox)sender).Text);

            // Ensure the textbox has focus (for some reason, sometimes it doesn't).
            if (sender is TextBox)
            {
                ((TextBox)sender).Focus();
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
            // Marked handled so the click does not bubble further.
            e.Handled = true;
        }
    }
}
