/*
 * Implements IBoardResultViewer by showing the given table unchanged in an 800 by 600 modal browse
 * window titled Extract Query Result, with the browse window's Close as its closing action.
 */
using BoardSharedStructures;
using System.Data;
using BoardProcedures.Globalization;
using TelriVio;
using BoardUtilities;

namespace EvvaRex.DB_Manager
{
    public class ResultViewer : IBoardResultViewer
    {
        public void ShowResult(DataTable table)
        {
            var browseWindow = new BrowseWindow(table);
            var modal = new BoardModalWindow(browseWindow, browseWindow.Close) { Title = BoardUtilities.Globalization.Localize.Me("Extract Query Result") };
            modal.ShowDialog(800d, 600d, true);
        }
    }
}
