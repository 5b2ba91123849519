/*
 * Adapts either a value wrapper or a brush wrapper into one bindable row that exposes
 * UseEqualsOnNext, Value and Brush together. Each instance holds only the wrapper its constructor
 * received. The properties of the other kind read as defaults (false, 0 or null) and drop writes.
 * Every setter still raises PropertyChanged, so bound controls refresh either way.
 */
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace BoardLayoutConfigurator
{
    public class AlertRowWrapper : System.ComponentModel.INotifyPropertyChanged
    {
        public AlertRowWrapper(BoardSharedStructures.ValueWrapper wrapper)
        {
            ValueWrapper = wrapper;
        }
        public AlertRowWrapper(BoardSharedStructures.BrushWrapper wrapper)
        {
            BrushWrapper = wrapper;
        }
       
        public BoardSharedStructures.BrushWrapper BrushWrapper { get; set; }
        /// <summary>
        /// Private, so callers reach the value wrapper only through UseEqualsOnNext and Value; it
        /// stays null for rows built from a brush wrapper.
        /// </summary>
        private BoardSharedStructures.ValueWrapper ValueWrapper { get; set; }

        public bool UseEqualsOnNext
        {
            get { return ValueWrapper == null ? false : ValueWrapper.UseEqualsOnNext; }
            set
            {
                if (ValueWrapper != null)
                {
                    ValueWrapper.UseEqualsOnNext = value;
                }
                NotifyPropertyChanged("UseEqualsOnNext");
            }
        }

        public System.Windows.Media.Brush Brush
        {
            get
            {
                return BrushWrapper == null ? null : BrushWrapper.Brush;
            }
            set
            {
                if (BrushWrapper != null)
                {
                    BrushWrapper.Brush = value;
                }
                NotifyPropertyChanged("Brush");
            }
        }

        public double Value
        {
            get { return ValueWrapper == null ? 0 : ValueWrapper.Value; }
            set
            {
                if (ValueWrapper != null)
                {
                    ValueWrapper.Value = value;
                }
                NotifyPropertyChanged("Value");
            }
        }
        /// <summary>
        /// For a row built from a brush wrapper, Value reads 0, so the text always ends in "Value:
        /// 0".
        /// </summary>
        public override string ToString()
        {
            return "Brush: " + Brush + " Value: " + Value;
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The field: target applies NonSerialized to the event's delegate field, so handlers are
        /// not serialized along with the row.
        /// </summary>
        [field: System.NonSerialized()]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this,
                   new System.ComponentModel.PropertyChangedEventArgs(info));
        }
        #endregion
    }
}
