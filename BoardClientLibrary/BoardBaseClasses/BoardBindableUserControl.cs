using System.ComponentModel;
using System.Windows.Controls;

namespace BoardBaseClasses
{
    /// <summary>A user control whose own properties can be bound, through property change notification.</summary>
    public class BoardBindableUserControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>Content of a dialog window, which may be shown in the client or in the Office add-in.</summary>
    public interface IBoardBaseWindow
    {
        bool IsOfficeAddIn { get; set; }
    }
}
