using System.ComponentModel;

namespace BoardBaseClasses
{
    /// <summary>A class whose properties can be bound, through property change notification.</summary>
    public class BoardBindableClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
