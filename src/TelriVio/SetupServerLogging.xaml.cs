/*
 * Shows a list of log name/flag pairs for editing. The pairs passed in are copied into an
 * observable collection before the XAML loads, and the control then becomes its own DataContext so
 * bindings resolve against Logs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BoardSharedStructures;
using BoardUtilities;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TelriVio
{
    public partial class SetupServerLogging : UserControl, INotifyPropertyChanged
    {
        private ObservableCollection<TypedPair<string, bool>> _logs;
        public ObservableCollection<TypedPair<string, bool>> Logs
        {
            get
            {
                // The collection is created on first access and has no setter, so callers always
                // receive the same instance.
                return _logs ?? (_logs = new ObservableCollection<TypedPair<string, bool>>());
            }
        }

        public SetupServerLogging(IEnumerable<TypedPair<string, bool>> logs)
        {
            // Enumerating a null argument throws. The pairs themselves are added as given, so
            // changes made through the UI affect the caller's objects.
            foreach (var log in logs)
            {
                Logs.Add(log);
            }
            
            InitializeComponent();
            // Set after InitializeComponent, so bindings in the XAML resolve against this
            // control's properties, including Logs.
            this.DataContext = this;
        }

        public Button OkButton
        {
            get
            {
                return ButtonOk;
            }
        }

        public Button CancelButton
        {
            get
            {
                return ButtonCancel;
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
