using System;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardBaseClasses
{
    public partial class BoardContext
    {
        /// <summary>Runs again the layouts of the screen's controls on the database; controlId, when not empty, only that control's.</summary>
        public void InvalidateLayouts(Screen screen, Guid controlId, string databaseName)
        {
            if (screen == null || screen.PageDesigner == null)
                return;
            foreach (var control in screen.PageDesigner.AllChildren.OfType<IBoardToolboxControlWithLayout>()
                .Where(c => (controlId == Guid.Empty || c.ID == controlId) && c.Layout != null && c.Layout.CoreLayout.DatabaseName == databaseName))
                control.ShowResult();
        }
    }
}
