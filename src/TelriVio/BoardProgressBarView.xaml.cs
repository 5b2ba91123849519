/*
 * Backs a progress bar user control whose Progress, IsIndeterminate and Text properties notify
 * bindings through INotifyPropertyChanged, and whose close button is exposed to the host.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for BoardProgressBarView.xaml
    /// </summary>
    public partial class BoardProgressBarView : UserControl, INotifyPropertyChanged
    {
        public BoardProgressBarView()
        {
            InitializeComponent();
        }

        private int _progress;
        /// <summary>
        /// Derived from Progress, so a Progress of 0 shows the bar as indeterminate and any other
        /// value, such as 40, shows a determinate bar.
        /// </summary>
        public bool IsIndeterminate
        {
            get
            {
                return Progress == 0;
            }
        }

        public int Progress
        {
            get { return this._progress; }
            set
            {
                _progress = value;
                NotifyPropertyChanged("Progress");
                // IsIndeterminate has no setter of its own, so it must be announced here whenever
                // Progress changes.
                NotifyPropertyChanged("IsIndeterminate");
            }
        }

        private string _text;
        public string Text
        {
            get { return this._text; }
            set
            {
                _text = value;
                NotifyPropertyChanged("Text");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        public Button CloseButton { get { return _Close; } }

        protected void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
