// The smallest forms of two classes of the first commit that other parts bring into the build, each
// with more than the Valet wizard needs: drop them when those parts come in.
// - TemporaryScreen is in TelriVio/TreeCreator.xaml.cs (the capsules' screen tree).
// - ConnectorListView (EvvaRex/DB_Manager/ConnectorListView.xaml.cs, the DB Manager's) builds only with
//   the Extract Manager (TelriVio/Adapters, BoardConnectorView) that its Edit and New buttons open.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using BoardSharedStructures;

namespace TelriVio
{
    /// <summary>The name and database of a screen to add.</summary>
    public class TemporaryScreen
    {
        public string Name { get; set; }
        public string Db { get; set; }
    }
}

namespace EvvaRex.DB_Manager
{
    /// <summary>The connector extractions of a database; picking one marks it used and tells QuerySelected.</summary>
    public class ConnectorListView : ListBox
    {
        public delegate void QueryChangedHandler(BoardConnectorQuery query);

        public event QueryChangedHandler QuerySelected;

        public ConnectorListView(string dbName, object protocol, object tmpFields, Action onRefreshAction)
        {
            DisplayMemberPath = "Name";
            SelectionChanged += (s, e) =>
            {
                var query = SelectedItem as BoardConnectorQuery;
                if (query == null)
                    return;
                foreach (BoardConnectorQuery item in Items)
                    item.IsUsed = item == query;
                if (QuerySelected != null)
                    QuerySelected(query);
            };
        }

        public void Init(List<BoardConnectorQuery> queries)
        {
            ItemsSource = queries;
            SelectedItem = queries.FirstOrDefault(q => q.IsUsed);
        }
    }
}
