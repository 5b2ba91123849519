using System;
using System.Collections.Generic;
using BoardUtilities;

namespace BoardSharedStructures
{
    public partial interface IBoardServerService
    {
        /// <summary>The cubes, entities, members and screens of the database whose names contain the text, by kind.</summary>
        Dictionary<CrawlerSourceEnum, List<TypedPair<Guid, CrawlerResult>>> CrawlerFind(string databaseName, string text);

        /// <summary>The databases the crawler can search.</summary>
        List<string> CrawlerGetDbList();

        /// <summary>Runs the layout on the selection; the capsule, screen and object name say what asks for it.</summary>
        LayoutResponse ExecuteLayout(CoreLayout layout, ClientFilters filters, string capsulePath, Guid screenId, string objectName);
    }
}
