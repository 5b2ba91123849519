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
        /// Points the capsule at the new names: its screens' databases and the layouts' and selectors' databases (a screen
        /// not open is drawn from the controls it keeps, which the save keeps again). Gives how many places changed; the
        /// screens are then changed, so closing offers to save them.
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
                if (screen.PageDesigner == null && screen.ControlsXaml.Count == 0)
                    continue;
                foreach (var control in CapsuleManager.OpenScreen(capsule, screen.Guid).PageDesigner.AllChildren)
                {
                    var layout = control as IBoardToolboxControlWithLayout;
                    if (layout != null && layout.Layout != null)
                        layout.Layout.CoreLayout.SetNewDatabaseWithoutResetting(rename(layout.Layout.CoreLayout.DatabaseName));
                    var selector = control as ISelectorControl;
                    if (selector != null)
                        selector.SelectedDatabase = rename(selector.SelectedDatabase);
                }
            }
            if (changed > 0)
                foreach (var screen in capsule.Screens.Values)
                    screen.IsChanged = true;
            return changed;
        }
    }
}
