/*
 * Wraps an Element for WPF data binding. It exposes the element's Code, Description and Idx
 * read-only and adds selected and active flags, announcing their changes through
 * INotifyPropertyChanged. Foreground is derived from the active flag, so the two are raised
 * together.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BoardSharedStructures;

namespace BoardSelectionConfigurator
{
    public class MemberViewModel : INotifyPropertyChanged
    {
        private Element element;
        private bool isSelected;
        private bool isActive;

        public String Code { get { return element.Code; } }
        public String Description { get { return element.Description; } }
        public int Idx { get { return element.Idx; } }

        /// <summary>
        /// Lets a binding path reach the whole object as a property value.
        /// </summary>
        public MemberViewModel Me { get { return this; } }

        public Element Element { get { return element; } }
        public bool IsSelected
        {
            get { return isSelected; }
            set 
            { 
                isSelected = value;
                NotifyPropertyChanged("IsSelected");

            }
        }

        public bool IsActive
        {
            get { return isActive; }
            set 
            { 
                isActive = value;
                NotifyPropertyChanged("IsActive");
                // Foreground has no setter or field of its own, so bound text only recolours if it
                // is notified here whenever IsActive changes.
                NotifyPropertyChanged("Foreground");
            }
        }

        public Brush Foreground { get { return (isActive ? Brushes.Black : (Brush)Brushes.Gray); } }

        public MemberViewModel(Element el)
        {
            element = el;
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion PropertyChanged

    }
}
