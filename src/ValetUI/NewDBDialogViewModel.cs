/*
 * Holds the state of the new-database dialog: a name checked for presence and case-insensitive
 * uniqueness against the server's database list, plus a from/to year pair picked from a fixed
 * range. Setting DatabaseName re-raises the dependent error text and visibility so the view
 * updates as the user types. The OK command is enabled only while both checks pass. Running it
 * creates the database on the server, broadcasts a refresh so other views reload the list, and
 * writes the new name into the shared model, which the caller reads after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using System.Windows;
using BoardUtilities;
using BoardUtilities.Globalization;

using System.Security.Authentication;
using System.Data.Common;

using BoardClientLibrary.Valet;

namespace ValetUI
{
    public class NewDBDialogViewModel : ViewModelBase
    {
        private ValetModel _model;
        private String m_dbName;
        private int m_FromYear;
        private int m_ToYear;

        #region Properties

        public RelayCommand OkCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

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

        public String DatabaseNameValidationError
        {
            get
            {
                // Checks run in order, so an empty name reports only the mandatory message; an
                // empty string means the name is valid.
                if (!IsDatabaseSet())
                    return Localize.Me("Mandatory field");

                if (!IsDatabaseUnique())
                    return Localize.Me("A Database with this name already exists");

                return String.Empty;
            }
        }
        public Visibility DatabaseNameValidationErrorVisibility
        {
            get
            {
                if (!String.IsNullOrEmpty(DatabaseNameValidationError))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public String DatabaseName
        {
            get
            {
                return m_dbName;
            }
            set
            {
                this.m_dbName = value;
                this.RaisePropertyChanged(() => this.DatabaseName);

                // The derived error text and visibility have no setters of their own, so they are
                // raised here.
                this.RaisePropertyChanged(() => this.DatabaseNameValidationError);
                this.RaisePropertyChanged(() => this.DatabaseNameValidationErrorVisibility);
            }
        }

        public int FromYear
        {
            get
            {
                return this.m_FromYear;
            }
            set
            {
                this.m_FromYear = value;
                this.RaisePropertyChanged(() => this.FromYear);
            }
        }
        public int ToYear
        {
            get
            {
                return this.m_ToYear;
            }
            set
            {
                this.m_ToYear = value;
                this.RaisePropertyChanged(() => this.ToYear);
            }
        }

        public List<int> m_YearsList = null;
        public List<int> YearsList
        {
            get
            {
                if (m_YearsList == null)
                {
                    m_YearsList = new List<int>();
                    // Built once per instance, the list holds 30 years: in year Y it runs from
                    // Y-15 to Y+14, because the upper bound is exclusive.
                    for (int i = DateTime.Now.Year - 15; i < DateTime.Now.Year + 15; i++)//assuming 15 years is enough for the scope of board
                    {
                        m_YearsList.Add(i);
                    }
                }
                return m_YearsList;
            }
        }


        #endregion Properties

        #region Constructors
        /// <summary>
        /// Leaves Model null; the view assigns it right after construction.
        /// </summary>
        public NewDBDialogViewModel() : this(null) { }

        public NewDBDialogViewModel(ValetModel model)
        {
            this.Model = model;
            
            // CanExecute reruns both checks, so the uniqueness test reads the server's list each
            // time the command state is queried.
            this.OkCommand = new RelayCommand(this.OkClicked, () => this.IsDatabaseSet() && this.IsDatabaseUnique() );
            this.CancelCommand = new RelayCommand(this.CancelClicked);
        }
        #endregion Constructors

        #region Methods abstract implementations

        private bool IsDatabaseSet()
        {
            // Whitespace-only names count as unset.
            return !String.IsNullOrEmpty(this.DatabaseName) && !String.IsNullOrWhiteSpace(this.DatabaseName);
        }

        private bool IsDatabaseUnique()
        {
            // Ordinal and case-insensitive: "Sales" is rejected when "SALES" already exists.
            return !ServerCallService.Service.AvailableDatabases.Contains(this.DatabaseName, StringComparer.OrdinalIgnoreCase); 
        }

        /// <summary>
        /// Nothing to do; the model is left unchanged.
        /// </summary>
        private void CancelClicked()
        {
            
        }

        private void OkClicked()
        {
            ServerCallService.Service.CreateNewDb(this.DatabaseName, this.FromYear, this.ToYear);

            // The refresh makes DataBaseSelectionViewModel reread its list; the name is then
            // stored in the model for the caller to pick up.
            Messenger.Default.Send<RefreshValetModelMessage>(new RefreshValetModelMessage());
            this.Model.SelectedDatabase = this.DatabaseName;
        }

        #endregion Methods abstract implementations

    }
}
