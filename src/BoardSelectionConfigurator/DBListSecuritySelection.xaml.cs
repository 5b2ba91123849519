/*
 * A user control that holds a list of database names for binding and tells bound views when the
 * whole list is replaced. It is its own DataContext, so its XAML bindings resolve against DbList.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using BoardSharedStructures.Security;

namespace BoardSelectionConfigurator
{
    /// <summary>
    /// Interaction logic for DBListSecuritySelection.xaml
    /// </summary>
    public partial class DBListSecuritySelection : UserControl, INotifyPropertyChanged
    {
        private ObservableCollection<string> _dbList;
        public ObservableCollection<string> DbList
        {
            get { return _dbList; }
            // Only replacing the collection raises this; item additions and removals are reported
            // by the ObservableCollection itself.
            set { _dbList = value; NotifyPropertyChanged("DbList"); }
        }

        public DBListSecuritySelection(ObservableCollection<string> dbList)
        {
            InitializeComponent();
            // DbList is still null here, and assigning it next raises PropertyChanged so bindings
            // pick up the list.
            this.DataContext = this;
            DbList = dbList;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
