/*
 * Dialog for choosing a capsule file, either on the local disk or in a tree fetched from the board
 * server, shown through the FPicker control. Location picks the mode: its change callback and
 * FPicker's Loaded handler both switch the picker, and remote mode fetches the capsule tree once
 * and keeps it in remoteStructure. OK and double-click share the same checks, requiring a selected
 * path and, in local mode, an existing file; failing either marks the event handled. The folder
 * commands act on the command parameter or, without one, the picker's current selection.
 */
using System.Windows;
using BoardSharedStructures;
using BoardUtilities;
using System;
using System.Windows.Controls;
using System.IO;

namespace TelriVio
{
    public partial class OpenCapsuleDialog : UserControl
    {
        public static DependencyProperty CpsPathProperty =
            DependencyProperty.Register("CpsPath", typeof(string), typeof(OpenCapsuleDialog));
        /// <summary>
        /// Defaults to Remote; LocationChanged switches the picker whenever the value changes.
        /// </summary>
        public static DependencyProperty LocationProperty =
            DependencyProperty.Register("Location", typeof(LocationEnum), typeof(OpenCapsuleDialog), new PropertyMetadata(LocationEnum.Remote, LocationChanged));
       
        public string CpsPath
        {
            get { return (string)GetValue(CpsPathProperty); }
            set { SetValue(CpsPathProperty, value); } 
        }
        public LocationEnum Location
        {
            get { return (LocationEnum)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); } 
        }

        public Button OkButton
        {
            get { return ButtonOk; }
        }
        public Button CancelButton
        {
            get { return ButtonCancel; }
        }

        /// <summary>
        /// Capsule tree from the server, null until the first switch to remote mode and reused
        /// after that.
        /// </summary>
        public BoardUtilities.FullSelectableDirectory remoteStructure;
        

        public OpenCapsuleDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Applies the starting mode once the picker exists, since the change callback does not
        /// fire for the default Remote value.
        /// </summary>
        private void FPicker_Loaded(object sender, RoutedEventArgs e)
        {
            if (Location == LocationEnum.Local)
                FPicker.SetLocalMode();
            else
                SetRemoteMode();
        }
        /// <summary>
        /// In remote mode only the selection check applies; LocalFileExists shows its own message
        /// before returning false.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (!IsFileSelected())
            {
                BoardMessageBox.Show(String.Format(BoardUtilities.Globalization.Localize.Me("Please select a capsule file (*{0})."), ".cpsx"), false);
                e.Handled = true;
                return;
            }
            if (!LocalFileExists())
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// A valid double-click raises Click on the OK button, so ButtonOk_Click runs and repeats
        /// both checks. With no file selected the event is handled without any message.
        /// </summary>
        private void FPicker_ItemDoubleClicked(object sender, RoutedEventArgs e)
        {
            if (!IsFileSelected())
            {
                e.Handled = true; 
                return;
            }
            if (LocalFileExists())
            {
                ButtonOk.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            } 
            else
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Both the bound path and the picker's own file state must agree; an empty CpsPath fails
        /// even if the picker reports a file.
        /// </summary>
        private bool IsFileSelected()
        {
            return (!string.IsNullOrEmpty(CpsPath) && FPicker.IsFileSelected);
        }
        /// <summary>
        /// Only local mode checks the disk; in remote mode any path passes. The warning is shown
        /// here, so callers only mark the event handled.
        /// </summary>
        private bool LocalFileExists()
        {
            if (Location == LocationEnum.Local && !File.Exists(CpsPath))
            {
                BoardMessageBox.Show("The selected capsule does not exist.", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Static callback required by PropertyMetadata; it recovers the dialog instance from the
        /// sender and ignores any other object.
        /// </summary>
        private static void LocationChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
            var dlg = dpo as OpenCapsuleDialog;
            if (dlg == null) return;

            if ((LocationEnum)e.NewValue == LocationEnum.Local)
            {
                dlg.FPicker.SetLocalMode();
            }
            else
            {
                dlg.SetRemoteMode();
            }
        }
        /// <summary>
        /// Fetches the tree only when none is cached, so switching Local to Remote and back reuses
        /// the first result. The tree's IsSelectable value goes to the picker with it.
        /// </summary>
        private void SetRemoteMode()
        {
            if(remoteStructure == null)
            {
                remoteStructure = BoardServerInterface.BoardServerInterface.GetCapsulesTree();
            }
            FPicker.SetRemoteMode(remoteStructure, remoteStructure.IsSelectable);
        }

        /// <summary>
        /// Prefers the item passed as command parameter and falls back to the picker's selection;
        /// with neither, nothing happens. Delete, Rename and SetFavorite below follow the same
        /// pattern.
        /// </summary>
        private void CreateFolder_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var item = e.Parameter as ISelectableDirectory;
            if ((item == null) && (FPicker.SelectedItem == null))
                return;
            item = item ?? FPicker.SelectedItem;
            DialogUtils.CreateFolder(item, Location, FPicker);
        }
        private void Delete_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var item = e.Parameter as ISelectableDirectory;
            if ((item == null) && (FPicker.SelectedItem == null))
                return;
            item = item ?? FPicker.SelectedItem;
            // Unlike the other commands, delete also receives this dialog's Dispatcher.
            DialogUtils.DeleteFileOrDir(item, Location, FPicker,this.Dispatcher);
        }
        private void Rename_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var item = e.Parameter as ISelectableDirectory;
            if ((item == null) && (FPicker.SelectedItem == null))
                return;
            item = item ?? FPicker.SelectedItem;
            DialogUtils.RenameFileOrDir(item, Location, FPicker);
        }
        private void SetFavorite_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var item = e.Parameter as ISelectableDirectory;
            if ((item == null) && (FPicker.SelectedItem == null))
                return;
            item = item ?? FPicker.SelectedItem;
            FPicker.SaveFavoriteFolder(item);
        }

        /// <summary>
        /// Typing selects a matching file only in remote mode, then puts focus back on the text
        /// box.
        /// </summary>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.Location != LocationEnum.Remote)
                return;
            FPicker.TrySelectFile(((TextBox)sender).Text);
            if (sender is TextBox)
            {
                ((TextBox)sender).Focus();
            }
        }
    }
}
