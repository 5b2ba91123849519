using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardCapsuleManager
{
    /// <summary>One line of the database renaming: a database the capsule uses and the name it takes.</summary>
    public class RenameDatabaseName
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string OldDbName { get; set; }
        public string NewDbName { get; set; }

        /// <summary>
        /// Points the capsule at the new names: its screens' databases and, on the screens shown, the layouts' and
        /// selectors' databases. Gives how many places changed.
        /// </summary>
        public static int Apply(Capsule capsule, IEnumerable<RenameDatabaseName> renames)
        {
            var map = renames.GroupBy(r => r.OldDbName).ToDictionary(g => g.Key, g => g.Last().NewDbName);
            int changed = 0;
            Func<string, string> rename = name =>
            {
                string newName;
                if (name == null || !map.TryGetValue(name, out newName) || newName == name)
                    return name;
                changed++;
                return newName;
            };
            foreach (var screen in capsule.Screens.Values)
            {
                screen.DefaultDatabase = rename(screen.DefaultDatabase);
                if (screen.PageDesigner == null)
                    continue;
                foreach (var control in screen.PageDesigner.AllChildren)
                {
                    var layout = control as IBoardToolboxControlWithLayout;
                    if (layout != null && layout.Layout != null)
                        layout.Layout.CoreLayout.SetNewDatabaseWithoutResetting(rename(layout.Layout.CoreLayout.DatabaseName));
                    var selector = control as ISelectorControl;
                    if (selector != null)
                        selector.SelectedDatabase = rename(selector.SelectedDatabase);
                }
            }
            return changed;
        }
    }
}
