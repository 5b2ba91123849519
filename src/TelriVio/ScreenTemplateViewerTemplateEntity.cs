/*
 * Holds one screen template for binding: setting Guid or Name raises a change notification, and
 * ScreenList holds the template's screens in an observable collection.
 */
using System;
using BoardBaseClasses;
using System.Collections.ObjectModel;

namespace TelriVio
{
    /// <summary>
    /// Screen template viewer template entity
    /// </summary>
    public class ScreenTemplateViewerTemplateEntity : BoardBindableClass
    {
        private Guid _guid;
        /// <summary>
        /// Guid property
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
            set
            {
                _guid = value;
                NotifyPropertyChanged("Guid");
            }
        }

        private string _name;
        /// <summary>
        /// Name property
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private ObservableCollection<ScreenTemplateViewerScreenListEntity> _screenList;
        /// <summary>
        /// ScreenList property
        /// </summary>
        public ObservableCollection<ScreenTemplateViewerScreenListEntity> ScreenList
        {
            get 
            {
                // Created empty on first read, without a notification, so reads never return null.
                // Assigning null makes the next read create a fresh empty collection.
                if (this._screenList == null)
                {
                    this._screenList = new ObservableCollection<ScreenTemplateViewerScreenListEntity>();
                }
                return this._screenList; 
            }
            set
            {
                // The notification covers replacing the whole collection; adds and removes inside
                // it are reported by the ObservableCollection itself.
                _screenList = value;
                NotifyPropertyChanged("ScreenList");
            }
        }
    }
}
