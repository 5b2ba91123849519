/*
 * Supplies the breadcrumb header texts for the data source and data model of a ValetModel. The
 * Model setter moves its PropertyChanged subscription from the old model to the new one and
 * announces all derived texts. Later changes to SelectedDatabase or FileName on the model are
 * passed on as change notices for both texts. Cleanup removes the subscription.
 */
using System;
using System.ComponentModel;

using BoardClientLibrary.Valet;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight;

namespace ValetUI
{
    //Role
    //  A ViewModel that contains datasource and datamodel data for the ValetDesigner's breadcrumb header
    public class BreadcrumbViewModel : ViewModelBase
    {
        private ValetModel _model;
        private int m_currentStep;

        public ValetModel Model
        {
            get { return _model; }
            set
            {
                // Unhooks the old model first so a replaced model no longer pushes notices into
                // this view model.
                if (_model != null)
                    _model.PropertyChanged -= ModelChanged;

                _model = value;
                RaisePropertyChanged(() => Model);
                RaisePropertyChanged(() => DataSourceText);
                RaisePropertyChanged(() => DataModelText);

                if (_model != null)
                    _model.PropertyChanged += ModelChanged;
            }
        }

        private void ModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two model properties lead to new notices for the texts.
            if (e.PropertyName == "SelectedDatabase" || e.PropertyName == "FileName")
            {
                RaisePropertyChanged(() => DataSourceText);
                RaisePropertyChanged(() => DataModelText);
            }
        }

        public int CurrentStep
        {
            get { return m_currentStep; }
            set
            {
                m_currentStep = value;
                RaisePropertyChanged(() => CurrentStep);
            }
        }

        public string DataModelText
        {
            get 
            {
                // Shows the selected database name, or the localized "Data Model" when there is no
                // model or no selection.
                return (Model != null && !String.IsNullOrEmpty(Model.SelectedDatabase))
                    ? Model.SelectedDatabase
                    : Localize.Me("Data Model");
            }
        }

        public string DataSourceText
        {
            get
            {
                // First match wins: the file name without its folder (e.g. "C:\data\sales.xlsx"
                // gives "sales.xlsx"), then the connection string, then the localized "Data
                // Source".
                return (Model != null && !String.IsNullOrEmpty(Model.FileName))
                    ? System.IO.Path.GetFileName(Model.FileName)
                    : (Model != null && !String.IsNullOrEmpty(Model.ConnectionString))
                    ? Model.ConnectionString
                    : Localize.Me("Data Source");
            }
        }

        //Role
        //  Constructor. Initializes our ViewModel.
        //Called by
        //  various Views
        public BreadcrumbViewModel()
        {
            Initialize();
        }

        //Role
        //  Initializes our ViewModel.
        //Called by
        //  BreadcrumbViewModel
        private void Initialize()
        {
        }

        public override void Cleanup()
        {
            // Clean own resources if needed
            base.Cleanup();

            // Removes the handler so the model does not keep this view model alive.
            if (_model != null)
                _model.PropertyChanged -= ModelChanged;
        }
    }
}
