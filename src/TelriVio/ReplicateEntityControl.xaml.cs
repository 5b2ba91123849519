/*
 * Lists a database's normal, non-temporal entities whose IdxOriginal is 0, for the user to choose
 * from. It exposes them both as a flat collection and as a view grouped by AssignedGroup and
 * sorted by AssignedPosition. Double-clicking the list acts as clicking OK. ShowAxesGroups reads
 * and writes the client setting only when the running application is a BoardBaseApplication.
 */
using System.Linq;
using BoardSharedStructures;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BoardBaseClasses;
using BoardClientLibrary;
using System;
using BoardSAMLUtils;
using System.Windows.Input;
using System.Windows.Data;
using System.Collections.Generic;
using System.ComponentModel;

namespace TelriVio
{
    public partial class ReplicateEntityControl : BoardBindableUserControl
    {
        readonly string m_Database;

        public string Database
        {
            get { return m_Database; }
        }

        /// <summary>
        /// The setter raises a change notification, so bound controls refresh whenever the entity
        /// is replaced.
        /// </summary>
        Entity m_TempEntity;
        public Entity TempEntity
        {
            get
            {
                return m_TempEntity;
            }
            set
            {
                m_TempEntity = value;
                NotifyPropertyChanged("TempEntity");
            }
        }

        public Button OkButton { get { return ButtonOk; } }
        public Button CancelButton { get { return ButtonCancel; } }

        public ReplicateEntityControl(string dbName)
        {
            m_Database = dbName;
            InitializeComponent();
        }

        void list_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Raising Click on ButtonOk runs the same handlers as a mouse click, so a double-click
            // and OK share one path.
            ButtonOk.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        ICollection<Entity> EntitiesFlatList
        {
            get
            {
                // The list is rebuilt from the data dictionary on every read, so each caller gets
                // a new list reflecting the current entities.
                List<Entity> aList = new List<Entity>();
                var dic = BoardContext.Current.GetDataDictionary(this.Database);
                foreach (Entity entity in (dic).Entities_NormalNoTemporal)
                {
                    if (entity.IdxOriginal == 0)
                        aList.Add(entity);
                }

                return aList;
            }
        }

        public ICollection<Entity> Entities
        {
            get
            {
                return EntitiesFlatList;
            }
        }

        public ListCollectionView EntitiesGroupsList
        {
            get
            {
                // EntitiesFlatList is new on each call, so this gets the default view for that
                // list. The checks below add each grouping or sort only if the returned view does
                // not already have one.
                ListCollectionView collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(EntitiesFlatList);

                if (collectionView.GroupDescriptions.OfType<PropertyGroupDescription>().Count(x => x.PropertyName == "AssignedGroup") == 0)
                    collectionView.GroupDescriptions.Add(new PropertyGroupDescription("AssignedGroup"));

                if (collectionView.SortDescriptions.Count(x => x.PropertyName == "AssignedPosition") == 0)
                    collectionView.SortDescriptions.Add(new SortDescription("AssignedPosition", ListSortDirection.Ascending));

                return collectionView;

            }
        }
        public bool ShowAxesGroups
        {
            get
            {
                // Outside a BoardBaseApplication, the getter reports false, and the setter returns
                // without storing anything or raising a notification.
                if (Application.Current == null || !(Application.Current is BoardBaseApplication))
                    return false;

                return ClientSettings.Default.ShowAxesGroups;
            }
            set
            {
                if (Application.Current == null || !(Application.Current is BoardBaseApplication))
                    return;

                // The value goes into the shared client settings, so other users of ShowAxesGroups
                // see the change too.
                ClientSettings.Default.ShowAxesGroups = value;

                NotifyPropertyChanged("ShowAxesGroups");
            }
        }
    }
}
