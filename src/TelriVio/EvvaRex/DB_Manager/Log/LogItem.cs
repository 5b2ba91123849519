/*
 * Bindable log entry holding a header and a body text; each setter stores the value and raises a
 * change notification named after its property, so bound views refresh on every assignment.
 */
using BoardBaseClasses;

namespace TelriVio.EvvaRex.DB_Manager.Log
{
    public class LogItem: BoardBindableClass
    {
        private string _Header;
        public string Header
        {
            get { return _Header; }
            set
            {
                _Header = value;
                NotifyPropertyChanged("Header");
            }
        }

        private string _logText;
        public string LogText
        {
            get { return _logText; }
            set
            {
                _logText = value;
                NotifyPropertyChanged("LogText");
            }
        }
    }
}
