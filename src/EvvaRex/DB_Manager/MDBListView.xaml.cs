/*
 * Shows a list of MDBAbstractItem objects grouped by their AssignedGroup value. The user can tick
 * each one, and ticks and unticks are reported through the ItemAdded and ItemRemoved events. Init
 * must run before the find box is used, because Find reads the List that Init set as the items
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;

namespace EvvaRex.DB_Manager
{
    public partial class MDBListView : UserControl
    {
        public delegate void ItemChangedHandler(MDBAbstractItem item);
        public event ItemChangedHandler ItemAdded;
        public event ItemChangedHandler ItemRemoved;

        #region Constructor
        public MDBListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Groups the rows by AssignedGroup. The view from GetDefaultView is shared for a given
        /// list, so without the check a second Init with the same list would add a second,
        /// identical grouping level.
        /// </summary>
        public void Init(List<MDBAbstractItem> list) {
            Data_ListViewMDB.ItemsSource = list;
            var collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(Data_ListViewMDB.ItemsSource);
            if( collectionView.GroupDescriptions.OfType<PropertyGroupDescription>().Count(x => x.PropertyName == "AssignedGroup") == 0) {
                collectionView.GroupDescriptions.Add(new PropertyGroupDescription("AssignedGroup"));
            }
            Data_ListViewMDB.Items.Refresh(); 
        }
        #endregion

        #region UI events

        /// <summary>
        /// Undoes any selection at once, so rows never stay highlighted. Clearing the selection
        /// fires this handler again with no added items, and the Count check lets that second call
        /// pass.
        /// </summary>
        private void MDBSelected(object sender, SelectionChangedEventArgs e) {   
            if (e.AddedItems.Count > 0 ) {
                Data_ListViewMDB.SelectedIndex = -1;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The checkbox Tag carries its row item. Checked raises ItemAdded, while unchecked or an
        /// undetermined state raises ItemRemoved.
        /// </summary>
        private void Entity_CheckBoxClick(object sender, RoutedEventArgs e) {
            var item = (MDBAbstractItem)(((CheckBox)sender).Tag);
            var status = ((CheckBox)sender).IsChecked;
            if ( status.GetValueOrDefault()  &&  status.HasValue )
                OnItemAdded(item);
            else OnItemRemoved(item);
            e.Handled = true;
        }
        #endregion

        protected void OnItemAdded(MDBAbstractItem item) {
            if (this.ItemAdded != null)
                this.ItemAdded(item);
        }

        protected void OnItemRemoved(MDBAbstractItem item) {
            if (this.ItemRemoved != null)
                this.ItemRemoved(item);
        }

        #region Public properties
        public System.Collections.IEnumerable Items {
            get {
                return Data_ListViewMDB.ItemsSource;
            }
        }

        public ListView ListView {
            get {
                return Data_ListViewMDB;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// On each key event, scrolls to the first item whose Name starts with the typed text,
        /// ignoring case. An empty box matches the first item.
        /// </summary>
        private void Find(object sender, System.Windows.Input.KeyEventArgs e) {
            var items = (List<MDBAbstractItem>)Data_ListViewMDB.ItemsSource;
            MDBAbstractItem item = items.Find(i => i.Name.StartsWith(this.FindBox.Text, StringComparison.OrdinalIgnoreCase));
            Data_ListViewMDB.ScrollIntoView(item);
        }
        #endregion

    }
}
