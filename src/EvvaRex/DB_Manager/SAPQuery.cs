/*
 * View-model for one SAP query entry: each settable property stores its value and raises
 * PropertyChanged with its own name, so bound views refresh. ToolTip and SAPQueryGroupType are
 * recomputed on each read, the first from the three timestamp strings and the second from the
 * extraction type.
 */
using System;
using System.ComponentModel;
using System.Text;
using BoardApiContract;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager
{
    public class SAPQuery : INotifyPropertyChanged
    {
        private string m_Query;
        private bool m_isUsed;

        public string Query
        {
            get { return m_Query; }
            set
            {
                m_Query = value;
                NotifyPropertyChanged("Query");
            }
        }

        private string _created;
        public string Created
        {
            get { return _created; }
            set
            {
                _created = value;
                NotifyPropertyChanged("Created");
            }
        }

        private string _lastChange;
        public string LastChange
        {
            get { return _lastChange; }
            set
            {
                _lastChange = value;
                NotifyPropertyChanged("LastChange");
            }
        }

        private string _lastRun;
        public string LastRun
        {
            get { return _lastRun; }
            set
            {
                _lastRun = value;
                NotifyPropertyChanged("LastRun");
            }
        }

        /// <summary>
        /// The list view sets this flag on the chosen item only, when a radio button is checked,
        /// and reads it back to find the chosen query.
        /// </summary>
        public bool IsUsed
        {
            get { return m_isUsed; }
            set
            {
                m_isUsed = value;
                NotifyPropertyChanged("IsUsed");
            }
        }

        public string ToolTip
        {
            get
            {                
                // Each line is a localized format string filled with the stored text, so a null
                // value shows as its label with nothing after it.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(
                    String.Format(Localize.Me("Created: {0}"), Created));
                sb.AppendLine(
                    String.Format(Localize.Me("Last change: {0}"), LastChange));
                sb.AppendLine(
                    String.Format(Localize.Me("Last run: {0}"), LastRun));
                return sb.ToString();
            }
        }

        private ExtractionType _type;
        public ExtractionType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                NotifyPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Returns a new group object on every read; grouping still works because SAPQueryGroup
        /// compares by extraction type, not by reference.
        /// </summary>
        public SAPQueryGroup SAPQueryGroupType
        {
            get { return new SAPQueryGroup(_type); }
        }

        /// <summary>
        /// The field-targeted NonSerialized attribute keeps the handler list out of the object's
        /// serialized state.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
