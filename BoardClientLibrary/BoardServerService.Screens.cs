/*
 * Passes search and layout calls to the static server interface. A text search over a database
 * returns results grouped by source, each paired with a Guid; another call lists the searchable
 * databases; ExecuteLayout runs a layout under the given filters.
 */
using System;
using System.Collections.Generic;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;

namespace BoardClientLibrary
{
    public partial class BoardServerService
    {
        public Dictionary<CrawlerSourceEnum, List<TypedPair<Guid, CrawlerResult>>> CrawlerFind(string databaseName, string text)
        {
            return BoardServerInterface.BoardServerInterface.CrawlerFind(databaseName, text);
        }

        public List<string> CrawlerGetDbList()
        {
            return BoardServerInterface.BoardServerInterface.CrawlerGetDbList();
        }

        public LayoutResponse ExecuteLayout(CoreLayout layout, ClientFilters filters, string capsulePath, Guid screenId, string objectName)
        {
            return BoardServerInterface.BoardServerInterface.ExecuteLayout(layout, filters);
        }
    }
}
