/*
 * Pairs a display text with a stroke thickness value for binding into a combo box, raising
 * PropertyChanged whenever either property is assigned.
 */
using System.ComponentModel;

namespace TelriVio{
    public class StrokeThicknessComboItem : INotifyPropertyChanged
    {
        private double m_strokeThicknessValue;
        private string m_description;

        public double StrokeThicknessValue
        {
            get
            {
                return this.m_strokeThicknessValue;
            }
            set
            {
                this.m_strokeThicknessValue = value;
                // Raised on every assignment, even when the value has not changed.
                NotifyPropertyChanged("StrokeThicknessValue");
            }
        }

        public string Description
        {
            get
            {
                return this.m_description;
            }
            set
            {
                this.m_description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public StrokeThicknessComboItem(string description, double strokeThicknessValue)
        {
            // Goes through the setters, but no handler can be attached yet, so these calls reach
            // no listeners.
            this.Description = description;
            this.StrokeThicknessValue = strokeThicknessValue;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string info){
            if(PropertyChanged != null){
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

    }
}
