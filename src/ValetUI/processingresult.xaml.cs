/*
 * Hosts the processing result view. The constructor wraps the given valet model in a
 * ProcessingResultViewModel and makes it the data context before InitializeComponent runs, so XAML
 * bindings resolve against that view model from the first load. NotifyPropertyChanged raises the
 * control's own PropertyChanged event by property name.
 */
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using System.ComponentModel;


namespace ValetUI
{
    /// <summary>
    /// Summary result user control.
    /// </summary>
    public partial class ProcessingResult : UserControl, INotifyPropertyChanged
    {
        // VARIABLES
        #region Variables

        private ProcessingResultViewModel m_viewModel;

        public event PropertyChangedEventHandler PropertyChanged;


        #endregion

        #region Properties

        public ProcessingResultViewModel ViewModel
        {
            get { return m_viewModel; }
        }

        #endregion

        // CONSTRUCTOR
        #region Constructors

        public ProcessingResult(BoardClientLibrary.Valet.ValetModel model)
        {
            m_viewModel = new ProcessingResultViewModel(model);
            // Assigns the model a second time through the setter, which raises a Model change
            // notification.
            ViewModel.Model = model;
            this.DataContext = ViewModel;
            InitializeComponent();
        }
        
        protected virtual void NotifyPropertyChanged(string info)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
