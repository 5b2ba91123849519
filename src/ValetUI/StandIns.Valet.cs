// The smallest form of a class of the first commit that another part brings into the build, with more
// than the Valet wizard needs: drop it when that part comes in.
// - ConnectorListView (EvvaRex/DB_Manager/ConnectorListView.xaml.cs, the DB Manager's) builds only with
//   the Extract Manager (TelriVio/Adapters, BoardConnectorView) that its Edit and New buttons open.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using BoardSharedStructures;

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
