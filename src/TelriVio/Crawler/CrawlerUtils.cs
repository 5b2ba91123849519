/*
 * Applies a crawler member selection to the current screen, doing nothing when no screen is open.
 * It shows the wait cursor and merges an include selection of one member of one entity into the
 * screen's filters for the database, telling MergeFilters whether either Ctrl key is held. It then
 * clears the active count selections and pages and removes that database's selections on the
 * entity's less-aggregate entities. Finally it invalidates the screen's layouts so they redraw
 * with the new member.
 */
using System;
using System.Linq;
using System.Windows.Input;
using BoardSilverlightSharedStructures;
using BoardBaseClasses;

namespace TelriVio.Crawler
{
    public static class CrawlerUtils
    {
        public static void ApplySelectToScreen(IDataDictionary dd, string database, int entityIdx, int memberIdx)
        {
            // The check comes before SetWait, so the early return leaves the cursor untouched.
            var currScreen = BoardContext.Current.CurrentScreen;
            if (currScreen == null)
            {
                return;
            }
            BoardUtilities.MouseManager.SetWait();

            var filters = currScreen.Filters;

            var crawlerFilter = filters;
            var selection = new BoardSharedStructures.UserSelection(entityIdx, BoardSharedStructures.UserSelectionMode.Include)
            {
                ElementsList = new System.Collections.Generic.List<BoardSharedStructures.UserSelectionElement>
                {
                    new BoardSharedStructures.UserSelectionElement(memberIdx)
                }
            };
            var isControlPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

            BoardSharedStructures.ClientFilters.MergeFilters(crawlerFilter, selection, database, isControlPressed);

            filters.ActiveCountSelection.Clear();
            filters.ActiveCountPages.Clear();

            var entity = dd.GetEntityFromIdx(entityIdx);
            if (entity != null)
            {
                var lessAggregates = entity.GetLessAggregateIdxs();
                // This runs after the merge and is skipped when the entity is not found in dd.
                filters.Selections[database].RemoveAll(x => lessAggregates.Contains(x.EntityIdx));
            }

            // Va rinfrescata la maschera con il membro selezionato
            BoardContext.Current.InvalidateLayouts(BoardContext.Current.CurrentScreen, Guid.Empty, database);
            // The wait cursor is reset only after the layouts have been invalidated.
            BoardUtilities.MouseManager.SetToNull();
        }
    }
}
