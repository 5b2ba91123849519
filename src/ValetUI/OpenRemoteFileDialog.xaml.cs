/*
 * Lists the remote files held by the server call service and lets the user pick one for a
 * ValetModel. OK with a selection clears the model's source and sets it to the chosen remote file;
 * a double-click on the list raises the OK button's click, so both paths run the same handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoardClientLibrary.Valet;

namespace ValetUI
{
    public partial class OpenRemoteFileDialog : UserControl
    {
        private ValetModel Model { get; set; }

        public Button[] ClosingButtons
        {
            get { return new[] { OKBtn, CancelBtn }; }
        }

        public IList<string> Files
        {
            get { return ServerCallService.Service.RemoteFiles; }
        }

        public OpenRemoteFileDialog(ValetModel model)
        {
            Model = model;
            InitializeComponent();
            DataContext = this;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Puts keyboard focus on the file list once the control is initialized.
            LstFiles.Focus();
        }

        private void OkClicked(object sender, RoutedEventArgs e)
        {
            // With nothing selected the model is left unchanged.
            if (LstFiles.SelectedItem == null)
                return;

            // The old source is cleared before the file name and the remote flag are set.
            Model.CleanValetSource();
            Model.FileName = LstFiles.SelectedItem.ToString();
            Model.IsRemoteFile = true;
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            
        }

        private void LstFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Raising Click on the OK button runs OkClicked and any other Click handlers attached
            // to it.
            OKBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, OKBtn));
        }
    }
}
