/*
 * Provides a view model for an analysis step: it exposes the shared valet model with change
 * notification and treats its form as always valid.
 */
using System.Windows;

namespace ValetUI
{
    public class AnalyzeViewModel : ValetViewModelBase
    {
        #region Properties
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
        private BoardClientLibrary.Valet.ValetModel _model;
        #endregion

        #region Constructors

        public AnalyzeViewModel()
        {
        }

        #endregion

        #region UI Methods

        /// <summary>
        /// Always reports the form as valid, because no field is checked here.
        /// </summary>
        protected override bool IsFormValid()
        {
            return true;
        }

        #endregion

    }
}
