/*
 * Two list views let the user move items between an available list (listView) and a chosen list
 * (listView2) by buttons, double-click or drag and drop. Both views are backed by
 * ObservableCollection<object> instances created in OnInitialized, and each move removes an item
 * from one collection and adds it to the other. After each move, UpdateSelectedElements rebuilds
 * SelectedItems from listView2, so SelectedItems mirrors the chosen side. The List setter loads
 * the available side and empties the chosen side. Type must be set before any drop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using EvvaRex;
using BoardSharedStructures.Globalization;
using BoardSharedStructures;
using BoardUtilities.Globalization;
using DevExpress.Xpf.Grid;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for SwappableListviews.xaml
    /// </summary>
    public partial class SwappableListviews : UserControl
    {
        private ArrayList m_List;
        /// <summary>
        /// Used as the format key passed to GetData when an item is dropped; a drop while Type is
        /// null throws.
        /// </summary>
        public System.Type Type { get; set; }
        public ArrayList List
        {
            get
            {
                if (this.m_List == null)
                {
                    this.m_List = new ArrayList();
                }
                return this.m_List;
            }
            set
            {
                // Loads a copy of the new list into the left view and gives the right view a fresh
                // empty collection, then runs Deselect_Click, whose UpdateSelectedElements clears
                // SelectedItems and refills it from the right view; set List before SelectedItems,
                // since this setter resets the chosen side.
                this.m_List = value;
                this.listView.ItemsSource = this.GetObservableCollection();
                this.listView2.ItemsSource = new ObservableCollection<object>();

                this.Deselect_Click( null, null );
            }
        }

        private ArrayList m_SelectedItems;
        public ArrayList SelectedItems
        {
            get
            {
                if (this.m_SelectedItems == null)
                {
                    this.m_SelectedItems = new ArrayList();
                }

                return this.m_SelectedItems;
            }
            set
            {
                // Keeps the given list as the backing store and moves each of its items from the
                // left collection to the right; the next UpdateSelectedElements clears and refills
                // this same list object.
                this.m_SelectedItems = value;
                foreach (var item in value)
                {
                    (this.listView.ItemsSource as ObservableCollection<object>).Remove( item );
                    (this.listView2.ItemsSource as ObservableCollection<object>).Add( item );
                }
            }
        }

        public SwappableListviews()
        {
            this.InitializeComponent();
        }

        private void UpdateSelectedElements()
        {
            // Without a right-side collection there is nothing to mirror, so SelectedItems is left
            // as it was.
            if (this.listView2.ItemsSource == null)
            {
                return;
            }

            this.SelectedItems.Clear();

            foreach (var item in this.listView2.ItemsSource as ObservableCollection<object>)
            {
                this.SelectedItems.Add(item);
            }
        }

        #region ListView Handling Code
        // This is used to manage dragging & dropping items
        // It handles all the mouse events on the ListView
        // to provide drag & drop behavior
        private ListViewDragDropManager<object> dragMgr;
        private ListViewDragDropManager<object> dragMgr2;
        #endregion

        //What should happen when initializing!
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Each view gets its own drag manager; the item collections are also created here, so
            // the ItemsSource casts in the handlers below depend on initialization having run.
            dragMgr = new ListViewDragDropManager<object>(this.listView);
            dragMgr2 = new ListViewDragDropManager<object>(this.listView2);
            dragMgr.ListView = this.listView;
            dragMgr.ShowDragAdorner = true;
            dragMgr.DragAdornerOpacity = 0.7;
            this.listView.DragEnter += new DragEventHandler(OnListViewDragEnter);
            this.listView2.DragEnter += new DragEventHandler(OnListViewDragEnter);
            this.listView.Drop += new DragEventHandler(OnListViewDrop);
            this.listView2.Drop += new DragEventHandler(OnListViewDrop);

            this.listView2.ItemsSource = new ObservableCollection<object>();
            this.listView.ItemsSource = new ObservableCollection<object>();
        }

        private void OnListViewDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;
        }

        //what should happen when dropping element in the listview(s)
        private void OnListViewDrop(object sender, DragEventArgs e)
        {
            if (Type == null)
            {
                throw new BoardClientException(Localize.Me("Data Type not set for the listviews."), ExceptionTypeEnum.IgnorableException);
            }

            // The dropped object is read using Type as the format, then removed from the other
            // view's collection and added to the one dropped on.
            var p = e.Data.GetData(this.Type);

            // A drop on listView moves the item into it, and any other sender moves it into
            // listView2; if that view's own drag manager reports a drag in progress, the handler
            // returns without moving or updating.
            if (sender == this.listView)
            {
                //to handle better multiple selection
                if (this.dragMgr.IsDragInProgress)
                {
                    return;
                }

                (this.listView2.ItemsSource as ObservableCollection<object>).Remove(p);
                (this.listView.ItemsSource as ObservableCollection<object>).Add(p);
            }
            else
            {
                //to handle better multiple selection
                if (this.dragMgr2.IsDragInProgress)
                {
                    return;
                }
                (this.listView.ItemsSource as ObservableCollection<object>).Remove(p);
                (this.listView2.ItemsSource as ObservableCollection<object>).Add(p);
            }
            this.UpdateSelectedElements();
        }

        private ObservableCollection<object> GetObservableCollection()
        {
            ObservableCollection<object> observableList = new ObservableCollection<object>();
            foreach (var item in this.List)
            {
                observableList.Add(item);
            }
            return observableList;
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            if (this.listView != null && this.listView.SelectedItems != null)
            {
                // The selection is copied into a new ArrayList first, because removing items from
                // the view's collection changes SelectedItems during the loop.
                foreach (var item in new ArrayList(this.listView.SelectedItems))
                {
                    (this.listView.ItemsSource as ObservableCollection<object>).Remove(item);
                    (this.listView2.ItemsSource as ObservableCollection<object>).Add(item);
                }
                this.UpdateSelectedElements();
            }
        }

        private void Deselect_Click(object sender, RoutedEventArgs e)
        {
            if (this.listView2 != null && this.listView2.SelectedItems != null)
            {
                // Same snapshot as in Select_Click, here moving the chosen items back to the left
                // view.
                foreach (var item in new ArrayList(this.listView2.SelectedItems))
                {
                    (this.listView2.ItemsSource as ObservableCollection<object>).Remove(item);
                    (this.listView.ItemsSource as ObservableCollection<object>).Add(item);
                }
                this.UpdateSelectedElements();
            }
        }

        private void listView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Moves the selected item from whichever view raised the event into listView2.
            var list = sender as ListView;
            if (list != null && list.SelectedItem != null)
            {
                var selectedItem = list.SelectedItem;
                (list.ItemsSource as ObservableCollection<object>).Remove(selectedItem);
                (this.listView2.ItemsSource as ObservableCollection<object>).Add(selectedItem);
                this.UpdateSelectedElements();
            }
        }

        private void listView2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The reverse direction: the selected item goes from the sender's collection back into
            // listView.
            var list = sender as ListView;
            if (list != null && list.SelectedItem != null)
            {
                var selectedItem = list.SelectedItem;
                (list.ItemsSource as ObservableCollection<object>).Remove(selectedItem);
                (this.listView.ItemsSource as ObservableCollection<object>).Add(selectedItem);
                this.UpdateSelectedElements();
            }
        }
    }
}
