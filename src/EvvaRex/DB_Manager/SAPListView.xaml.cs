/*
 * Code-behind for a WPF list of SAPQuery items grouped by extraction type, with a text filter and
 * single-choice selection. Init binds the list and adds the grouping. A checked radio button marks
 * its query as the only used one and raises QuerySelected with the query text, which SelectedQuery
 * later reads back from the IsUsed flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace EvvaRex.DB_Manager
{
    public partial class SAPListView
    {
        public delegate void QueryChangedHandler(string query);
        public event QueryChangedHandler QuerySelected;

        public SAPListView()
        {
            InitializeComponent();
        }

        public void Init(List<SAPQuery> queries)
        {
            Data_ListViewSAP.ItemsSource = queries;

            ListCollectionView collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(Data_ListViewSAP.ItemsSource);
            // Grouping is set on the list's default collection view, and checking for an existing
            // SAPQueryGroupType description keeps a repeated Init with the same list from adding
            // the grouping twice.
            if (collectionView.GroupDescriptions.OfType<PropertyGroupDescription>().Count(x => x.PropertyName == "SAPQueryGroupType") == 0)
            {
                collectionView.GroupDescriptions.Add(new PropertyGroupDescription("SAPQueryGroupType"));
            }
            Data_ListViewSAP.Items.Refresh();
        }

        private void SAPSelected(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count <= 0)
                return;

            // Clearing the selection at once keeps a row highlight from sticking; choosing a query
            // goes through the radio buttons instead.
            Data_ListViewSAP.SelectedIndex = -1;
            e.Handled = true;
        }

        private void Entity_CheckBoxClick(object sender, RoutedEventArgs e)
        {
            // Each radio button's Tag holds its SAPQuery; checking one sets IsUsed on that item
            // and clears it on every other item before listeners are notified.
            var currentQuery = (SAPQuery)((RadioButton) sender).Tag;
            if (((RadioButton)sender).IsChecked == true)
            {
                foreach (SAPQuery query in Items)
                {                    
                    query.IsUsed = (currentQuery == query);
                }   
                OnQuerySelected(currentQuery.Query);
            }
            e.Handled = true;
        }

        public string SelectedQuery()
        {
            return
                (Items
                .Cast<SAPQuery>()
                .Where(query => query.IsUsed)
                .Select(query => query.Query)).FirstOrDefault();
        }

        private System.Collections.IEnumerable Items
        {
            get { return Data_ListViewSAP.ItemsSource; }
        }

        private void Find(object sender, KeyEventArgs e)
        {
            // Matches the query text against the search box, ignoring case, and is reapplied on
            // each key event; an empty box matches every item.
            var lst = (List<SAPQuery>)Data_ListViewSAP.ItemsSource;
            if (lst != null)
            {
                ListCollectionView cv = (ListCollectionView)CollectionViewSource.GetDefaultView(Data_ListViewSAP.ItemsSource);
                cv.Filter = x => ((SAPQuery)x).Query.ToLower().Contains(FindBox.Text.ToLower());
            }            
        }

        protected void OnQuerySelected(string query)
        {
            if (QuerySelected != null)
            {
                QuerySelected.Invoke(query);
            }
        }
    }
}
