/*
 * Drives the source selection step, offering four ways to fill the shared ValetModel: a local
 * file, a remote file, a SQL statement and a board connector query. The local path runs a file
 * picker, detects the text encoding, clears earlier source settings and records the file as local.
 * The other three open modal dialogs that receive the model. The step counts as complete once a
 * file name, a statement or a connector query is present.
 */
using System;
using System.Text;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System.Windows;
using BoardUtilities;
using System.Security.Authentication;
using TelriVio;
using BoardSharedStructures;
using Microsoft.Win32;
using BoardSilverlightSharedStructures;

using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValetSharedStructures;
using TalviTec_CSharp;
using TalviTec_CSharp.Properties;
using BoardClientLibrary.Valet;

namespace ValetUI
{
    public class SourceSelectionViewModel : ValetViewModelBase
    {
        private ValetModel _model;

        #region Properties

        public RelayCommand LocalBrowseFileCommand { get; private set; }
        public RelayCommand RemoteBrowseFileCommand { get; private set; }
        public RelayCommand SqlStatementCommand { get; private set; }
        public RelayCommand BoardConnectorCommand { get; private set; }


        public ValetModel Model
        {
            get
            {
                return this._model;
            }
            set
            {
                this._model = value;
                // Each model assignment resets the encoding state, so an encoding detected for an
                // earlier source never carries over.
                _model.Encoding = null;
                _model.EncodingDetectedFromFile = false;
                this.RaisePropertyChanged(() => this.Model);
                
            }
        }

        #endregion Properties

        #region Constructors

        public SourceSelectionViewModel()
        {
            
            this.LocalBrowseFileCommand = new RelayCommand(this.BrowseLocalFile);
            this.RemoteBrowseFileCommand = new RelayCommand(this.BrowseRemoteFile);
            this.SqlStatementCommand = new RelayCommand(this.OpenSqlStatement);
            this.BoardConnectorCommand = new RelayCommand(this.OpenBoardConnector);
            
        }

        #endregion Constructors

        protected override bool IsFormValid()
        {
            // Any one source is enough to enable NavigateNextCommand.
            return (!String.IsNullOrEmpty(this.Model.FileName))
                    || (!String.IsNullOrEmpty(this.Model.Statement))
                    || this.Model.BoardConnectorQuery != null;
        }

        private void BrowseRemoteFile()
        {
            OpenRemoteFileDialog remoteFileDialog = new OpenRemoteFileDialog(this.Model);
            BoardModalWindow window = new BoardModalWindow(remoteFileDialog, remoteFileDialog.ClosingButtons);
            window.ShowDialog();
        }

        private void BrowseLocalFile()
        {
            string filename = OpenFile(".*", "All Files|*.*");
            ManageLocalFile(filename);
        }

        private void ManageLocalFile(string filename)
        {
            // Null means the picker was cancelled; the model is then left untouched.
            if (string.IsNullOrEmpty(filename)) return;
            this.Model.Encoding = null;
            try
            {
                // Any failure in detection, including a null result, lands in the catch, which
                // leaves the encoding unset instead of stopping the selection.
                this.Model.Encoding = EncodingDetector.DetectEncoding(filename).BodyName;

                this.Model.EncodingDetectedFromFile = true;
            }
            catch
            {
                this.Model.Encoding = null;
                this.Model.EncodingDetectedFromFile = false;
            }
            this.Model.CleanValetSource();
            this.Model.FileName = filename;
            // Both flags are written together so the model marks this source as local and not
            // remote.
            this.Model.IsRemoteFile = false;
            this.Model.IsLocalFile = true;
        }

        private void OpenBoardConnector()
        {
            BoardConnectorDialog dialog = new BoardConnectorDialog(this.Model);
            new BoardModalWindow(dialog, dialog.ClosingButtons).ShowDialog();
        }
        
        private void OpenSqlStatement()
        {
            SqlStatementConfigurationDialog dialog = new SqlStatementConfigurationDialog(this.Model);
            new BoardModalWindow(dialog, dialog.ClosingButtons).ShowDialog();
            dialog.Dispose();
        }

        private string OpenFile(string DefaultExt, string Filter)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = DefaultExt;
            dialog.Filter = Filter;
            bool? result = dialog.ShowDialog();

            // ShowDialog returns a nullable bool; only an explicit true counts as confirmed, so
            // false and null both yield null.
            if (result == true)
            {
                return dialog.FileName;
            }
            return null;
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

    }
}
