/*
 * Drives the processing result screen. It holds the shared valet model and uses relay commands to
 * swap SelectedControl between the summary, cubes, entities, alerts and relationships detail
 * controls. Picking an encoding for a local file reprocesses the model on the server. DetectRenew
 * calls the server and then broadcasts RefreshValetModelMessage; this same instance receives that
 * message, re-raises the model and alert visibility notifications and returns to the summary
 * control. The Next command runs DetectRenew first and blocks navigation while any alert remains.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using BoardClientLibrary.Valet;

using ValetSharedStructures;
using ValetSharedStructures.TYPES_VLT;
using GalaSoft.MvvmLight.Messaging;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using BoardSharedStructures;
using BoardUtilities;

namespace ValetUI
{
    public class ProcessingResultViewModel : ValetViewModelBase
    {

        #region Properties
        private BoardClientLibrary.Valet.ValetModel _model;
        
        public RelayCommand AnalyzeCommand { get; private set; }
        public RelayCommand RefreshCommand { get; private set; }
        public RelayCommand SummaryCommand { get; private set; }
        public RelayCommand CubesCommand { get; private set; }
        public RelayCommand EntitiesCommand { get; private set; }
        public RelayCommand AlertsCommand { get; private set; }
        public RelayCommand RelationshipsCommand { get; private set; }
        public RelayCommand DetectRenewCommand { get; private set; }
        private FrameworkElement m_selectedControl;


        public BoardClientLibrary.Valet.ValetModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        /// <summary>
        /// Holds the content control currently shown. Each assignment is a newly built detail
        /// control, so its bindings read the model as it is at that moment.
        /// </summary>
        public FrameworkElement SelectedControl
        {
            get { return m_selectedControl; }
            set
            {
                m_selectedControl = value;
                RaisePropertyChanged(() => SelectedControl);
            }
        }

        #region Encoding

        public string SelectedEncoding
        {
            get
            {
                return Model.Encoding;
            }
            set
            {
                // Raise Property Changed
                Model.Encoding = value;
                RaisePropertyChanged(() => Model.Encoding);
                
                // A null or empty encoding only updates the model; the server reprocessing runs
                // only for a non-empty name.
                if (!string.IsNullOrEmpty(Model.Encoding))
                {
                    bool fileNameOpen = false;
                    try
                    {
                        BoardUtilities.MouseManager.SetWait();
                        string tempString = Model.FileName;

                        // Reprocesses the model with the new encoding. A null result leaves the
                        // model unchanged and skips the renew check.
                        ValetClass tempModel = ServerCallService.Service.ProcessDataModelStep(Model, null,out tempString, out fileNameOpen);

                        if (tempModel != null)
                        {
                            // Calls BuildModel on the existing instance instead of assigning a new
                            // Model, which keeps the same reference that the detail controls hold.
                            // DetectRenew then re-checks the model and sends the refresh
                            // broadcast.
                            Model.BuildModel(tempModel);
                            RaisePropertyChanged(() => Model);

                            DetectRenew();
                        }
                    }
                    finally
                    {
                        // The wait cursor is reset in finally, so an exception from the server
                        // call does not leave it set.
                        BoardUtilities.MouseManager.SetToNull();
                    }
                }
            }
        }

        public Visibility EncodingVisibility
        {
            get
            {
                // Visible only for a local file whose encoding was not detected from the file
                // itself.
                return (Model.IsLocalFile && !Model.EncodingDetectedFromFile) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public List<string> AvailableEncodingNames
        {
            get
            {
                // Rebuilds the list of every encoding name the runtime reports on each read.
                return Encoding.GetEncodings().ToList().Select(d => d.Name).ToList();
            }
        }

        public Visibility AlertsVisibility
        {
            get
            {
                // Computed on each read; RefreshValetModel raises its notification after a renew
                // so that the alerts indicator updates.
                return (Model.Alerts.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion

        #endregion

        // CONSTRUCTOR
        #region Constructors
        public ProcessingResultViewModel(BoardClientLibrary.Valet.ValetModel model)
        {
            this.Model = model;
            // Subscribes this instance to the refresh broadcast, including the one its own
            // DetectRenew sends; Cleanup removes the subscription.
            Messenger.Default.Register<RefreshValetModelMessage>(this, mess => RefreshValetModel());
            SummaryCommand = new RelayCommand(SummaryAction);
            CubesCommand = new RelayCommand(CubesAction);
            EntitiesCommand = new RelayCommand(EntitiesAction);
            AlertsCommand = new RelayCommand(AlertsAction);
            RelationshipsCommand = new RelayCommand(RelationshipsAction);
            DetectRenewCommand = new RelayCommand(DetectRenew);
            // For Next, the command renews detection first. If any alert remains, it switches to
            // the alerts view, shows an error and returns without sending NavigateNextMessage.
            // IsFormValid is the command's can-execute check.
            NavigateNextCommand = new RelayCommand(delegate()
            {
                DetectRenew();
                if (Model.Alerts.Count > 0)
                {
                    RaisePropertyChanged(() => Model);
                    AlertsCommand.Execute(null);
                    BoardMessageBox.Show("The load operation cannot continue until you have fixed all the alerts", "Error", true);
                    return;
                }
                Messenger.Default.Send(new NavigateNextMessage());
            }, IsFormValid);
            // The screen starts on the summary control.
            SelectedControl = new SummaryDetails(Model);
        }

        private void DetectRenew()
        {
            BoardUtilities.MouseManager.SetWait();
            try
            {
                ServerCallService.Service.DetectRenew(Model);
            }
            finally
            {
                BoardUtilities.MouseManager.SetToNull();
            }
            // Sent only after the cursor is reset and only if the server call did not throw.
            // Subscribers in these files then re-raise their bound data.
            Messenger.Default.Send(new RefreshValetModelMessage());
        }

        private void RefreshValetModel()
        {
            RaisePropertyChanged(() => Model);
            RaisePropertyChanged(() => AlertsVisibility);
            // Returns to the summary control, whatever detail view was open.
            SummaryAction();
        }

        private void RelationshipsAction()
        {
            // Each detail action swaps the control only when its collection is non-empty; with
            // zero items the current view stays.
            if (Model.RelationshipsHierarchy.Count > 0)
            {
                SelectedControl = new SummaryRelationshipsDetails(Model);                
            }
        }

        private void AlertsAction()
        {
            if (Model.Alerts.Count > 0)
            {
                SelectedControl = new SummaryAlertsDetails(Model);
            }
        }

        private void EntitiesAction()
        {
            if (Model.Entities.Count > 0)
            {
                SelectedControl = new SummaryEntitiesDetails(Model);
            }
        }

        private void CubesAction()
        {
            if (Model.Cubes.Count > 0)
            {
                SelectedControl = new SummaryCubesDetails(Model);
            }
        }

        private void SummaryAction()
        {
            SelectedControl = new SummaryDetails(Model);
        }

        #endregion

        #region UI Methods

        protected override bool IsFormValid()
        {
            return true;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Removes the refresh subscription after base cleanup, so the messenger stops calling
            // this instance.
            Messenger.Default.Unregister<RefreshValetModelMessage>(this);
        }
        #endregion
    }
}
