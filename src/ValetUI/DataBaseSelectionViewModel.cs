/*
 * Backs the database selection step of the wizard. SelectedDatabase reads from and writes into the
 * shared ValetModel, AvailableDatabases comes straight from the server service, and a
 * RefreshValetModelMessage makes bindings reread that list. Creating a database goes through a
 * modal dialog whose result is read back from the model afterwards. The detect command asks the
 * server to process the data model, rebuilds the model from the answer, then broadcasts a refresh
 * and a navigate-next message. Cleanup must run to drop the messenger registration.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System.Windows;
using System.Security.Authentication;
using TelriVio;
using BoardSharedStructures;
using ValetSharedStructures;
using ValetSharedStructures.TYPES_VLT;
using BoardClientLibrary.Valet;
using BoardUtilities;

namespace ValetUI
{
    public class DataBaseSelectionViewModel : ValetViewModelBase
    {

        private ValetModel _model;
        private string m_selectedDatabase;
        #region Properties

        public RelayCommand NewDBCommand { get; private set; }
        public RelayCommand ExistingDBCommand { get; private set; }
        public RelayCommand DetectAndNavigateNextCommand { get; private set; }

        public ValetModel Model
        {
            get
            {
                return this._model;
            }
            set
            {
                this._model = value;
                this.RaisePropertyChanged(() => this.Model);
                
            }
        }

        public String SelectedDatabase
        {
            get
            {
                // The getter rereads the model on every access, so the field only mirrors the
                // model and a change made elsewhere, such as by the new-database dialog, shows
                // here.
                this.m_selectedDatabase = this.Model.SelectedDatabase;
                return this.m_selectedDatabase;
            }
            set
            {
                this.m_selectedDatabase = value;
                this.Model.SelectedDatabase = this.m_selectedDatabase;
                this.RaisePropertyChanged(() => this.SelectedDatabase);
            }
        }

        public IList<String> AvailableDatabases
        {
            // Nothing is cached: each read asks the server service, and bindings reread it only
            // when RefreshValetModel raises the change.
            get { return ServerCallService.Service.AvailableDatabases; }
        } 

        public bool FlatMode
        {
            get { return Model.FlatMode; }
            set { Model.FlatMode = value; }
        }

        #endregion Properties

        #region Constructors

        public DataBaseSelectionViewModel(ValetModel model)
        {
            // Stays registered until Cleanup unregisters this instance.
            Messenger.Default.Register<RefreshValetModelMessage>(this, mess => this.RefreshValetModel());
            this.Model = model;

            this.NewDBCommand = new RelayCommand(this.NewDB);
            this.ExistingDBCommand = new RelayCommand(this.ExistingDB);
            // Assigning through the property writes the server's current database into the model
            // and raises change notification.
            SelectedDatabase = ServerCallService.Service.GetCurrentDb();

            this.DetectAndNavigateNextCommand = new RelayCommand(this.DetectAndNavigateAction);

            this.Initialize();
        }

        private void RefreshValetModel()
        {
            this.RaisePropertyChanged(() => this.AvailableDatabases);
            
        }

        #endregion Constructors

        private void DetectAndNavigateAction()
        {
            string intermediateFile = String.Empty;
            // Starts false so that, if the server call fails before setting it, the finally block
            // deletes nothing.
            bool deleteAfter = false;

            ValetClass detection;
            try
            {
                MouseManager.SetWait();
                detection = ServerCallService.Service.ProcessDataModelStep(this.Model, AdaptersFactoryForClient.GetAdapter, out intermediateFile, out deleteAfter);
                // A null result leaves the model untouched and the wizard stays on this step.
                if (detection != null)
                {
                    this.Model.BuildModel(detection);

                    // Order matters: listeners refresh from the rebuilt model before the
                    // navigation message moves the wizard forward.
                    Messenger.Default.Send<RefreshValetModelMessage>(new RefreshValetModelMessage());
                    this.RaisePropertyChanged(() => this.Model);
                    Messenger.Default.Send<NavigateNextMessage>(new NavigateNextMessage());
                }
            }
            finally
            {
                MouseManager.SetToNull();
                // Runs whether or not detection succeeded, resetting the wait cursor and removing
                // the intermediate file when the server asked for it.
                if (deleteAfter)
                    System.IO.File.Delete(intermediateFile);

            }
        }

        protected override bool IsFormValid()
        {
            // Gates the inherited NavigateNextCommand: moving on requires a non-empty database
            // name in the model.
            return !String.IsNullOrEmpty(this.Model.SelectedDatabase);
        }

        #region Abstract method implementations

        public void Initialize()
        {
        }

        private void ExistingDB()
        {
            // Moves straight to the next step without running detection.
            Messenger.Default.Send<NavigateNextMessage>(new NavigateNextMessage());
        }

        private void NewDB()
        {
            NewDBDialog dialog = new NewDBDialog(this.Model);
            new BoardModalWindow(dialog, dialog.ClosingButtons).ShowDialog();
            // Reassigning through the property raises change notification so the view shows the
            // name the dialog may have stored; after Cancel the value is unchanged.
            this.SelectedDatabase = this.Model.SelectedDatabase;
        }

        #endregion Abstract method implementations

        public override void Cleanup()
        {
            base.Cleanup();
            Messenger.Default.Unregister<RefreshValetModelMessage>(this);
        }

    }
}
