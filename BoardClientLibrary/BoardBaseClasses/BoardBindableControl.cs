using System.ComponentModel;
using System.Windows.Controls;

namespace BoardBaseClasses
{
    /// <summary>A control whose own properties can be bound, through property change notification.</summary>
    public class BoardBindableControl : Control, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
